/*
 * Builds printer command byte sequences fluently. Each method appends the ASCII bytes of one
 * command to Bytes and returns the same instance for chaining. The static EasyMode, Exit and
 * LinePrinterMode properties start a new Command on every access, so separate chains never share a
 * byte list. The string fields hold raw escape sequences that other code embeds directly in
 * printed text.
 */
namespace ExcelToIntermecPrintEngine.Intermec
{
    using System;
    using System.Collections.Generic;
    using Portable.Text;

    public class Command
    {
        public static string Print = "PRINT:";
        public static string Lp = @"{LP}";
        /// <summary>
        /// This is the ESC control character (0x1B), which prefixes every escape sequence below.
        /// </summary>
        public static string Esc = "\u001b";
        public static string Em = $"{Esc}EZ";
        public static string E = $"{Esc}E";
        public static string B = $"{Esc}B";
        public static string R = $"{Esc}R";
        public static string H = $"{Esc}H";
        public static string Clear = $"{Esc}@";
        public static string DoubleWide = $"{Esc}!{Convert.ToChar(32)}";
        public static string DoubleHigh = $"{Esc}!{Convert.ToChar(16)}";
        /// <summary>
        /// 48 is the sum of the DoubleWide and DoubleHigh values, 32 and 16.
        /// </summary>
        public static string DoubleWideHigh = $"{Esc}!{Convert.ToChar(48)}";

        public static Command EasyMode => new Command().ToEasyMode();

        public static Command Exit => new Command().ExitFromGraphicsMode();

        public static Command LinePrinterMode => new Command().ToLinePrinterMode();

        public List<byte> Bytes { get; } = new List<byte>();

        public Command Ahead(int count)
        {
            // The doubled braces in the interpolated string yield literal braces, so Ahead(3)
            // appends the text {AHEAD:3}.
            Bytes.AddRange(Encoding.ASCII.GetBytes($"{{AHEAD:{count}}}"));
            return this;
        }

        public Command Back(int count)
        {
            Bytes.AddRange(Encoding.ASCII.GetBytes($"{{BACK:{count}}}"));
            return this;
        }

        public Command ToCharacterSet(char characterSet)
        {
            // Writes ESC R followed by the given character. Callers pass the character set number
            // converted to a char, so it goes out as the character with that code rather than as a
            // digit.
            Bytes.AddRange(Encoding.ASCII.GetBytes($"{R}{characterSet}"));
            return this;
        }

        public Command ToEasyMode()
        {
            Bytes.AddRange(Encoding.ASCII.GetBytes(Em));
            return this;
        }

        public Command ToLinePrinterMode()
        {
            Bytes.AddRange(Encoding.ASCII.GetBytes(Lp));
            return this;
        }

        public Command EnterGraphicsMode()
        {
            Bytes.AddRange(Encoding.ASCII.GetBytes(B));
            return this;
        }

        public Command ExitFromGraphicsMode()
        {
            Bytes.AddRange(Encoding.ASCII.GetBytes(E));
            return this;
        }
    }
}
