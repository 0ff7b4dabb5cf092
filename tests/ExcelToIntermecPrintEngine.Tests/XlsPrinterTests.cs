/*
 * Builds a small workbook with NPOI, loads it into FlexCel, and prints it through XlsPrinter with
 * either the line-printer config or the ZPL config. Every byte sent to a fake device is captured.
 * The line-printer output is compared exactly. The ZPL output is checked for fields, alignment,
 * borders, label length and picture placement. The last test checks that text is encoded with the
 * code page given in the settings. Every test uses the same sheet layout, which differs only by
 * the optional picture row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;
using ExcelToIntermecPrintEngine.Core.Print;
using ExcelToIntermecPrintEngine.Intermec;
using ExcelToIntermecPrintEngine.ZPL;
using FlexCel.XlsAdapter;
using IntermecPrintingApp.Flexcel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using Xunit;

namespace ExcelToIntermecPrintEngine.Tests
{
    public class XlsPrinterTests
    {
        private const string Esc = "\u001b";
        private static readonly CultureInfo Culture = new CultureInfo("en-US");

        private class CapturingDevice : IBluetoothDevice
        {
            /// <summary>
            /// Bytes collects every write in order, so a test sees the whole stream as a printer
            /// would receive it.
            /// </summary>
            public List<byte> Bytes { get; } = new List<byte>();

            public Task WriteAsync(byte[] bytes)
            {
                Bytes.AddRange(bytes);
                return Task.CompletedTask;
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Two 20-character columns: text and a general number, a date over an empty bordered
        /// cell, a centred merged total, and optionally a picture row below.
        /// </summary>
        private static XlsFile BuildSheet(bool withPicture)
        {
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("Label");
            // Column widths are given in 1/256 of a character, so both columns are 20 characters
            // wide.
            sheet.SetColumnWidth(0, 20 * 256);
            sheet.SetColumnWidth(1, 20 * 256);
            var row1 = sheet.CreateRow(0);
            row1.CreateCell(0).SetCellValue("Hello");
            row1.CreateCell(1).SetCellValue(123.5);
            var row2 = sheet.CreateRow(1);
            var date = row2.CreateCell(0);
            // The cell holds an OLE serial date with a day-first format, yet the tests expect
            // 3/15/2024, the en-US form of the culture passed to the printer.
            date.SetCellValue(new DateTime(2024, 3, 15).ToOADate());
            var dateStyle = workbook.CreateCellStyle();
            dateStyle.DataFormat = workbook.CreateDataFormat().GetFormat("dd/mm/yyyy");
            date.CellStyle = dateStyle;
            var bordered = workbook.CreateCellStyle();
            bordered.BorderBottom = BorderStyle.Thin;
            row2.CreateCell(1).CellStyle = bordered;
            var total = sheet.CreateRow(2).CreateCell(0);
            total.SetCellValue("Total");
            var centred = workbook.CreateCellStyle();
            centred.Alignment = HorizontalAlignment.Center;
            total.CellStyle = centred;
            // Merging row 3 across both columns makes the centred Total span the full width.
            sheet.AddMergedRegion(new CellRangeAddress(2, 2, 0, 1));
            if (withPicture)
            {
                // The picture row is 30 points high, and the anchor runs from the top-left of A4
                // to the top-left of B5.
                sheet.CreateRow(3).HeightInPoints = 30;
                var anchor = workbook.GetCreationHelper().CreateClientAnchor();
                anchor.Col1 = 0;
                anchor.Row1 = 3;
                anchor.Col2 = 1;
                anchor.Row2 = 4;
                var picture = workbook.AddPicture(BlackSquarePng(), PictureType.PNG);
                sheet.CreateDrawingPatriarch().CreatePicture(anchor, picture);
            }
            using var stream = new MemoryStream();
            // Passing true as the second argument keeps the stream open, so it can be rewound and
            // handed to FlexCel.
            workbook.Write(stream, true);
            stream.Position = 0;
            var xls = new XlsFile(true);
            xls.Open(stream);
            return xls;
        }

        private static byte[] BlackSquarePng()
        {
            // A 16 by 16 black RGB PNG.
            return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAEElEQVR4nGNgGAWjYBTAAAADEAABPywr7AAAAABJRU5ErkJggg==");
        }

        private static async Task<string> PrintIntermec(XlsFile xls)
        {
            return Encoding.ASCII.GetString(await PrintIntermecBytes(xls, null));
        }

        private static async Task<byte[]> PrintIntermecBytes(XlsFile xls, XlsPrinterSettings settings)
        {
            var device = new CapturingDevice();
            // PrintIntermec passes null settings, so only the code-page test supplies its own
            // XlsPrinterSettings.
            await new XlsPrinter(new IntermecConfig(Culture, new FlexcelPrintingFile(xls), new FlexcelDateProvider(), device, new FlexcelBitmapFactory(), new IntermecPrintingApp.Utils.ExcelMetrics(xls), new IntermecPrinterSettings(settings))).PrintAsync();
            return device.Bytes.ToArray();
        }

        private static async Task<string> PrintZpl(XlsFile xls)
        {
            var device = new CapturingDevice();
            // The value 203 in PrinterSpecs matches the factor the label-length test uses to turn
            // margins in inches into dots.
            await new XlsPrinter(new ZplConfig(Culture, new FlexcelPrintingFile(xls), new FlexcelDateProvider(), device, new FlexcelBitmapFactory(), new IntermecPrintingApp.Utils.ExcelMetrics(xls), new ZebraPrinterSettings(null), new PrinterSpecs(72, 203, 8))).PrintAsync();
            return Encoding.UTF8.GetString(device.Bytes.ToArray());
        }

        [Fact]
        public async Task SheetPrintsAsIntermecLinePrinterText()
        {
            var text = await PrintIntermec(BuildSheet(false));

            // 80 characters per line over two equal columns: 40 each; numbers and dates align right.
            string Cell(string s) => Esc + "wm" + s;
            string RowStart = Esc + "@" + Esc + "H" + (char)1;
            // B2's thin bottom border prints as its own line of 40 dashes under column B. The
            // merged Total is centred in 79 characters (37 + 5 + 37) and followed by a one-space
            // cell, making 80.
            var expected = Esc + "EZ{LP}" + Esc + "R" + (char)0
                + RowStart + Cell("Hello".PadRight(40)) + Cell("123.5".PadLeft(40)) + "\n"
                + RowStart + Cell("3/15/2024".PadLeft(40)) + Cell(new string(' ', 40)) + "\n"
                + Cell(new string(' ', 40)) + Cell(new string('-', 40)) + "\n"
                + RowStart + Cell(new string(' ', 37) + "Total" + new string(' ', 37)) + Cell(" ") + "\n"
                + Esc + "EZ";
            Assert.Equal(expected, text);
        }

        [Fact]
        public async Task SheetPrintsAsZplLabel()
        {
            var zpl = await PrintZpl(BuildSheet(false));

            // The label opens with ^XA, ^MMT and ^CI28, followed by the ^LL label length.
            Assert.StartsWith("^XA\n^MMT\n^CI28\n^LL", zpl);
            Assert.Contains("^TBN,", zpl);
            Assert.Contains("^FDHello^FS", zpl);
            // A right-aligned number shows R in its ^FB block, and the centred Total shows C.
            Assert.Matches(@"\^FB\d+,1,0,R\^FD123\.5\^FS", zpl);
            Assert.Contains("^FD3/15/2024^FS", zpl);
            Assert.Matches(@"\^FB\d+,1,0,C\^FDTotal\^FS", zpl);
            // The cell border becomes a ^GB graphic box whose second value is 1.
            Assert.Matches(@"\^GB\d+,1,B,0\^FS", zpl);
            Assert.EndsWith("^XZ\n", zpl);
        }

        [Fact]
        public async Task ZplLabelLengthCoversTheLastRow()
        {
            var zpl = await PrintZpl(BuildSheet(false));

            // Print margins are in inches; multiplying by 203 and rounding up gives the bottom
            // margin in dots.
            var bottomMargin = (int)Math.Ceiling(BuildSheet(false).GetPrintMargins().Bottom * 203);
            var length = int.Parse(Regex.Match(zpl, @"\^LL(\d+)").Groups[1].Value);
            var totalTop = int.Parse(Regex.Match(zpl, @"\^FO\d+,(\d+)\^FB\d+,1,0,C\^FDTotal").Groups[1].Value);
            // The label length minus the bottom margin must still lie below the top of the Total
            // field, so the last row is not cut off.
            Assert.True(length - bottomMargin > totalTop);
        }

        [Fact]
        public async Task PictureIsSentAsGraphicsBeforeItsRow()
        {
            var xls = BuildSheet(true);

            var text = await PrintIntermec(xls);
            var zpl = await PrintZpl(BuildSheet(true));

            // The graphics block opens with a second mode switch ending in B; it must come after
            // the Total text.
            var graphics = text.IndexOf(Esc + "EZ{LP}" + Esc + "B", 1, StringComparison.Ordinal);
            Assert.True(graphics > text.IndexOf("Total", StringComparison.Ordinal));
            // The pattern requires a BACK value of at least 1 between an Esc E and the mode
            // switch.
            Assert.Matches(Esc + @"E" + Esc + @"EZ\{BACK:[1-9]\d*\}\{LP\}", text);
            Assert.Contains("G", text.Substring(graphics));
            // In ZPL the picture is a ^GFA hex field that must contain at least one F nibble, that
            // is, some set dots.
            Assert.Matches(@"\^FO\d+,\d+\^GFA,\d+,\d+,\d+,[0-9A-F]*F[0-9A-F]*\^FS", zpl);
        }

        [Fact]
        public async Task ZplPictureFitsOnTheLabel()
        {
            var zpl = await PrintZpl(BuildSheet(true));

            var length = int.Parse(Regex.Match(zpl, @"\^LL(\d+)").Groups[1].Value);
            var picture = Regex.Match(zpl, @"\^FO\d+,(\d+)\^GFA,(\d+),\d+,(\d+),");
            // The ^GFA total byte count divided by the bytes per row gives the picture's height in
            // rows; its top plus that height must not exceed ^LL.
            var rows = int.Parse(picture.Groups[2].Value) / int.Parse(picture.Groups[3].Value);
            Assert.True(int.Parse(picture.Groups[1].Value) + rows <= length);
        }

        [Fact]
        public async Task TextIsEncodedWithTheCodePageOfTheSettings()
        {
            var xls = BuildSheet(false);
            // FlexCel counts rows and columns from 1, so this replaces A1 with text containing a
            // letter outside ASCII.
            xls.SetCellValue(1, 1, 1, "P\u0159eprava", -1);

            var bytes = await PrintIntermecBytes(xls, new XlsPrinterSettings { EncodingCodepage = 1250 });

            // Windows-1250 has the Czech r with caron at 0xF8 (read back byte for byte as Latin-1).
            Assert.Contains("P\u00f8eprava", Encoding.Latin1.GetString(bytes));
        }
    }
}
