// Stand-in for the XNA Framework 3.1 Color and Rectangle: the named colours the project uses, and
// the fields it sets.
namespace Microsoft.Xna.Framework
{
    public struct Color
    {
        public byte R, G, B, A;

        private Color(byte r, byte g, byte b)
        {
            R = r; G = g; B = b; A = 255;
        }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color YellowGreen { get { return new Color(154, 205, 50); } }

        /// <summary>
        /// Each channel scaled to 0..1.
        /// </summary>
        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x; Y = y; Width = width; Height = height;
        }
    }
}
