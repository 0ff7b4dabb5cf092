/*
 * Implements the GetBarcode template function. It takes a value and a format, plus optional width,
 * height and margin. It asks the session's barcode generator for image bytes and blocks until they
 * arrive. If generation fails it logs a warning and returns null.
 */
using System;
using FlexCel.Report;
using Ixritec.ApplicationLayer.Core.Logging;

namespace Ixritec.ApplicationLayer.Core.FlexCelPrinting
{
    internal class FlexcelBarcodeUserFunction : TFlexCelUserFunction
    {
        private readonly AppLogger _logger;

        internal FlexcelBarcodeUserFunction(AppLogger logger)
        {
            _logger = logger;
        }

        public override object Evaluate(object[] parameters)
        {
            // With exactly two arguments the defaults from GetBarcode apply, so the image is 300
            // by 300 with a margin of 30.
            if (parameters.Length == 2)
            {
                var barCodeValue = parameters[0]?.ToString();
                var barCodeFormat = parameters[1]?.ToString();
                return GetBarcode(barCodeValue, barCodeFormat);
            }
            // Any other count is read as five arguments. The last three go through Int32.Parse
            // before GetBarcode is called, so non-integer text throws here, outside GetBarcode's
            // handlers.
            var param1 = parameters[0]?.ToString();
            var param2 = parameters[1]?.ToString();
            var param3 = parameters[2].ToString();
            var param4 = parameters[3].ToString();
            var param5 = parameters[4].ToString();
            return GetBarcode(param1, param2, Int32.Parse(param3),Int32.Parse(param4), Int32.Parse(param5));
        }

        private byte[] GetBarcode(string barcodeString, string type, int width = 300, int height = 300, int margin = 30)
        {
            byte[] barcodeImage = null;
            try
            {
                // Waiting on Result wraps exceptions raised inside the task in AggregateException,
                // so those land in the general catch rather than the first two.
                barcodeImage = ApplicationSessionContext.Instance.BarcodeGenerator.GetBarcodeAsync(barcodeString, type, width, height, margin).Result;
            }
            catch (OutOfMemoryException e)
            {
                _logger.LogWarningAsync(e.ToString()).GetAwaiter().GetResult();
            }
            catch (ArgumentException argumentException)
            {
                _logger.LogWarningAsync("Error for barcode: " + barcodeString + " Details: " + argumentException.ToString()).
                    GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                _logger.LogWarningAsync($"Flexcel - Get Barcode failed with error: {ex}");
            }

            // Null when any handler above ran, so the template cell receives no image.
            return barcodeImage;
        }
    }
}
