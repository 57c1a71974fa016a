/*
 * Declares a collision domain class whose only state is one read-only flag.
 */
namespace DigitalRune.Geometry.Collisions
{
  public class CollisionDomain
  {
    private readonly bool _flag;
  }
}
