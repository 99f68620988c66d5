namespace FENVOTRO.Util.Primitives
{
	/// <summary>
	/// A point on an image, in pixels, or a texture coordinate.
	/// </summary>
	public class Position2D
	{
		public float X;
		public float Y;

		public Position2D(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
