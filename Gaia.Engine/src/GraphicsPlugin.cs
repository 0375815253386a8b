/*
 * Abstract graphics backend contract: a concrete plugin loads and unloads, brackets each frame and
 * each drawing pass, creates shaders, textures and meshes, and clears or draws into target
 * textures.
 */
namespace Gaia.Engine
{
	public abstract class GraphicsPlugin : IPlugin
	{
		public abstract void Load();
		public abstract void Unload();
		public abstract void FrameStart();
		public abstract void FrameEnd();
		public abstract Shader CreateShader();
		public abstract Texture CreateTexture();
		public abstract Mesh CreateMesh();
		public abstract void BeginDrawing();
		public abstract void EndDrawing();
		public abstract void Clear(Texture target, Color4 color);
		public abstract void Draw(Texture target, Shader shader, Mesh mesh, PrimitiveType type, BlendMode blend, ref RectangleI clipRect);
	}
}
