/*
 * Builds the arguments for the manual-discounts-loaded notification from the DiscountCollection
 * passed in at construction. Given a document item, it keeps that item's manual discounts that are
 * not header discounts and tags them with the item's internal id, identifier and object type.
 * Given null, it takes the document's manual discounts and tags them as header-level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Notifications;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    /// <summary>
    /// Tasks that calculates available manual discounts for document or items (if passed)
    /// </summary>
    internal class ManualDiscountTask
    {
        #region Members
        /// <summary>
        /// Calculated and active discounts of the current document
        /// </summary>
        private readonly DiscountCollection _availableDiscountCollection;
        #endregion

        #region Constructors
        internal ManualDiscountTask(DiscountCollection availableDiscountCollection)
        {
            _availableDiscountCollection = availableDiscountCollection;
        }
        #endregion

        #region Internal Functions
        internal NotifyLoadManualDiscountsFinishedEventArgs AvailableManualDiscounts(DocumentItem documentItem)
        {
            IEnumerable<Discount> availableDiscounts;
            // When documentItem is null these defaults stay as they are: no internal id, no
            // identifier and the Header object type. This marks the result as document-level.
            int? internalId = null;
            var forObjectType = ManualDiscountForObjectType.Header;
            string identifier = null;

            if (documentItem != null)
            {
                // filter header discounts!, because header discounts are always calculated internally
                availableDiscounts =
                    _availableDiscountCollection.GetAvailableDiscountsForDocumentItem(documentItem).Where(
                        x => x.IntType != DiscountIntType.HeaderDiscount && x.ManualDiscount);
                internalId = documentItem.DocumentItemInternalId;

                // Row and ComboMemberRow both map to Row. Any other item type leaves forObjectType
                // at Header, even though a document item was passed.
                switch (documentItem.Type)
                {
                    // calc document item specific discounts
                    case DocumentItemType.Row:
                    case DocumentItemType.ComboMemberRow:
                        forObjectType = ManualDiscountForObjectType.Row;
                        break;

                    // calc product specific discounts
                    case DocumentItemType.Product:
                        forObjectType = ManualDiscountForObjectType.Product;
                        break;
                }

                identifier = documentItem.Identifier;
            }
            else
            {
                // header discounts are always calculated internally
                availableDiscounts = _availableDiscountCollection.GetAvailableManualDiscountsForDocument();
            }

            // In the item branch, Where is deferred. The filter runs only when the receiver
            // enumerates availableDiscounts, and it re-runs on each enumeration.
            return new NotifyLoadManualDiscountsFinishedEventArgs(internalId, identifier, forObjectType,
                availableDiscounts);
        }
        #endregion
    }
}
