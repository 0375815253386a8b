/*
 * Declares small enums for alignment, animation looping, blend modes, cursors, easing and font
 * types, the BlendFunc and Easer delegate signatures, and an EntityID struct of two ints.
 */
using System;

namespace Gaia.Engine
{
    /// <summary>
    /// Enum values are implicit and numbered from 0 in declaration order, so inserting a member
    /// renumbers every member after it.
    /// </summary>
    public enum AlignX
    {
        Left,
        Center,
        Right,
    }

    public enum AlignY
    {
        Top,
        Center,
        Bottom,
    }

    public enum AseLoop
    {
        Forward,
        Reverse,
        PingPong,
    }

    public delegate Color4 BlendFunc(Color4 src, Color4 dst);

    public enum BlendMode
    {
        Alpha,
        Premultiplied,
        Add,
        Multiply,
    }

    public enum CursorType
    {
        Default,
        Arrow,
        IBeam,
        Wait,
        Crosshair,
        SizeX,
        SizeY,
        Grab,
        No,
        Hand,
    }

    public enum EaseType
    {
        Linear,
        QuadIn,
        QuadOut,
        QuadInOut,
        CubeIn,
        CubeOut,
        CubeInOut,
        BackIn,
        BackOut,
        BackInOut,
        ExpoIn,
        ExpoOut,
        ExpoInOut,
        SineIn,
        SineOut,
        SineInOut,
        ElasticIn,
        ElasticOut,
        ElasticInOut,
    }

    /// <summary>
    /// Maps t to an eased value; the signature itself puts no range on either.
    /// </summary>
    public delegate float Easer(float t);

    public struct EntityID
    {
        public int ID;
        public int Index;
    }
    
    public enum FontType
    {
        Bitmap,
        Sdf,
        Msdf,
    }
}
