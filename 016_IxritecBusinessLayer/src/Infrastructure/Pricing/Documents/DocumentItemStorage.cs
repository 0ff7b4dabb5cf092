/*
 * Keeps the loaded rows of one document in a dictionary, under a lock, so that discount
 * recalculation can look across all rows. GetDocumentItem always loads a fresh row from the
 * repository, gives it the available discounts of a cached row with the same Identifier as its
 * OldAvailableDiscounts, and, when asked, stores it in place of the old entry. Combo product rows
 * are not stored themselves; only their members are. GetProductItem builds a product row that is
 * neither loaded from the repository nor stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Products;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Documents
{
    internal class DocumentItemStorage
    {
        private readonly object _documentItemLock = new object();
        /// <summary>
        /// Plain rows are keyed by their row id as text and combo members by their Identifier.
        /// </summary>
        private readonly Dictionary<string, DocumentItem> _documentItems;
        private readonly IDocumentItemRepository _documentItemRepository;
        private readonly ProductStorage _productStorage;
        private readonly PricingSettings _pricingSettings;

        internal DocumentItemStorage(IDocumentItemRepository documentItemRepository, ProductStorage productStorage, PricingSettings pricingSettings)
        {
            _documentItems = new Dictionary<string, DocumentItem>();
            _productStorage =  productStorage;
            _documentItemRepository = documentItemRepository;
            _pricingSettings = pricingSettings;
        }

        internal IEnumerable<DocumentItem> AllDocumentItems
        {
            get
            {
                lock (_documentItemLock)
                {
                    // Returns the dictionary's Values collection itself, not a copy.
                    return _documentItems.Values;
                }
            }
        }

        internal int SalesTeamInternalId { get; set; }

        internal DocumentItem GetDocumentItem(string temporaryDocumentId, int documentItemInternalId, bool insertToStorage)
        {
            DocumentItem item;
            lock (_documentItemLock)
            {
                // Always reads from the repository; the cache is only used to look up the earlier
                // version of the row.
                item = _documentItemRepository.GetDocumentItem(temporaryDocumentId, documentItemInternalId, SalesTeamInternalId, _productStorage, _pricingSettings);
                // Must run before the new row is stored, because storing replaces the old entry;
                // only an earlier row with positive quantity is matched, and Recalculate compares
                // its discounts with the new ones.
                var oldItem = _documentItems.Values.FirstOrDefault(x => x.Quantity > 0 && x.Identifier == item.Identifier);
                item.OldAvailableDiscounts = oldItem != null ? oldItem.AvailableDiscounts : null;
                if (insertToStorage)
                {
                    if (item.Type.Equals(DocumentItemType.ComboProductRow))
                    {
                        foreach (var comboMemberDocumentItem in item.ComboMembers)
                        {
                            AddItemToStorage(comboMemberDocumentItem, comboMemberDocumentItem.Identifier);
                        }
                    }
                    else
                    {
                        // For example, row 7 is stored under the key "7", so a later load of row 7
                        // replaces it.
                        AddItemToStorage(item, documentItemInternalId.ToString());
                    }
                }
            }
            return item;
        }

        private void AddItemToStorage(DocumentItem item, string key)
        {
            // An existing key is overwritten, so the most recent load of a row wins.
            if (_documentItems.ContainsKey(key))
            {
                _documentItems[key] = item;
                return;
            }
            _documentItems.Add(key, item);
        }

        internal DocumentItem GetProductItem(Ixritec.BusinessLayer.Products.Product product, CodelistItem rowType)
        {
            // The new row takes the current SalesTeamInternalId, which has to be set before this
            // is called.
            return new DocumentItem(product, rowType, SalesTeamInternalId, _productStorage, _pricingSettings);
        }

        internal void Clear()
        {
            // Drops all cached rows, so the next load of a row gets no OldAvailableDiscounts.
            _documentItems.Clear();
        }
    }
}
