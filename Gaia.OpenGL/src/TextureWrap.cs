namespace Gaia.OpenGL {

/// <summary>OpenGL texture wrapping techniques.</summary>
public enum TextureWrap : uint {
	/// <summary>
	/// Set through TextureParam WrapS, WrapT or WrapR; values must match OpenGL exactly.
	/// </summary>
	Repeat = 10497,
	ClampToEdge = 33071,
	MirroredRepeat = 33648,
}

}
