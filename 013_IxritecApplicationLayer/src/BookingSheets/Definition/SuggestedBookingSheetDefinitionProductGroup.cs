/*
 * Wraps a business-layer suggested product group and the definition it belongs to. It loads the
 * group's products on demand as SuggestedBookingSheetProduct wrappers.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class SuggestedBookingSheetDefinitionProductGroup : BookingSheetProductGroup
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetProductGroup
            _suggestedBookingSheetProductGroup;

        private readonly BookingSheetDefinition _bookingSheetDefinition;

        internal SuggestedBookingSheetDefinitionProductGroup(Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetProductGroup
            suggestedBookingSheetProductGroup, BookingSheetDefinition bookingSheetDefinition,
            string commonGroupIdentificator, bool isVirtual) : base(suggestedBookingSheetProductGroup,
            commonGroupIdentificator, isVirtual)
        {
            _suggestedBookingSheetProductGroup = suggestedBookingSheetProductGroup;
            _bookingSheetDefinition = bookingSheetDefinition;
        }

        /// <summary>
        /// Each call reloads the items and creates new wrappers. It passes the parent definition so
        /// that each product is tied to it. SuggestedBookingSheetProduct.Create requires the
        /// scheduler, which is why it is called inside the scheduled lambda.
        /// </summary>
        public async Task<CollectionPresenter<SuggestedBookingSheetProduct>> GetProductsAsync()
        {
            var products = new List<SuggestedBookingSheetProduct>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var groupProducts = _suggestedBookingSheetProductGroup.SuggestedBookingSheetProducts;
                groupProducts.LoadItems();

                foreach (var groupProduct in groupProducts)
                {
                    products.Add(SuggestedBookingSheetProduct.Create(groupProduct, _bookingSheetDefinition));
                }
            });
            
            return new CollectionPresenter<SuggestedBookingSheetProduct>(products);
        }

        /// <summary>
        /// Reports true regardless of how many products the group holds.
        /// </summary>
        internal override bool IsEmpty()
        {
            return true;
        }
    }
}
