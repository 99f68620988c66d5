using OpenTK;

namespace FENVOTRO.Util.Primitives
{
	/// <summary>
	/// A point in space; a class, so that a missing point can be null.
	/// </summary>
	public class Point3D
	{
		public float x;
		public float y;
		public float z;

		public Point3D(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3 Position => new Vector3(x, y, z);

		public Vector3 toVector3 => Position;
	}

	public static class Point3DArrayExtensions
	{
		/// <summary>
		/// True when some point is non-null and off the origin, the points that VoxelGrid keeps.
		/// </summary>
		public static bool HasAny(this Point3D[] points)
		{
			foreach (var p in points)
			{
				if (p != null && p.Position != Vector3.Zero)
					return true;
			}
			return false;
		}
	}
}
