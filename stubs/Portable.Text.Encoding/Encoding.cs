// Stand-in for Portable.Text.Encoding: the encodings by code page come from System.Text.Encoding.CodePages.
using System.Text;

namespace Portable.Text
{
    public static class Encoding
    {
        static Encoding()
        {
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        public static System.Text.Encoding ASCII => System.Text.Encoding.ASCII;

        public static System.Text.Encoding UTF8 => System.Text.Encoding.UTF8;

        public static System.Text.Encoding GetEncoding(int codepage)
        {
            return System.Text.Encoding.GetEncoding(codepage);
        }
    }
}
