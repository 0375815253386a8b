/*
 * A tagged union for a shader parameter, where Type tells which of the overlapping value fields
 * holds the value.
 */
using System;
using System.Runtime.InteropServices;

namespace Gaia.Engine
{
    public enum ShaderParamType
    {
        None,
        Float,
        Vec2,
        Vec3,
        Vec4,
        Mat3x2,
        Mat4,
        Texture
    };

    [StructLayout(LayoutKind.Explicit)]
    public struct ShaderParamValue
    {
        [FieldOffset(0)]
        public ShaderParamType Type;

        /// <summary>
        /// Every numeric value field starts at offset 4, so writing one overwrites the others; read
        /// only the one that Type names.
        /// </summary>
        [FieldOffset(4)]
        public Single ValueFloat;
        [FieldOffset(4)]
        public Vector2 ValueVector2;
        [FieldOffset(4)]
        public Vector3 ValueVector3;
        [FieldOffset(4)]
        public Vector4 ValueVector4;
        [FieldOffset(4)]
        public Color4 ValueColor4;
        [FieldOffset(4)]
        public Matrix3x2 ValueMatrix3x2;
        [FieldOffset(4)]
        public Matrix4x4 ValueMatrix4x4;
        /// <summary>
        /// Texture starts at offset 72, after the numeric fields rather than overlapping them.
        /// </summary>
        [FieldOffset(4 + 4 + 4 * 16)]
        public Texture ValueTexture;
    }
}
