/*
 * Per-vertex record for meshes holding a position, a texture coordinate, a color and four
 * byte-wide factors, copied field by field through CopyTo.
 */
namespace Gaia.Engine
{
	public struct Vertex : ICopyable<Vertex>
	{
		public Vector2 Pos;
		public Vector2 Tex;
		public Color4 Col;
		public byte Mult;
		public byte Wash;
		public byte Veto;
		public byte Msdf;

		public Vertex(Vector2 pos, Vector2 tex, Color4 col, byte mult, byte wash, byte veto, byte msdf)
		{
			Pos = pos;
			Tex = tex;
			Col = col;
			Mult = mult;
			Wash = wash;
			Veto = veto;
			Msdf = msdf;
		}

		/// <summary>
		/// Leaves the position and texture coordinate at zero and the color at white, so only the
		/// four byte factors need to be given.
		/// </summary>
		public Vertex(byte mult, byte wash, byte veto, byte msdf) : this(Vector2.Zero, Vector2.Zero, Color4.White, mult, wash, veto, msdf)
		{
		}

		public void CopyTo(out Vertex other)
		{
			other.Pos = Pos;
			other.Tex = Tex;
			other.Col = Col;
			other.Mult = Mult;
			other.Wash = Wash;
			other.Veto = Veto;
			other.Msdf = Msdf;
		}
	}
}
