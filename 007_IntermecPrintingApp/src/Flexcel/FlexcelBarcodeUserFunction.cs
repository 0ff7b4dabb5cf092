/*
 * Report function that turns its arguments into barcode image bytes. Evaluate reads the barcode
 * text and type, plus either a fixed 300 by 300 size with margin 30 or three more arguments parsed
 * as integers. GetBarcode then runs the barcode generator synchronously. Out-of-memory and
 * argument errors are logged and yield null.
 */
using FlexCel.Report;
using Ixritec.BarcodeGenerator;
using DalleZo.AndroidServices.Core;

namespace IntermecPrintingApp.Flexcel
{
    /// <summary>
    /// Provides function for barcode generating.
    /// 
    /// Example of usage (in excel): =Barcode("123456", "Code128") where the first argument is the barcode string and the second is the barcode type.
    /// </summary>
    class FlexcelBarcodeUserFunction : TFlexCelUserFunction
    {
        private readonly AndroidLogger _logger;
        internal FlexcelBarcodeUserFunction(AndroidLogger logger)
        {
            _logger = logger;
        }

        public override object Evaluate(object[] parameters)
        {
            // Any argument count other than two is read as five arguments. Arguments 2 to 4 must
            // be non-null integer strings, because int.Parse throws otherwise.
            if(parameters.Length == 2)
            {
                string barcodeString = parameters[0]?.ToString();
                string type = parameters[1]?.ToString();
                const int width = 300;
                const int height = 300;
                const int margin = 30;

                return this.GetBarcode(barcodeString, type, width, height, margin);
            }
            else
            {
                string barcodeString = parameters[0]?.ToString();
                string type = parameters[1]?.ToString();
                string widthString = parameters[2].ToString();
                string heightString = parameters[3].ToString();
                string marginString = parameters[4].ToString();
                return GetBarcode(barcodeString, type, int.Parse(widthString), int.Parse(heightString), int.Parse(marginString));
            }
        }

        private byte[] GetBarcode(string barcodeString, string type, int width = 300, int height = 300, int margin = 30)
        {
            byte[] barcode = null;
            try
            {
                // GetAwaiter().GetResult() blocks until generation finishes. It rethrows the
                // original exception rather than an AggregateException, so the catch clauses below
                // can match it.
                barcode = new BarcodeGenerator().GetBarcodeAsync(barcodeString, type, width, height, margin).GetAwaiter().GetResult();
            }
            catch (System.OutOfMemoryException e)
            {
                _logger.LogNotice(e.ToString());
            }
            catch (System.ArgumentException ex)
            {
                _logger.LogError("Error for barcode: " + barcodeString + " Details: " + ex.ToString());
            }

            // Null when generation failed with one of the two caught exceptions; any other
            // exception propagates to the report.
            return barcode;
        }
    }
}
