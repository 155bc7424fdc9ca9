// Stand-in for XNA 3.1's Color (in Microsoft.Xna.Framework.Graphics, as 3.1 has it). It draws nothing.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        private byte _r;
        private byte _g;
        private byte _b;
        private byte _a;

        public Color(byte r, byte g, byte b, byte a)
        {
            _r = r;
            _g = g;
            _b = b;
            _a = a;
        }

        public Color(Vector4 vector)
            : this(ToByte(vector.X), ToByte(vector.Y), ToByte(vector.Z), ToByte(vector.W))
        {
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Min(1, Math.Max(0, value)) * 255);
        }

        public byte R { get { return _r; } set { _r = value; } }
        public byte G { get { return _g; } set { _g = value; } }
        public byte B { get { return _b; } set { _b = value; } }
        public byte A { get { return _a; } set { _a = value; } }

        public Vector4 ToVector4()
        {
            return new Vector4(_r / 255f, _g / 255f, _b / 255f, _a / 255f);
        }

        public static bool operator ==(Color a, Color b)
        {
            return a._r == b._r && a._g == b._g && a._b == b._b && a._a == b._a;
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Color && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            return (_a << 24) | (_r << 16) | (_g << 8) | _b;
        }

        public override string ToString()
        {
            return string.Format("{{R:{0} G:{1} B:{2} A:{3}}}", _r, _g, _b, _a);
        }

        /// <summary>
        /// Only these seven named colors exist in this stub, whereas XNA's Color offers many more;
        /// the channel values shown match XNA's.
        /// </summary>
        public static Color TransparentBlack { get { return new Color(0, 0, 0, 0); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0, 255); } }
        public static Color Red { get { return new Color(255, 0, 0, 255); } }
        public static Color DarkRed { get { return new Color(139, 0, 0, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
    }
}
