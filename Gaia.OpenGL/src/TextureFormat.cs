/*
 * Lists OpenGL texture formats in an int-backed enum whose values equal the GL constants, so
 * casting a member yields the number GL expects.
 */
namespace Gaia.OpenGL {

/// <summary>OpenGL texture formats.</summary>
public enum TextureFormat : int {
	/// <summary>
	/// Unsized base formats such as Depth, R, RG, RGB and RGBA leave the precision to the driver,
	/// while the sized members fix the bits per channel.
	/// </summary>
	Depth = 6402,
	Depth16 = 33189,
	Depth24 = 33190,
	Depth32 = 33191,
	Depth32F = 36012,
	DepthStencil = 34041,
	Depth24Stencil8 = 35056,
	R = 6403,
	R8 = 33321,
	R8SNorm = 36756,
	R16F = 33325,
	R32F = 33326,
	R8I = 33329,
	R8UI = 33330,
	R16I = 33331,
	R16UI = 33332,
	R32I = 33333,
	R32UI = 33334,
	RG = 33319,
	RG8 = 33323,
	RG8SNorm = 36757,
	RG16F = 33327,
	RG32F = 33328,
	RG8I = 33335,
	RG8UI = 33336,
	RG16I = 33337,
	RG16UI = 33338,
	RG32I = 33339,
	RG32UI = 33340,
	RGB = 6407,
	RGB8 = 32849,
	RGB8SNorm = 36758,
	RGB16F = 34843,
	RGB32F = 34837,
	RGB8I = 36239,
	RGB8UI = 36221,
	RGB16I = 36233,
	RGB16UI = 36215,
	RGB32I = 36227,
	RGB32UI = 36209,
	/// <summary>
	/// Packed formats give a bit count for each channel; for example, R5G6B5 stores 5+6+5 = 16 bits
	/// per texel.
	/// </summary>
	R3G3B2 = 10768,
	R5G6B5 = 36194,
	R11G11B10F = 35898,
	RGBA = 6408,
	RGBA8 = 32856,
	RGBA8SNorm = 36759,
	RGBA16F = 34842,
	RGBA32F = 34836,
	RGBA8I = 36238,
	RGBA8UI = 36220,
	RGBA16I = 36232,
	RGBA16UI = 36214,
	RGBA32I = 36226,
	RGBA32UI = 36208,
	RGBA2 = 32853,
	RGBA4 = 32854,
	RGB5A1 = 32855,
	RGB10A2 = 32857,
	RGB10A2UI = 36975,
}

}
