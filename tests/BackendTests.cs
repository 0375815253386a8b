using System;
using System.Linq;
using Gaia.Engine;
using Gaia.OpenGL;
using Gaia.SDL2;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The SDL and GL back ends, in the App that Game.Run starts with PlatformSDL, KeyboardSDL,
	/// MouseSDL and GraphicsGL.
	/// </summary>
	[Collection("Game")]
	public class BackendTests
	{
		readonly GameFixture game;
		public BackendTests(GameFixture game) => this.game = game;

		[Fact]
		public void KeysAndTextArriveThroughSdlEvents()
		{
			Assert.NotNull(game.Do(() => App.GetPlugin<KeyboardSDL>()));
			game.Key(KeyCode.Alpha1, true);
			game.WaitUntil(() => Keyboard.Pressed(KeyCode.Alpha1) && Keyboard.Down(KeyCode.Alpha1));
			// A press lasts one frame; the key stays down until it is released.
			game.WaitUntil(() => !Keyboard.Pressed(KeyCode.Alpha1) && Keyboard.Down(KeyCode.Alpha1));
			game.Key(KeyCode.Alpha1, false);
			game.WaitUntil(() => Keyboard.Released(KeyCode.Alpha1) && !Keyboard.Down(KeyCode.Alpha1));
			game.Type("é1");
			game.WaitUntil(() => Keyboard.Input == "é1");
		}

		[Fact]
		public void WindowSizeAndFullscreenChangeTheScreen()
		{
			try
			{
				game.Do(() => Screen.Fullscreen = false);
				game.WaitUntil(() => Screen.Width == 640 && Screen.Height == 360);
				game.Do(() => Screen.SetSize(800, 450));
				game.WaitUntil(() => Screen.Width == 800 && Screen.DrawHeight == 450);
			}
			finally
			{
				game.Do(() => Screen.Fullscreen = true);
			}
			// Xvfb's screen is 1280x720.
			game.WaitUntil(() => Screen.Width == 1280 && Screen.Height == 720);
		}

		[Fact]
		public void GraphicsDrawsIntoATargetThatReadsBack()
		{
			Texture target = null;
			bool drawn = false;
			// The font's texture is made in an update and drawn in the same frame's render.
			game.Do(() =>
			{
				target = Texture.Create(true, 64, 64);
				AtlasFont font = Graphics.CreateDefaultFont();
				Action draw = null;
				draw = () =>
				{
					App.OnRender -= draw;
					Graphics.PushTarget(target);
					Graphics.Clear(Color4.Black);
					Graphics.DrawRect(0, 0, 16, 16, 0xff0000ff);
					Graphics.DrawLine(new Vector2(0, 40.5f), new Vector2(64, 40.5f), 0x00ff00ff);
					Graphics.DrawText(font, 32, new Vector2(30, 30), Color4.White, "I");
					Graphics.PopTarget();
					drawn = true;
				};
				App.OnRender += draw;
			});
			game.WaitUntil(() => drawn);
			Color4[] px = game.Do(() => target.GetPixels());
			// A target's rows come back bottom first.
			Color4 At(int x, int y) => px[(63 - y) * 64 + x];
			Assert.Equal((Color4)0xff0000ff, At(8, 8));
			Assert.Equal((Color4)0x00ff00ff, At(10, 40));
			Assert.Equal(Color4.Black, At(50, 50));
			// The I's stem sits just above the baseline at y 30, around x 30 + half an advance.
			int white = 0;
			for (int x = 30; x < 50; x++)
				if (At(x, 25).R > 200)
					white++;
			Assert.InRange(white, 1, 6);
		}

		[Fact]
		public void UserMeshAndCircleOutlineDrawOnceAndTheBaseParamsStay()
		{
			Texture target = null, white = null;
			Mesh quad = null;
			game.Do(() =>
			{
				target = Texture.Create(true, 32, 32);
				white = Texture.Create(1, 1, new[] { Color4.White });
				quad = Mesh.Create();
				var v = new Vertex(0, 0, 255, 0) { Col = new Color4(128, 128, 128, 128) };
				foreach (var p in new[] { new Vector2(0, 0), new Vector2(8, 0), new Vector2(8, 8), new Vector2(0, 8) })
				{
					v.Pos = p;
					quad.AddVertex(v);
				}
				quad.AddIndices(0, 1, 2);
				quad.AddIndices(0, 2, 3);
			});
			game.Render(() =>
			{
				Graphics.PushTarget(target);
				Graphics.Clear(Color4.Black);
				Assert.Throws<Exception>(Graphics.PopParams);
				Graphics.DrawMesh(white, quad, Gaia.Engine.PrimitiveType.Triangles);
				Graphics.DrawCircleOutline(new Vector2(20.5f, 20.5f), 8, Color4.White, 4);
				Graphics.PopTarget();
			});
			Color4[] px = game.Do(() => target.GetPixels());
			int Lit(int x0, int x1, int y) => Enumerable.Range(x0, x1 - x0 + 1).Count(x => px[(31 - y) * 32 + x].R > 200);
			// The half-white quad over black was drawn once.
			Assert.InRange(px[(31 - 4) * 32 + 4].R, 120, 136);
			// A square of four rim lines: at row 24 its two sides, and no line from the centre.
			Assert.Equal((true, 0, true), (Lit(15, 17, 24) > 0, Lit(19, 21, 24), Lit(23, 25, 24) > 0));
		}
	}
}
