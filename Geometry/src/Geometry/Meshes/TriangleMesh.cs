using System;
using DigitalRune.Geometry.Shapes;


namespace DigitalRune.Geometry.Meshes
{
  /// <summary>
  /// Represents a triangle mesh.
  /// </summary>
  [Serializable]
  public sealed class TriangleMesh : ITriangleMesh
  {
    /// <summary>
    /// Static, so all meshes share this one value, and serialization skips it.
    /// </summary>
    private static Shape _shape;
  }
}
