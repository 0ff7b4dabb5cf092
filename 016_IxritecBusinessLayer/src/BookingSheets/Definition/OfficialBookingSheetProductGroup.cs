/*
 * An official booking sheet product group that adds a lazily built product collection and a
 * read-only rebate definition collection to the loaded group.
 */
using System;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class OfficialBookingSheetProductGroup : BookingSheetProductGroup
    {
        private readonly Lazy<OfficialBookingSheetProductCollection> _officialBookingSheetProducts;

        public OfficialBookingSheetProductCollection OfficialBookingSheetProducts
        {
            get
            {
                return _officialBookingSheetProducts.Value;
            }
        }

        public override RebateDefinitionCollection RebateDefinitions { get; }

        internal OfficialBookingSheetProductGroup(int bookingSheetProductGroupId)
            : base(bookingSheetProductGroupId)
        {
            // Deferred to first access; by then the base constructor has filled the id and Unit
            // that the product collection binds.
            _officialBookingSheetProducts = new Lazy<OfficialBookingSheetProductCollection>(() =>
                {
                    return new OfficialBookingSheetProductCollection(this);
                });
            // Built with null as its second argument, so the rebate definitions here are not tied
            // to an order.
            RebateDefinitions = new ReadOnlyRebateDefinitionCollection(this, null);
        }

    }
}
