/*
 * Adds at most one unlabelled entry with the recommended retail price from the product's listing
 * at the order draft's wholesaler. The price is formatted through GetValueForPrice. No entry is
 * produced when the draft has no wholesaler, or when the product is not listed there for the
 * draft's sales team. Likewise none appears when the listing has no recommended price. The work
 * runs inside CustomTaskScheduler.Schedule, and the list is returned after the await.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.ProductAdditionalInfo
{
    internal class WholesalerListingRecommendedRetailPriceType : OrderProductAdditionalInfoType
    {
        public WholesalerListingRecommendedRetailPriceType()
            : base("WholesalerListingRecommendedRetailPrice")
        {
        }

        internal override async Task<IEnumerable<BuildInOrderProductAdditionalInfo>> GetProductAdditionalInfoAsync(
            OrderProduct orderProduct,
            EditableOrderDraft editableOrderDraft,
            IAdditionalInfoFormater additionalInfoFormater)
        {
            var retVal = new List<BuildInOrderProductAdditionalInfo>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var wholesaler = editableOrderDraft.BlOrderDraft.Wholesaler;
                // The listing check is skipped when there is no wholesaler. The sales team is
                // wrapped as a one-element array, the same scope the listing lookup below uses.
                if (wholesaler != null && orderProduct.BlProduct.CheckIfIsListedAtWholesaler(wholesaler, new[] { editableOrderDraft.BlOrderDraft.SalesTeam }))
                {
                    var listingData = orderProduct.BlProduct.GetListingData(wholesaler, new[] { editableOrderDraft.BlOrderDraft.SalesTeam });
                    // The null-conditional yields null when no listing data is returned, so that
                    // case also ends with no entry.
                    var wholesalerListingRecommendedRetailPrice = listingData?.RecommendedPrice;
                    if (wholesalerListingRecommendedRetailPrice != null)
                    {
                        retVal.Add(new BuildInOrderProductAdditionalInfo(
                                        BuildInOrderProductAdditionalInfoType.WholesalerListingRecommendedRetailPrice,
                                        null,
                                        additionalInfoFormater.GetValueForPrice((decimal)wholesalerListingRecommendedRetailPrice),
                                        this.AdditionalProperties,
                                        additionalInfoFormater));
                    }
                }
            });

            return retVal;
        }
    }
}
