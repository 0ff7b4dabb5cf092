namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Settings
{
    public class OrderTileFieldSettings
    {
        public OrderTileFieldSettings(bool hideIfEmpty, bool hideInContext, OrderTileFieldHorizontalAlignment horizontalAlignment)
        {
            HideIfEmpty = hideIfEmpty;
            HideInContext = hideInContext;
            HorizontalAlignment = horizontalAlignment;
        }

        public bool HideIfEmpty { get; }

        /// <summary>
        /// Hides the field when the part of the context it shows (the customer, the sales team) is
        /// already known from where the list is opened.
        /// </summary>
        public bool HideInContext { get; }

        public OrderTileFieldHorizontalAlignment HorizontalAlignment { get; }
    }
}
