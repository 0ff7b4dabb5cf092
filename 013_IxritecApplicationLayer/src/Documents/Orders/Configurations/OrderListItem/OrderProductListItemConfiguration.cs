/*
 * Holds the display settings for product list items in orders that the base
 * ProductListItemConfiguration does not cover: width, base-price and additional-information
 * switches, and maximum line counts for three text areas. Setters are internal, so values come
 * from this assembly. Equals extends the base comparison with these six members, and CreateDefault
 * supplies the preset.
 */
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Configurations;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderListItem
{

    /// <summary> 
    /// Configuration for Product List Items in Orders. Configuration can either come from data Model, or from code.
    /// </summary>
    public class OrderProductListItemConfiguration : ProductListItemConfiguration<OrderProductListItemFields>
    {

        public OrderProductListItemWidth Width { get; internal set; }

        public bool BasePrice { get; internal set; }

        public bool AdditionalInformation { get; internal set; }

        public int PrimaryInformationMaxLines { get; internal set; }

        public int SecondaryInformationMaxLines { get; internal set; }

        public int AdditionalInformationMaxLines { get; internal set; }

        /// <summary>
        /// Returns true only when base.Equals is true and all six members match. If obj is not an
        /// OrderProductListItemConfiguration, the base result is returned unchanged.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = base.Equals(obj);
            OrderProductListItemConfiguration configuration = obj as OrderProductListItemConfiguration;
            if (result && configuration != null)
            {
                if (Width != configuration.Width)
                {
                    result = false;
                }

                if (BasePrice != configuration.BasePrice)
                {
                    result = false;
                }

                if (AdditionalInformation != configuration.AdditionalInformation)
                {
                    result = false;
                }

                if (PrimaryInformationMaxLines != configuration.PrimaryInformationMaxLines)
                {
                    result = false;
                }

                if (SecondaryInformationMaxLines != configuration.SecondaryInformationMaxLines)
                {
                    result = false;
                }

                if (AdditionalInformationMaxLines != configuration.AdditionalInformationMaxLines)
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Title, Subtitle, Flags and Image are base-class settings set here together with this
        /// class's own. The default allows two lines of primary information and one line each of
        /// secondary and additional information.
        /// </summary>
        internal static OrderProductListItemConfiguration CreateDefault()
        {
            return new OrderProductListItemConfiguration
            {
                Title = OrderProductListItemFields.ProductName,
                Subtitle = OrderProductListItemFields.ProductInformation,
                AdditionalInformation = true,
                BasePrice = true,
                Flags = true,
                Image = true,
                Width = OrderProductListItemWidth.TwoThirdsOfScreen,
                PrimaryInformationMaxLines = 2,
                SecondaryInformationMaxLines = 1,
                AdditionalInformationMaxLines = 1,
            };
        }
    }
}
