using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Database.Repository;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Discounts;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Settings;

namespace Ixritec.BusinessLayer.Infrastructure.Pricing.Calculators
{
    /// <summary>
    /// Provides functions for initialization of pricing data
    /// </summary>
    internal class InitializeTask
    {
        #region Members
        /// <summary>
        /// pricing settings to get the current customer from
        /// </summary>
        private readonly DocumentSettings _documentSettings;

        /// <summary>
        /// cancel token to cancel the operation
        /// </summary>
        private readonly PricingCancellationToken _cancelTokenSource;

        /// <summary>
        /// discount collection, to be notified with discounts during discount initialization
        /// </summary>
        private readonly DiscountCollection _discountCollection;

        /// <summary>
        /// document item storage collection to be filled with all necessary <seealso cref="DocumentItem"/> data
        /// </summary>
        private readonly DocumentItemStorage _documentItemStorage;

        /// <summary>
        /// Repository to fill the document item storage
        /// </summary>
        private readonly DocumentItemRepository _documentItemRepository;
        #endregion

        #region Constructors
        /// <summary>
        /// The task gets its own DocumentItemRepository; the other collaborators are shared with
        /// the caller.
        /// </summary>
        internal InitializeTask(DocumentSettings documentSettings,
            PricingCancellationToken cancelTokenSource, DiscountCollection discountCollection,
            DocumentItemStorage documentItemStorage)
        {
            _documentItemRepository = new DocumentItemRepository();

            _documentSettings = documentSettings;
            _cancelTokenSource = cancelTokenSource;
            _discountCollection = discountCollection;
            _documentItemStorage = documentItemStorage;
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Initializes all active discounts
        /// </summary>
        internal void ReloadDiscounts()
        {
            // Reloads the discounts for the current document and passes the cancel token so the
            // load can be stopped.
            _discountCollection.LoadItems(_documentSettings, _cancelTokenSource);
        }

        /// <summary>
        /// Empties the shared storage, so items must be loaded again before pricing uses them.
        /// </summary>
        internal void ClearDocumentItemStorage()
        {
            _documentItemStorage.Clear();
        }

        /// <summary>
        /// Returns the ids of all document items
        /// </summary>
        internal IEnumerable<int> GetDocumentItemIds()
        {
            // Reads the line ids of the temporary document named in the document settings.
            return _documentItemRepository.GetDocumentItemIds(_documentSettings.TemporaryDocumentId);
        }

        #endregion
    }
}
