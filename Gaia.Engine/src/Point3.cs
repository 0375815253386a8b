namespace Gaia.Engine
{
	/// <summary>
	/// Integer coordinates; the default value is the origin.
	/// </summary>
	public struct Point3
	{
		public int X;
		public int Y;
		public int Z;
	}
}
