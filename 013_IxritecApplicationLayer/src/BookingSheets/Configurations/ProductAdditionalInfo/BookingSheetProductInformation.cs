/*
 * Base class for product information entries: an immutable pair of Text and Value, set once
 * through the internal constructor.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    public abstract class BookingSheetProductInformation
    {
        internal BookingSheetProductInformation(string text, string value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; private set; }

        public string Value { get; private set; }
    }
}
