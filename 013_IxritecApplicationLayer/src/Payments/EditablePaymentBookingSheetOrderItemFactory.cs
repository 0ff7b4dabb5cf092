/*
 * Turns finalized booking sheet order products into editable payment items. Each public overload
 * wraps a business-layer product in its application-layer form, using the booking sheet definition
 * and the product group's Unit. It then hands that product, with the group's RebateType, to the
 * private Create. The private Create picks the fixed- or variable-rebate item class and
 * initializes it. The collection, customer and sales team given to the constructor are shared by
 * every item this factory builds.
 */
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.ApplicationLayer.Payments
{
    class EditablePaymentBookingSheetOrderItemFactory
    {
        /// <summary>
        /// Set once in the constructor and passed unchanged into every item created, together with
        /// the customer and sales team.
        /// </summary>
        private readonly EditablePaymentItemCollection _editablePaymentItemCollection;
        private readonly Customer _customer;
        private readonly SalesTeam _salesTeam;

        internal EditablePaymentBookingSheetOrderItemFactory(EditablePaymentItemCollection editablePaymentItemCollection, Customer customer, SalesTeam salesTeam)
        {
            _editablePaymentItemCollection = editablePaymentItemCollection;
            _customer = customer;
            _salesTeam = salesTeam;
        }


        [SchedulerInvocationRequired]
        internal EditablePaymentBookingSheetOrderItem Create(Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct finalOfficialBookingSheetOrderProduct, Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup productGroup, Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition)
        {
            // The rebate rule comes from the product group, not from the product itself.
            return Create(Ixritec.ApplicationLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct.Create(finalOfficialBookingSheetOrderProduct, bookingSheetDefinition, productGroup.Unit), productGroup.RebateType);
        }


        [SchedulerInvocationRequired]
        internal EditablePaymentBookingSheetOrderItem Create(Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProduct finalConfirmedSuggestedBookingSheetOrderProduct, Ixritec.BusinessLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProductGroup productGroup, Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetDefinition bookingSheetDefinition)
        {
            // Same conversion as the official-product overload, applied to confirmed suggested
            // products.
            return Create(Ixritec.ApplicationLayer.BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrderProduct.Create(finalConfirmedSuggestedBookingSheetOrderProduct, bookingSheetDefinition, productGroup.Unit), productGroup.RebateType);
        }





        [SchedulerInvocationRequired]
        private EditablePaymentBookingSheetOrderItem Create(Ixritec.ApplicationLayer.BookingSheets.Order.BookingSheetOrderProduct product, Ixritec.BusinessLayer.BookingSheets.Definition.RebateType rebateType)
        {
            EditablePaymentBookingSheetOrderItem result;

            // Only RebateType.FixedRate selects the fixed-rebate item; every other value falls
            // through to the variable-rebate item.
            if (rebateType == Ixritec.BusinessLayer.BookingSheets.Definition.RebateType.FixedRate)
            {
                result = new EditablePaymentBookingSheetOrderItemFixRebate(product, _editablePaymentItemCollection, _customer, _salesTeam);
            }
            else
            {
                result = new EditablePaymentBookingSheetOrderItemVariableRebate(product, _editablePaymentItemCollection, _customer, _salesTeam);
            }

            // Runs on the chosen subclass before the item is returned, so both rebate kinds go
            // through the same base initialization.
            result.InitBaseProperties();

            return result;
        }
    }
}
