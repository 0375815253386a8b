/*
 * GL constants for vertex component types; Int and Float have the same values as in UniformType.
 */
namespace Gaia.OpenGL {

/// <summary>OpenGL vertex types.</summary>
public enum VertexType : uint {
	Byte = 5120,
	UnsignedByte = 5121,
	Short = 5122,
	UnsignedShort = 5123,
	Int = 5124,
	UnsignedInt = 5125,
	Float = 5126,
}

}
