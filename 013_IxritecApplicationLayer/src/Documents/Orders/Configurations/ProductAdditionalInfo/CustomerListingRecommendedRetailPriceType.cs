/*
 * Built-in additional info type named CustomerListingRecommendedRetailPrice. On the custom task
 * scheduler it checks whether the product is listed at the order's customer for the draft's sales
 * team. If it is, it yields the listing's recommended price, formatted by the supplied formatter.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class CustomerListingRecommendedRetailPriceType : OrderProductAdditionalInfoType
    {
        public CustomerListingRecommendedRetailPriceType()
            : base("CustomerListingRecommendedRetailPrice")
        {

        }

        internal override async Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(OrderProduct orderProduct, EditableOrderDraft editableOrderDraft,
            IAdditionalInfoFormater additionalInfoFormater)
        {
            List<BuildInOrderProductAdditionalInfo> result = new List<BuildInOrderProductAdditionalInfo>();

            // The list is filled inside the scheduled delegate and returned only after the await,
            // so callers receive it complete.
            await CustomTaskScheduler.Schedule(() =>
            {
                // Both the listing check and the listing data lookup pass the draft's sales team
                // as the only team; a product not listed there gives an empty result.
                if (orderProduct.BlProduct.CheckIfIsListedAtCustomer(editableOrderDraft.BlOrder.Customer, new[] { editableOrderDraft.BlOrderDraft.SalesTeam }))
                {
                    var listingPrices = orderProduct.BlProduct.GetListingData(editableOrderDraft.BlOrder.Customer, new[] { editableOrderDraft.BlOrderDraft.SalesTeam });
                    // A null listing, or a listing with no recommended price, leaves the result
                    // empty rather than adding an entry with no value.
                    decimal? recommendedPrice = listingPrices?.RecommendedPrice;
                    if (recommendedPrice != null)
                    {
                        result.Add(new BuildInOrderProductAdditionalInfo(BuildInOrderProductAdditionalInfoType.CustomerListingRecommendedRetailPrice,
                            null, additionalInfoFormater.GetValueForPrice(recommendedPrice.Value), AdditionalProperties, additionalInfoFormater));
                    }

                }

            });

            return result;
        }
    }
}
