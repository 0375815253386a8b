namespace Gaia.Engine
{
	/// <summary>
	/// Texture coordinates for the corners of a drawn quad: top left, top right, bottom right, bottom left.
	/// </summary>
	public struct Quad
	{
		public Vector2 A;
		public Vector2 B;
		public Vector2 C;
		public Vector2 D;
	}
}
