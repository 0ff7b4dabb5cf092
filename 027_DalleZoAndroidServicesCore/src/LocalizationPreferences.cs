namespace DalleZo.AndroidServices.Core
{
    /// <summary>
    /// Holds static helpers only; the calendars are needed when culture data refers to them at
    /// runtime.
    /// </summary>
    public class LocalizationPreferences
    {
        /// <summary>
        /// Creates instances of the calendar types so that the linker does not strip them.
        /// </summary>
        public static void PreventLinkerFromStrippingCommonLocalizationReferences()
        {
            // Constructing each calendar makes it visibly used, so trimming keeps these types.
            _ = new System.Globalization.GregorianCalendar();
            _ = new System.Globalization.PersianCalendar();
            _ = new System.Globalization.UmAlQuraCalendar();
            _ = new System.Globalization.ThaiBuddhistCalendar();
        }
    }
}
