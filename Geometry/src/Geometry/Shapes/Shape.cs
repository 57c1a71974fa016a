namespace DigitalRune.Geometry.Shapes
{
  /// <summary>
  /// Defines the shape of a geometric object.
  /// </summary>
  public abstract class Shape
  {
  }
}
