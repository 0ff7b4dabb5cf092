/*
 * Lists the delivery dates of one product within one booking sheet product group, keyed by
 * BSPDD_ID. The left outer join keeps an assignment that has no delivery dates, and such a row
 * yields a null key. For a null key, Load returns an empty definition without querying; for any
 * other key it loads the full definition with the stored group and product ids.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class BookingSheetDeliveryDateDefinitionCollection : BusinessObjectCollection<int?, BookingSheetDeliveryDateDefinition>
    {
        /// <summary>
        /// Restricts the joined rows to the single product assignment given to the constructor.
        /// </summary>
        private const string BookingSheetDeliveryDateDefinitionStatement = @"
         and BookingSheetProductAssignment.BSPG_ID = @bookingSheetProductGroupId
         and BookingSheetProductAssignment.PRD_ID = @productId";

        private readonly int _productGroupInternalId;
        private readonly int _productInternalId;

        private const string DataSourceBookingSheetDeliveryDateDefinitionStatement = @"
         BookingSheetProductAssignment
         left outer join BookingSheetProductDelDate 
           on BookingSheetProductDelDate.BSPG_ID = BookingSheetProductAssignment.BSPG_ID
          and BookingSheetProductDelDate.PRD_ID = BookingSheetProductAssignment.PRD_ID ";

        /// <summary>
        /// The ids are bound for the list query and also kept in fields, because Load needs them to
        /// read a single delivery date.
        /// </summary>
        internal BookingSheetDeliveryDateDefinitionCollection(int productGroupInternalId, int productInternalId)
            : base("BSPDD_ID", DataSourceBookingSheetDeliveryDateDefinitionStatement, BookingSheetDeliveryDateDefinitionStatement, 
                   new DbIntParameter("bookingSheetProductGroupId", productGroupInternalId),
                   new DbIntParameter("productId", productInternalId))
        {
            _productGroupInternalId = productGroupInternalId;
            _productInternalId = productInternalId;
        }

        public BookingSheetDeliveryDateDefinition GetDeliveryDateDefinition(int? deliveryDateId)
        {
            return GetObjectByInternalId(deliveryDateId);
        }

        public BookingSheetDeliveryDateDefinition GetDeliveryDateDefinitionAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// E.g. an assignment with no rows in BookingSheetProductDelDate gives one item with key
        /// null and an empty definition, while key 7 reads the row with BSPDD_ID 7 for the same
        /// group and product.
        /// </summary>
        protected override BookingSheetDeliveryDateDefinition Load(int? deliveryDateId)
        {
            if (deliveryDateId == null)
                return new BookingSheetDeliveryDateDefinition();

            return new BookingSheetDeliveryDateDefinition(_productGroupInternalId, _productInternalId, deliveryDateId.Value);
        }
    }
}
