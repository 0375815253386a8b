/*
 * Declares the shared value types, callback signatures, interfaces and enum used across levels.
 * These are tile and level-effect structs, delegates for building levels, testing points,
 * plotting, costing and sound notification, and contracts for sound listeners, openable and
 * noise-making objects. Guard behaviour states are listed here too.
 */
using Gaia.Engine;

namespace Terminal
{
    #region Structs

    /// <summary>
    /// One cell of the view: background colour, foreground colour and the glyph drawn in it.
    /// </summary>
    public struct ViewTile
    {
        public Color4 Background;
        public Color4 Color;
        public AtlasGlyph Glyph;
    }

    /// <summary>
    /// A blood mark that stays for Duration seconds, counted up by Timer; a Duration of 0 or less
    /// never expires.
    /// </summary>
    public struct LevelBlood
    {
        public Point2 Pos;
        public char Char;
        public Color4 Color;
        public float Timer;
        public float Duration;
    }

    public struct LevelJunk
    {
        public Point2 Pos;
        public char Char;
    }

    /// <summary>
    /// Holds both the original colour and the animated colour, so a flicker can be restored once
    /// its timer ends.
    /// </summary>
    public struct LevelFlicker
    {
        public Point2 Pos;
        public Color4 OrigCol;
        public Color4 AnimCol;
        public float Timer;
    }

    /// <summary>
    /// A square outline Radius tiles around Pos; Timer counts toward the next one-tile shrink.
    /// </summary>
    public struct LevelFocus
    {
        public Point2 Pos;
        public int Radius;
        public float Timer;
    }

    #endregion

    #region Delegates

    public delegate Level LevelFunc();
    public delegate bool SolidFunc(Point2 p);
    /// <summary>
    /// Two forms of the same coordinate callback: one takes separate x and y values, the other
    /// takes a point.
    /// </summary>
    public delegate bool PlotFunc(int x, int y);
    public delegate bool PlotFuncP(Point2 p);
    public delegate float CostFunc(Point2 p);
    public delegate void NotifySound(LevelSound sound, Point2 pos, int vol);

    #endregion

    #region Interfaces

    public interface ISoundListener
    {
        /// <summary>
        /// Returns a bool for each sound heard. The volume is passed separately from the sound
        /// itself.
        /// </summary>
        bool HearSound(LevelSound sound, int volume);
    }

    public interface IOpenable
    {
        bool Enabled { get; }
        string Symbol { get; }
        /// <summary>
        /// Takes the new open state and whether to flicker, and reports the outcome as a bool.
        /// </summary>
        bool SetOpen(bool value, bool flicker);
        bool Open { get; }
        Point2 Center { get; }
        void Destroy();
        bool Overlaps(int x, int y);
    }

    public interface INoiseMaker
    {
        bool Enabled { get; }
        string Symbol { get; }
        bool MakeNoise();
    }

    #endregion

    #region Enums

    public enum GuardState
    {
        Standing,
        Walking,
        Sleeping,
        Patrolling,
        Investigating,
        Chasing,
    }

    #endregion
}
