/*
 * Describes a rectangular region of a texture. It keeps the pixel rectangle, a logical size with
 * offsets and a rotation flag, and it precomputes normalized texture coordinates for the four
 * corners. The same data can be read from and written back to a JsonObject under matching short
 * keys.
 */
namespace Gaia.Engine
{
	public class SubTexture
	{
		internal RectangleI rect;
		internal Quad quad;

		public Texture Texture { get; private set; }
		public int Width { get; private set; }
		public int Height { get; private set; }
		public int OffsetX { get; private set; }
		public int OffsetY { get; private set; }
		public int TrimW { get; private set; }
		public int TrimH { get; private set; }
		public bool Rotated90 { get; private set; }

		private void Init(Texture texture, ref RectangleI rect, int width, int height, int offsetX, int offsetY, bool rotate90)
		{
			Texture = texture;
			this.rect = rect;
			Width = width;
			Height = height;
			OffsetX = offsetX;
			OffsetY = offsetY;
			Rotated90 = rotate90;

			// Dividing by the texture size turns pixel corners into 0-1 coordinates; for example,
			// on a 256x128 texture the corner (64,32) becomes (0.25,0.25).
			var s = new Vector2(texture.Width, texture.Height);

			// When rotated, A to D start at the rect's top-right instead of its top-left, and
			// TrimW and TrimH take the rect's H and W in swapped order, so a 10x30 rect gives a
			// 30x10 trimmed size.
			if (rotate90)
			{
				quad.A = (Vector2)rect.TopRight / s;
				quad.B = (Vector2)rect.BottomRight / s;
				quad.C = (Vector2)rect.BottomLeft / s;
				quad.D = (Vector2)rect.TopLeft / s;
				TrimW = rect.H;
				TrimH = rect.W;
			}
			else
			{
				quad.A = (Vector2)rect.TopLeft / s;
				quad.B = (Vector2)rect.TopRight / s;
				quad.C = (Vector2)rect.BottomRight / s;
				quad.D = (Vector2)rect.BottomLeft / s;
				TrimW = rect.W;
				TrimH = rect.H;
			}
		}

		public SubTexture(Texture texture, JsonObject json)
		{
			var rect = new RectangleI();
			rect.X = json.Get<int>("rx");
			rect.Y = json.Get<int>("ry");
			rect.W = json.Get<int>("rw");
			rect.H = json.Get<int>("rh");

			var width = json.Get<int>("w");
			var height = json.Get<int>("h");
			var offsetX = json.Get<int>("ox");
			var offsetY = json.Get<int>("oy");
			var rot = json.Get<bool>("rot");

			Init(texture, ref rect, width, height, offsetX, offsetY, rot);
		}

		public SubTexture(Texture texture, RectangleI rect, int width, int height, int offsetX, int offsetY, bool rotate90)
		{
			Init(texture, ref rect, width, height, offsetX, offsetY, rotate90);
		}

		/// <summary>
		/// Uses the whole rect as the logical size, with no offset and no rotation.
		/// </summary>
		public SubTexture(Texture texture, RectangleI rect) : this(texture, rect, rect.W, rect.H, 0, 0, false) { }

		public virtual void WriteJson(JsonObject json)
		{
			json.Set("rx", rect.X);
			json.Set("ry", rect.Y);
			json.Set("rw", rect.W);
			json.Set("rh", rect.H);
			json.Set("w", Width);
			json.Set("h", Height);
			json.Set("ox", OffsetX);
			json.Set("oy", OffsetY);
			json.Set("rot", Rotated90);
		}
	}
}
