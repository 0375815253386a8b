/*
 * A plain three-float vector whose Zero field holds all-zero components.
 */
namespace Gaia.Engine
{
	public struct Vector3
	{
		public static readonly Vector3 Zero = new Vector3();

		public float X;
		public float Y;
		public float Z;
	}
}
