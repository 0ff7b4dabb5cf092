/*
 * An official booking sheet product that adds lazily built delivery dates to the base product.
 */
using System;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class OfficialBookingSheetProduct : BookingSheetProduct
    {
        private readonly Lazy<BookingSheetDeliveryDateDefinitionCollection> _deliveryDates;

        internal OfficialBookingSheetProduct(BookingSheetProductGroup bookingSheetProductGroup, int productId)
            : base(bookingSheetProductGroup, productId)
        {
            // The factory runs on the first read of DeliveryDates and reads the group's
            // ProductGroupInternalId at that moment, pairing it with the product id; later reads
            // return the same collection.
            _deliveryDates = new Lazy<BookingSheetDeliveryDateDefinitionCollection>(
                                () =>
                                {
                                    return new BookingSheetDeliveryDateDefinitionCollection(bookingSheetProductGroup.ProductGroupInternalId,
                                                                                            productId);
                                });
        }

        public BookingSheetDeliveryDateDefinitionCollection DeliveryDates
        {
            get
            {
                return _deliveryDates.Value;
            }
        }
    }
}
