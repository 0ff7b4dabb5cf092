/*
 * Internal hooks through which customization supplies order product flags, statistics, additional
 * info, and base price text and label, each built for a CultureInfo the caller passes in.
 * GetBasePriceDepends instead returns the business-layer base price dependencies of a product.
 */
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductFlags;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderStatistics;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.Xml;
using System.Collections.Generic;
using BLBasicPriceDepends = Ixritec.BusinessLayer.Documents.Orders.CustomBasePriceDepends;
using System.Globalization;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations
{
    internal interface IOrderCustomization
    {
        OrderProductCustomFlag GetCustomProductFlag(OrderProduct product, string id, string color, CultureInfo cultureInfo);

        CustomOrderStatistic GetCustomStatistic(string extensionId, CultureInfo cultureInfo);

        /// <summary>
        /// The order item id is nullable, so additional info can be requested without one.
        /// </summary>
        CustomOrderProductAdditionalInfo GetCustomProductAdditionalInfo(
            OrderProduct orderProduct,
            int? orderItemInteralId,
            string id,
            ProductAdditionalInfoProperties additionalProperties,
            CultureInfo cultureInfo);

        /// <summary>
        /// Receives an IBasePriceFormater, whose GetValueForPrice turns a decimal price into text,
        /// together with the culture.
        /// </summary>
        string GetCustomProductBasePriceValue(
            OrderProduct orderProduct,
            IBasePriceFormater basePriceFormater,
            CultureInfo cultureInfo);

        string GetCustomProductBasePriceLabel(OrderProduct orderProduct, CultureInfo cultureInfo);

        IEnumerable<BLBasicPriceDepends> GetBasePriceDepends(OrderProduct orderProduct);
    }
}
