/*
 * Names texture parameters by their GL constants; following GL, the Wrap entries take TextureWrap
 * values and the filter entries take filter modes.
 */
namespace Gaia.OpenGL {

/// <summary>OpenGL texture parameters.</summary>
public enum TextureParam : uint {
	BaseLevel = 33084,
	CompareFunc = 34893,
	CompareMode = 34892,
	MinFilter = 10241,
	MagFilter = 10240,
	MinLOD = 33082,
	MaxLOD = 33083,
	MaxLevel = 33085,
	SwizzleR = 36418,
	SwizzleG = 36419,
	SwizzleB = 36420,
	SwizzleA = 36421,
	WrapS = 10242,
	WrapT = 10243,
	WrapR = 32882,
	DepthTextureMode = 34891,
}

}
