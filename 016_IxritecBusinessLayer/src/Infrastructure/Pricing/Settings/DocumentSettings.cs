using System;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Settings
{

    /// <summary>
    /// Document settings object
    /// </summary>
    class DocumentSettings
    {
        /// <summary>
        /// Customer internal id
        /// </summary>
        internal int? CustomerInternalId { get; set; }

        /// <summary>
        /// Payer id
        /// </summary>
        internal int? PayerInternalId { get; set; }

        /// <summary>
        /// Shipp To id
        /// </summary>
        internal int? ShipToInternalId { get; set; }

        /// <summary>
        /// Wholesaler id
        /// </summary>
        internal int? WholesalerInternalId { get; set; }

        /// <summary>
        /// Sales Team id
        /// </summary>
        internal int? SalesTeamInternalId { get; set; }

        /// <summary>
        /// Delivery date
        /// </summary>
        internal DateTime? DeliveryDate { get; set; }

        /// <summary>
        /// Order type id
        /// </summary>
        internal int? OrderTypeId { get; set; }

        /// <summary>
        /// Payment term id
        /// </summary>
        internal int? PaymentTermInternalId { get; set; }

        /// <summary>
        /// TemporaryDocumentId
        /// </summary>
        internal string TemporaryDocumentId { get; set; }

        /// <summary>
        /// Campaign id
        /// </summary>
        internal int? CampaignInternalId { get; set; }

        /// <summary>
        /// DeliveryDate of document items are enabled or disabled
        /// </summary>
        internal bool IsDocumentItemDeliveryDateAllowed { get; set; }

        /// <summary>
        /// Only the first row manual discount with the lowest step number is used
        /// </summary>
        internal bool IsOnlyRowManualDiscountsFirstWithLowestStepNumber { get; set; }

        /// <summary>
        /// Copy of the document settings object
        /// </summary>
        internal DocumentSettings Copy()
        {
            // Every property is a value type or a string, so the copy shares no mutable state with
            // the original. A new property must be added here too, or copies will silently drop
            // it.
            return new DocumentSettings
            {
                CustomerInternalId = this.CustomerInternalId,
                PayerInternalId = this.PayerInternalId,
                ShipToInternalId = this.ShipToInternalId,
                WholesalerInternalId = this.WholesalerInternalId,
                SalesTeamInternalId = this.SalesTeamInternalId,
                DeliveryDate = this.DeliveryDate,
                OrderTypeId = this.OrderTypeId,
                PaymentTermInternalId = this.PaymentTermInternalId,
                TemporaryDocumentId = this.TemporaryDocumentId,
                CampaignInternalId = this.CampaignInternalId,
                IsDocumentItemDeliveryDateAllowed = this.IsDocumentItemDeliveryDateAllowed,
                IsOnlyRowManualDiscountsFirstWithLowestStepNumber = this.IsOnlyRowManualDiscountsFirstWithLowestStepNumber
            };
        }
    }
}
