namespace ExcelToIntermecPrintEngine.Core.CoreObjects
{
    /// <summary>
    /// Width and height in whatever unit the caller works in (dots, millimetres or sheet units).
    /// </summary>
    public struct Size
    {
        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public double Width { get; }

        public double Height { get; }
    }
}
