/*
 * Converts the raw cells of the rapid order import sheets into typed values. The public methods
 * for product ids, customer ids, units, texts, discounts and quantities all pass through the
 * private text or number readers. The integer and decimal readers are built on the number reader,
 * and delivery dates have a reader of their own. Each reader switches on the cell type, treats a
 * null cell as empty, and turns ReadCellValueException into a false result instead of letting it
 * escape.
 */
using System;
using System.Globalization;
using Ixritec.ApplicationLayer.IO;

namespace Ixritec.ApplicationLayer.Documents.Orders.RapidOrderTaking
{
    /// <summary>
    /// Reads the cells of the import sheets. Each method returns false when the cell cannot be read
    /// as its kind of value; an empty cell is readable and gives null.
    /// </summary>
    internal class CellParser
    {
        public bool TryParseProductIdCell(IExcelCellValue cellValue, out string productId)
        {
            return TryParseTextCell(cellValue, out productId);
        }

        public bool TryParseCustomerRealIdCell(IExcelCellValue cellValue, out string customerId)
        {
            return TryParseTextCell(cellValue, out customerId);
        }

        public bool TryParseUnitCell(IExcelCellValue cellValue, out string unit)
        {
            return TryParseTextCell(cellValue, out unit);
        }

        public bool TryParseFullTextCell(IExcelCellValue cellValue, out string text)
        {
            return TryParseTextCell(cellValue, out text);
        }

        public bool TryParseDiscountCell(IExcelCellValue cellValue, out string discount)
        {
            return TryParseTextCell(cellValue, out discount);
        }

        /// <summary>
        /// The overload is chosen by the out type: a string variable reads the discount as text, a
        /// double? variable reads it as a number.
        /// </summary>
        public bool TryParseDiscountCell(IExcelCellValue cellValue, out double? discount)
        {
            return TryParseDoubleCell(cellValue, out discount);
        }

        public bool TryParseQuantityCell(IExcelCellValue cellValue, out int? quantity)
        {
            return TryParseIntegerCell(cellValue, out quantity);
        }

        public bool TryParseIntegerCell(IExcelCellValue cellValue, out int? value)
        {
            // Set to null first, so an empty cell, a failed read and a fractional value all leave
            // it null.
            value = null;
            var result = TryParseDoubleCell(cellValue, out double? doubleValue);
            if (result && doubleValue.HasValue)
            {
                // Only whole numbers are integers; 2.5 is a read error, not 2.
                result = doubleValue.Value == Math.Floor(doubleValue.Value) && doubleValue.Value >= int.MinValue && doubleValue.Value <= int.MaxValue;
                if (result)
                {
                    // The range check above keeps this cast from overflowing. For example, 3.0
                    // gives 3, while 1e10 fails the check.
                    value = (int)doubleValue.Value;
                }
            }

            return result;
        }

        public bool TryParseDecimalCell(IExcelCellValue cellValue, out decimal? value)
        {
            value = null;
            var result = TryParseDoubleCell(cellValue, out double? doubleValue);
            if (result && doubleValue.HasValue)
            {
                // There is no whole-number check here, so 2.5 stays 2.5.
                value = (decimal)doubleValue.Value;
            }

            return result;
        }

        /// <summary>
        /// Gives the date as yyyy-MM-dd. A date cell holds the Excel serial number; a text cell is
        /// passed on as it is written, so the caller checks its form.
        /// </summary>
        public bool TryParseDeliveryDateCell(IExcelCellValue cellValue, out string deliveryDate)
        {
            deliveryDate = null;
            var result = true;
            try
            {
                // Number cells are read as date serials. Strings and all other types go to the
                // text reader, which accepts only string and number cells.
                switch (cellValue?.Type ?? ExcelCellType.Empty)
                {
                    case ExcelCellType.Empty:
                        break;
                    case ExcelCellType.Integer:
                    case ExcelCellType.Double:
                        var serialNumber = cellValue.EvaluateAsDouble();
                        if (serialNumber.HasValue)
                        {
                            // The format keeps only the date, so any time fraction in the serial
                            // is dropped.
                            deliveryDate = DateTime.FromOADate(serialNumber.Value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        }
                        break;
                    default:
                        // Text is returned trimmed but otherwise unchecked.
                        result = TryParseTextCell(cellValue, out deliveryDate);
                        break;
                }
            }
            catch (Exception ex) when (ex is ReadCellValueException || ex is ArgumentException)
            {
                // Also reached when FromOADate gets a serial outside its valid range, which it
                // reports with an ArgumentException.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Numbers are given as invariant text, so 12345 stays "12345". The text is trimmed.
        /// </summary>
        private bool TryParseTextCell(IExcelCellValue cellValue, out string text)
        {
            text = null;
            var result = true;
            try
            {
                switch (cellValue?.Type ?? ExcelCellType.Empty)
                {
                    case ExcelCellType.Empty:
                        break;
                    case ExcelCellType.String:
                        // Because of the trim, "  AB1 " and "AB1" read the same, and text made
                        // only of spaces becomes an empty string, not null.
                        text = cellValue.EvaluateAsString()?.Trim();
                        break;
                    case ExcelCellType.Integer:
                        text = cellValue.EvaluateAsInteger()?.ToString(CultureInfo.InvariantCulture);
                        break;
                    case ExcelCellType.Double:
                        // Invariant formatting always uses a dot as the decimal separator, so 1.5
                        // gives "1.5" in every culture.
                        text = cellValue.EvaluateAsDouble()?.ToString(CultureInfo.InvariantCulture);
                        break;
                    default:
                        // Cell types other than empty, string, integer and double make the read
                        // fail.
                        result = false;
                        break;
                }
            }
            catch (ReadCellValueException)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Text is read in the current culture first and then in the invariant one; blank text is
        /// an empty cell.
        /// </summary>
        private bool TryParseDoubleCell(IExcelCellValue cellValue, out double? value)
        {
            value = null;
            var result = true;
            try
            {
                switch (cellValue?.Type ?? ExcelCellType.Empty)
                {
                    case ExcelCellType.Empty:
                        break;
                    case ExcelCellType.Integer:
                        // The integer value is widened to double?.
                        value = cellValue.EvaluateAsInteger();
                        break;
                    case ExcelCellType.Double:
                        value = cellValue.EvaluateAsDouble();
                        break;
                    case ExcelCellType.String:
                        var text = cellValue.EvaluateAsString();
                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            // Trying the current culture first means that "1,5" in a culture with
                            // a comma decimal separator reads as 1.5. The invariant retry then
                            // also accepts "1.5" in that culture. In a culture where both attempts
                            // fail, the cell is a read error.
                            if (double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsed) || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                            {
                                value = parsed;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                        break;
                    default:
                        result = false;
                        break;
                }
            }
            catch (ReadCellValueException)
            {
                result = false;
            }

            return result;
        }
    }
}
