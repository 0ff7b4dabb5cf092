/*
 * Turns a cell's text into printer escape commands, each made of Esc, "w", the configured font
 * character and then the text. FormatCellValue picks one of three layouts from the merged column
 * count: a single command for the whole text, one command per character, or a leading chunk
 * followed by single characters, so that the number of commands equals the number of columns.
 */
using ExcelToIntermecPrintEngine.Core.CoreObjects.Interfaces;

namespace ExcelToIntermecPrintEngine.Intermec
{
    public class IntermecCellValueFormatter : ICellValueFormatter
    {
        /// <summary>
        /// Supplies the font character that follows "w" in every command.
        /// </summary>
        private readonly IPrinterSettings _printerSettings;

        public IntermecCellValueFormatter(IPrinterSettings printerSettings)
        {
            _printerSettings = printerSettings;
        }

        public string FormatCellValue(string text, int mergedColumnsCount)
        {
            string formattedText;
            if (mergedColumnsCount > 1)
            {
                // Example: "ABCDE" over 3 columns takes this branch with count 2, giving commands
                // for "ABC", "D" and "E". Text no longer than the column count, such as "AB" over
                // 3 columns, gets one command per character, and the spare column gets none.
                if (mergedColumnsCount < text.Length)
                {
                    // Prefix text followed by last n-character of text
                    formattedText = CreateCommandForPrefixTextAndLastNCharacters(text, mergedColumnsCount - 1);
                }
                else
                {
                    // For each character in text
                    formattedText = CreateCommandForEachCharacter(text);
                }
            }
            else
            {
                // Whole text
                formattedText = CreateCommandForWholeText(text);
            }

            return formattedText;
        }

        private string CreateCommandForPrefixTextAndLastNCharacters(string text, int count)
        {
            string prefixCommand = string.Empty;
            // Here 1 ≤ count ≤ text.Length − 2, so the prefix always keeps at least two
            // characters.
            string wholeText = text.Substring(0, text.Length - count);
            prefixCommand += CreateCommandForWholeText(wholeText);

            string characters = text.Substring(text.Length - count);
            for (int i = 0; i < characters.Length; i++)
            {
                prefixCommand += CreateCommandForWholeText(characters[i].ToString());
            }

            return prefixCommand;
        }

        private string CreateCommandForEachCharacter(string text)
        {
            string formattedText = string.Empty;
            for (int i = 0; i < text.Length; i++)
            {
                formattedText += CreateCommandForWholeText(text[i].ToString());
            }

            return formattedText;
        }

        private string CreateCommandForWholeText(string text)
        {
            return $"{Command.Esc}w{_printerSettings.FontChar}{text}";
        }
    }
}
