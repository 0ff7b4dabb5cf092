/*
 * Official product group that keeps the owning definition, so the products it hands out can later
 * fetch product information through it. GetProductsAsync loads the group's products on the custom
 * scheduler and builds each through OfficialBookingSheetProduct.Create, which also fills their
 * base wrappers. IsEmpty checks the same product collection.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class OfficialBookingSheetDefinitionProductGroup : BookingSheetProductGroup
    {
        private readonly OfficialBookingSheetProductGroup _officialBookingSheetProductGroup;
        private readonly BookingSheetDefinition _bookingSheetDefinition;

        internal OfficialBookingSheetDefinitionProductGroup(Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetProductGroup officialBookingSheetProductGroup, BookingSheetDefinition bookingSheetDefinition, string commonGroupIdentificator, bool isVirtual)
            : base(officialBookingSheetProductGroup, commonGroupIdentificator, isVirtual)
        {
            _officialBookingSheetProductGroup = officialBookingSheetProductGroup;
            _bookingSheetDefinition = bookingSheetDefinition;
        }

        /// <summary>
        /// Builds a new list of product wrappers on each call; nothing is cached, so two calls
        /// return different instances.
        /// </summary>
        public async Task<CollectionPresenter<OfficialBookingSheetProduct>> GetProductsAsync()
        {
            var products = new List<OfficialBookingSheetProduct>();

            await CustomTaskScheduler.Schedule(() =>
            {
                OfficialBookingSheetProductCollection officialBookingSheetProducts = _officialBookingSheetProductGroup.OfficialBookingSheetProducts;
                officialBookingSheetProducts.LoadItems();
                foreach (Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetProduct officialBookingSheetProduct in officialBookingSheetProducts)
                {
                    products.Add(OfficialBookingSheetProduct.Create(officialBookingSheetProduct, _bookingSheetDefinition));
                }
            });

            return new CollectionPresenter<OfficialBookingSheetProduct>(products);
        }

        /// <summary>
        /// Reports empty when this group holds no products.
        /// </summary>
        internal override bool IsEmpty()
        {
            // Loads the collection on the calling thread rather than through the scheduler, then
            // compares the count with zero.
            OfficialBookingSheetProductCollection officialBookingSheetProducts = _officialBookingSheetProductGroup.OfficialBookingSheetProducts;
            officialBookingSheetProducts.LoadItems();
            return officialBookingSheetProducts.Count == 0;
        }
    }
}
