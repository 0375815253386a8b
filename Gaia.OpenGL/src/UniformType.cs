/*
 * Holds the GL constants for uniform data types, such as the types reported for a program's active
 * uniforms.
 */
namespace Gaia.OpenGL {

/// <summary>OpenGL uniform types.</summary>
public enum UniformType : uint {
	Bool = 35670,
	Int = 5124,
	Float = 5126,
	Vec2 = 35664,
	Vec3 = 35665,
	Vec4 = 35666,
	Mat3x2 = 35687,
	Mat4 = 35676,
	Sampler2D = 35678,
	SamplerCube = 35680,
}

}
