/*
 * Plain data holder for one message: its text, prefix character, colour list, line count and
 * timing fields, with no behaviour.
 */
using System.Collections.Generic;
using Gaia.Engine;

namespace Terminal
{
    public class Message
    {
        public string Text = string.Empty;
        public char Prefix;
        public List<Color4> Colors = new List<Color4>();
        public int LineCount = 1;
        public float Timer;
        public float Duration;
        public float Anim = 0.2f;
    }
}
