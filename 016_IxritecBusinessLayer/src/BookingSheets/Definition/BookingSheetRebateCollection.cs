/*
 * Lists the rebate definitions of one booking sheet product group, keyed by BSDD_ID from
 * BookingSheetDiscountDef and filtered to the group's id, and builds a ReadOnlyRebateDefinition
 * for each key through Load.
 */
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    class BookingSheetRebateCollection : BusinessObjectCollection<int, ReadOnlyRebateDefinition>
    {
        /// <summary>
        /// Begins with 'and', so it is written to follow an existing condition; the group id is
        /// bound once, in the constructor.
        /// </summary>
        private const string RebateDefinitionStatement =
       @"
         and BookingSheetDiscountDef.BSPG_ID = @productGroupId";

        private readonly BookingSheetProductGroup _bookingSheetProductGroup;
        private readonly int? _bookingSheetOrderId;

        internal BookingSheetRebateCollection(BookingSheetProductGroup bookingSheetProductGroup, int? bookingSheetOrderId)
            : base("BSDD_ID", "BookingSheetDiscountDef", RebateDefinitionStatement,
                  new DbIntParameter("productGroupId", bookingSheetProductGroup.ProductGroupInternalId))
        {
            _bookingSheetProductGroup = bookingSheetProductGroup;
            _bookingSheetOrderId = bookingSheetOrderId;
        }

        public ReadOnlyRebateDefinition GetRebateDefinition(int rebateDefinitionInternalId)
        {
            return this.GetObjectByInternalId(rebateDefinitionInternalId);
        }

        public ReadOnlyRebateDefinition GetRebateDefinitionAtIntex(int index)
        {
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Each built definition receives the owning group and the order id given to the
        /// constructor, which may be null.
        /// </summary>
        protected override ReadOnlyRebateDefinition Load(int rebateDefinitionInternalId)
        {
            return new ReadOnlyRebateDefinition(_bookingSheetProductGroup, rebateDefinitionInternalId, _bookingSheetOrderId);
        }
    }
}
