/*
 * Maps texture binding targets to GL constants, where TextureCubeMap names the whole cube.
 */
namespace Gaia.OpenGL {

/// <summary>OpenGL texture targets.</summary>
public enum TextureTarget : uint {
	Texture2D = 3553,
	Texture3D = 32879,
	Texture2DArray = 35866,
	TextureCubeMap = 34067,
	/// <summary>
	/// The six face values run consecutively from 34069 to 34074, so a face equals PosX plus its
	/// index.
	/// </summary>
	TextureCubeMapPosX = 34069,
	TextureCubeMapNegX = 34070,
	TextureCubeMapPosY = 34071,
	TextureCubeMapNegY = 34072,
	TextureCubeMapPosZ = 34073,
	TextureCubeMapNegZ = 34074,
}

}
