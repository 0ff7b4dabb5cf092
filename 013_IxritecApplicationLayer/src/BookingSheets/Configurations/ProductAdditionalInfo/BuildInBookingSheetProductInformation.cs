/*
 * An information entry that also records the built-in kind that produced it. The producing types
 * in this document pass null Text, so Type is what tells the entries apart.
 */
namespace Ixritec.ApplicationLayer.BookingSheets.Configurations.ProductAdditionalInfo
{
    public class BuildInBookingSheetProductInformation : BookingSheetProductInformation
    {
        private readonly BuildInBookingSheetProductInformationType _type;

        internal BuildInBookingSheetProductInformation(BuildInBookingSheetProductInformationType type, string text, string value) : base(text, value)
        {
            _type = type;
        }

        public BuildInBookingSheetProductInformationType Type => _type;
    }
}
