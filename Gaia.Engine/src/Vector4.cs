/*
 * A four-float vector, set component by component; Zero holds all-zero components.
 */
namespace Gaia.Engine
{
	public struct Vector4
	{
		public static readonly Vector4 Zero = new Vector4();

		public float X;
		public float Y;
		public float Z;
		public float W;

		public Vector4(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}
	}
}
