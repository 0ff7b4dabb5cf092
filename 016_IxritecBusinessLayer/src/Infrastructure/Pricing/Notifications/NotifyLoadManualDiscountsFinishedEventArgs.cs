/*
 * Reports that manual discounts were loaded for an object, identified by an optional item id, an
 * identifier string and a type. The discount sequence is stored without being copied, so a lazily
 * built sequence is evaluated when subscribers read it.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications
{
    using System.Collections.Generic;

    using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;

    internal class NotifyLoadManualDiscountsFinishedEventArgs : System.EventArgs
    {
        internal NotifyLoadManualDiscountsFinishedEventArgs(
            int? documentItemId, 
            string identifier, 
            ManualDiscountForObjectType type, 
            IEnumerable<Discount> discounts)
        {
            this.DocumentItemId = documentItemId;
            this.Discounts = discounts;
            this.Type = type;
            this.Identifier = identifier;
        }

        /// <summary>
        /// Nullable, so the event can describe an object that is not a document item.
        /// </summary>
        internal int? DocumentItemId { get; private set; }

        internal string Identifier { get; private set; }

        internal ManualDiscountForObjectType Type { get; private set; }

        internal IEnumerable<Discount> Discounts { get; private set; }
    }
}
