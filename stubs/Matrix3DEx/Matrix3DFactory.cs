// Replacement for the third-party Matrix3DEx library's Matrix3DFactory: only the one member the game
// calls, written from its callers (Face, Box, Sphere, Powerup).
namespace System.Windows.Media.Media3D
{
	/// <summary>
	/// Builds the matrices a Matrix3DProjection needs.
	/// </summary>
	public static class Matrix3DFactory
	{
		/// <summary>
		/// The whole chain from an element's own space to the screen: world, then view, then
		/// projection, then viewport (row vectors, so the first applied stands first).
		/// </summary>
		public static Matrix3D CreateViewportProjection(Matrix3D world, Matrix3D view, Matrix3D projection, Matrix3D viewport)
		{
			return world * view * projection * viewport;
		}
	}
}
