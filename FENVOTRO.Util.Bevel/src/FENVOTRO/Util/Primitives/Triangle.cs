namespace FENVOTRO.Util.Primitives
{
	/// <summary>
	/// A face of three vertex indices. A negative TextureIndex marks an untextured face.
	/// </summary>
	public class Triangle
	{
		public class Corner
		{
			public int Index;
			public Position2D UV;

			public Corner(int index)
			{
				Index = index;
			}

			public void UpdateUV(float u, float v)
			{
				UV = new Position2D(u, v);
			}
		}

		public Corner A;
		public Corner B;
		public Corner C;
		public short TextureIndex = -1;

		public Triangle(int a, int b, int c)
		{
			A = new Corner(a);
			B = new Corner(b);
			C = new Corner(c);
		}
	}
}
