namespace DigitalRune.Geometry.Meshes
{
  /// <summary>
  /// Represents a mesh of triangles.
  /// </summary>
  public interface ITriangleMesh
  {
  }
}
