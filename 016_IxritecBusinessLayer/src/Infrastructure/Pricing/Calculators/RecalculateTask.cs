/*
 * Carries out one recalculation run for the pricing calculator. The constructor builds a
 * DocumentItemCalculator over the shared discount collection and a new Document for totals.
 * RecalculateDocumentItem recalculates an item and then each item the calculator returns as
 * created, RecalculateComboProduct totals a combo row, and RecalculateDocument sums the storage.
 * After each step it raises DocumentItemRecalculated or DocumentRecalculated synchronously on the
 * calling thread.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    internal class RecalculateTask
    {
        #region Events
        internal event EventHandler<NotifyDocumentItemRecalculatedEventArgs> DocumentItemRecalculated;
        internal event EventHandler<NotifyDocumentRecalculatedEventArgs> DocumentRecalculated;

        #endregion

        #region Constructors
        internal RecalculateTask(DocumentSettings documentSettings, DiscountCollection discountCollection, DocumentItemStorage documentItemStorage, PricingSettings pricingSettings)
        {
            _documentSettings = documentSettings;
            _documentItemStorage = documentItemStorage;
            var documentItemRepository = new DocumentItemRepository();
            _documentItemCalculator = new DocumentItemCalculator(discountCollection, pricingSettings, documentItemRepository, documentSettings);
            // Each task gets its own Document, and PricingCalculator builds a new task for each
            // Recalculate call.
            _document = new Document(pricingSettings);
        }
        #endregion

        #region RecalculateDocumentTask and RecalculateDocumentItemTask methods
        internal void RecalculateDocumentItem(DocumentItem documentItem, bool initializeItem, PricingCancellationToken cancelTokenSource)
        {
            // The requested item is recalculated with false and the caller's initializeItem.
            // Created items below get true and never initialization.
            IEnumerable<DocumentItem> cratedDocumentItems = _documentItemCalculator.Recalculate(documentItem, _documentItemStorage, false, initializeItem);

            // The requested item is reported even if cancellation came meanwhile. The token is
            // checked only before each created item, so a cancel skips the remaining created
            // items.
            if (DocumentItemRecalculated != null)
                DocumentItemRecalculated.Invoke(this, new NotifyDocumentItemRecalculatedEventArgs(documentItem.DocumentItemInternalId, documentItem.DocumentItemComboMemberInternalId, documentItem.Product?.ProductInternalId,
                    documentItem.ValueWithoutVat, documentItem.ValueWithoutDiscountsAndVat, documentItem.InitialValueWithoutVAT, documentItem.VatValue, documentItem.Vat2Value, documentItem.Vat3Value, documentItem.AppliedDiscountCollection.AppliedDiscounts,
                    documentItem.AppliedDiscountCollection.Subtotals, documentItem.AvailableManualDiscounts));

            foreach (var cratedDocumentItem in cratedDocumentItems)
            {
                if (cancelTokenSource.IsCancellationRecalculateRequested)
                    return;

                _documentItemCalculator.Recalculate(cratedDocumentItem, _documentItemStorage, true, false);

                if (DocumentItemRecalculated != null)
                    DocumentItemRecalculated.Invoke(this, new NotifyDocumentItemRecalculatedEventArgs(cratedDocumentItem.DocumentItemInternalId, cratedDocumentItem.DocumentItemComboMemberInternalId, cratedDocumentItem.Product?.ProductInternalId,
                        cratedDocumentItem.ValueWithoutVat, cratedDocumentItem.ValueWithoutDiscountsAndVat, cratedDocumentItem.InitialValueWithoutVAT, cratedDocumentItem.VatValue, cratedDocumentItem.Vat2Value, cratedDocumentItem.Vat3Value, cratedDocumentItem.AppliedDiscountCollection.AppliedDiscounts,
                        cratedDocumentItem.AppliedDiscountCollection.Subtotals, cratedDocumentItem.AvailableManualDiscounts));
            }
        }

        internal void RecalculateComboProduct(DocumentItem documentItem)
        {
            _documentItemCalculator.RecalculateComboProduct(documentItem);

            // A combo row is reported with empty applied-discount and available-manual-discount
            // lists; only its subtotals come from the calculator.
            if (DocumentItemRecalculated != null)
                DocumentItemRecalculated.Invoke(this, new NotifyDocumentItemRecalculatedEventArgs(documentItem.DocumentItemInternalId, documentItem.DocumentItemComboMemberInternalId,
                    documentItem.Product?.ProductInternalId, documentItem.ValueWithoutVat, documentItem.ValueWithoutDiscountsAndVat, documentItem.InitialValueWithoutVAT,
                    documentItem.VatValue, documentItem.Vat2Value, documentItem.Vat3Value, new List<AppliedDiscount>(), _documentItemCalculator.GetComboProductSubtotals(documentItem),
                    new List<Discount>()));
        }

        /// <summary>
        /// PricingCalculator passes the same storage the constructor received. The event carries
        /// the temporary document id and the Document totals.
        /// </summary>
        internal void RecalculateDocument(DocumentItemStorage documentItemStorage)
        {
            _document.Recalculate(documentItemStorage);

            if (DocumentRecalculated != null)
                DocumentRecalculated.Invoke(this, new NotifyDocumentRecalculatedEventArgs(_documentSettings.TemporaryDocumentId, _document.TotalValueWithoutVat, _document.TotalValueWithoutDiscountsAndVat, _document.TotalValue, _document.CentRoundingValue, _document.VatTotals));
        }
        #endregion

        #region Atributes
        private readonly DocumentSettings _documentSettings;
        private readonly DocumentItemStorage _documentItemStorage;
        private readonly DocumentItemCalculator _documentItemCalculator;
        private readonly Document _document;
        #endregion
    }
}
