namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    /// <summary>
    /// A pixel's colour; two colours are equal when all four channels are.
    /// </summary>
    public struct Color
    {
        public static readonly Color White = new Color(255, 255, 255, 255);

        public static readonly Color Black = new Color(0, 0, 0, 255);

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public byte A { get; }

        public bool IsTransparent => A == 0;
    }
}
