
/*
 * Supplies the eleven temporary order tables to the ModuleWithTemporary base: the order and its
 * items, manual and removed discounts, available products, one-time customer info, commitments,
 * mail recipients, combo members, delivery schedules and customer inventory. A new array is built
 * on every access.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryOrder : ModuleWithTemporary
    {
        internal override string[] TableNames => new string[]
                { "TemporaryOrder",
                "TemporaryOrderItem",
                "TemporaryOrderManualDiscount",
                "TemporaryOrderAvailableProducts",
                "TemporaryOneTimeCustomerInfo",
                "TemporaryOrderCommitment",
                "TemporaryOrderMailNotificationRecipient",
                "TemporaryOrderItemComboMember",
                "TemporaryOrderItemDeliverySchedule",
                "TemporaryOrderCustomerInventory",
                "TemporaryOrderRemovedManualDiscount"
        };   
    }
}
