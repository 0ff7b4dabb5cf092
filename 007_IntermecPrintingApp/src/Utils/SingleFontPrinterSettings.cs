/*
 * Moves single-font printer settings from a template workbook into a generated report and back out
 * again. GetPrinterSettingsFromTemplate reads cells B6 to E6 of the template's second sheet.
 * SavePrinterSettingsToReport serializes the settings to XML, adds them as a custom XML part and
 * saves the report to its current file. GetPrinterSettingsFromGeneratedReport scans the report's
 * custom XML parts for the first one that deserializes as XlsPrinterSettings.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using ExcelToIntermecPrintEngine.Core.CoreObjects;
using FlexCel.Core;
using FlexCel.XlsAdapter;

namespace IntermecPrintingApp.Utils
{
    public class SingleFontPrinterSettings
    {
        const short SettingsRow = 6;
        const short FontCharColumn = 2;
        const short CharacterSetColumn = 3;
        const short EncodingCodePageColumn = 4;
        const short CharsPerDotLineColumn = 5;
        /// <summary>
        /// FlexCel sheet, row and column indices are 1-based, so these constants address cells B6,
        /// C6, D6 and E6 of the second sheet.
        /// </summary>
        const short ConfigSheetIndex = 2;

        public static XlsPrinterSettings GetPrinterSettingsFromTemplate(string templatePath)
        {
            char? fontChar = null;
            int? characterSet = null;
            int? encodingCodePage = null;
            int? charsPerDotLine = null;

            try
            {
                var templateFile = new XlsFile(true);
                templateFile.Open(templatePath);
                int nativeFormat = 1;

                // The ref argument receives the cell's format index; it is an output, reset to 1
                // before each later read.
                var fontCharString = templateFile.GetCellValue(ConfigSheetIndex, SettingsRow, FontCharColumn, ref nativeFormat);
                if (fontCharString != null)
                {
                    // Convert.ToChar accepts only a one-character string; a numeric cell throws
                    // and jumps to the catch.
                    fontChar = Convert.ToChar(fontCharString);
                }

                nativeFormat = 1;
                var characterSetString = templateFile.GetCellValue(ConfigSheetIndex, SettingsRow, CharacterSetColumn, ref nativeFormat);
                if (characterSetString != null)
                {
                    // Numeric cells arrive as doubles, which Convert.ToInt32 rounds half to even,
                    // so 8.5 becomes 8.
                    characterSet = Convert.ToInt32(characterSetString);
                }

                nativeFormat = 1;
                var encodingCodePageString = templateFile.GetCellValue(ConfigSheetIndex, SettingsRow, EncodingCodePageColumn, ref nativeFormat);
                if (encodingCodePageString != null)
                {
                    encodingCodePage = Convert.ToInt32(encodingCodePageString);
                }

                nativeFormat = 1;
                var charsPerDotLineString = templateFile.GetCellValue(ConfigSheetIndex, SettingsRow, CharsPerDotLineColumn, ref nativeFormat);
                if (charsPerDotLineString != null)
                {
                    charsPerDotLine = Convert.ToInt32(charsPerDotLineString);
                }
            }
            catch
            {
                // ignored
            }

            // An object is returned even when every setting is null.
            return new XlsPrinterSettings
            {
                EncodingCodepage = encodingCodePage,
                FontChar = fontChar,
                CharacterSet = characterSet,
                CharsPerDotLine = charsPerDotLine
            };
        }

        public static void SavePrinterSettingsToReport(XlsPrinterSettings settings, XlsFile report)
        {
            string xmlSettingsString = "";

            using (var sw = new StringWriter())
            {
                var xmlSerializer = new XmlSerializer(typeof(XlsPrinterSettings));
                xmlSerializer.Serialize(sw, settings);
                xmlSettingsString = sw.ToString();
            }

            var flxSettings = new TCustomXmlPart();
            flxSettings.Xml = xmlSettingsString;
            report.AddCustomXmlPart(flxSettings);
            // Saves to ActiveFileName, overwriting the file the report was last opened from or
            // saved to.
            report.Save(report.ActiveFileName);
        }

        public static XlsPrinterSettings GetPrinterSettingsFromGeneratedReport(XlsFile report)
        {
            XlsPrinterSettings printerSettings = null;
            int nativeFormat = 1;
            // Here nativeFormat is the 1-based custom XML part index.
            while (printerSettings == null && nativeFormat <= report.CustomXmlPartCount)
            {
                var xmlPart = report.GetCustomXmlPart(nativeFormat);
                using (StringReader sr = new StringReader(xmlPart.Xml))
                {
                    using (XmlReader xr = XmlReader.Create(sr))
                    {
                        XmlSerializer xs = new XmlSerializer(typeof(XlsPrinterSettings));
                        // CanDeserialize checks the root element. A fresh StringReader is used for
                        // Deserialize because xr has already advanced.
                        if (xs.CanDeserialize(xr))
                        {
                            using (var strReader = new StringReader(xmlPart.Xml))
                            {
                                printerSettings = xs.Deserialize(strReader) as XlsPrinterSettings;
                            }
                            // With printerSettings set, continue goes back to the loop condition,
                            // which then ends the loop.
                            continue;
                        }
                        else
                        {
                            nativeFormat++;
                        }
                    }
                }
            }
            // Null when no part matches, including when the report has no custom XML parts.
            return printerSettings;
        }
    }
}
