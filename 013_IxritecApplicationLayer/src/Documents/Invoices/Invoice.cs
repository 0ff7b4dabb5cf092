using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Codelists.Vat;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Documents.Invoices;
using BlInvoice = Ixritec.BusinessLayer.Documents.Invoices.Invoice;

namespace Ixritec.ApplicationLayer.Documents.Invoices
{
    /// <summary>
    ///     Customer invoice.
    /// </summary>
    public class Invoice
    {
        /// <summary>
        /// Wrapped business-layer invoice. Every property reads through to it, so values reflect
        /// its current state rather than a snapshot.
        /// </summary>
        private readonly BlInvoice _invoice;
        /// <summary>
        /// Search text of the most recent item request; stays null until
        /// GetInvoiceItemCollectionAsync is first called.
        /// </summary>
        private string _lastSearchText;

        internal Invoice(BlInvoice invoice)
        {
            _invoice = invoice;
        }

        #region Structured

        /// <summary>
        /// The digit and decimal-place limits constrain how the totals may be presented; 17 digits
        /// with 4 of them after the point leaves 13 before it.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalValue => _invoice.TotalValue;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalValueWithoutVAT => _invoice.TotalValueWithoutVAT;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal TotalValueWithoutDiscountsAndVAT => _invoice.TotalValueWithoutDiscountsAndVAT;

        /// <summary>
        /// Weight allows fewer digits than the totals, 14 in all with 4 decimal places, and is null
        /// when no weight is set.
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? GrossWeight => _invoice.GrossWeight;

        #endregion
        #region Custom

        /// <summary>
        ///     The externally assigned decimal value
        /// </summary>
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _invoice.DecimalField;

        /// <summary>
        ///     Unique invoice number. An alphanumeric string.
        /// </summary>
        public string InvoiceNumber => _invoice.InvoiceNumber;

        /// <summary>
        ///     The invoice date.
        /// </summary>
        public DateTime Date => _invoice.Date;

        /// <summary>
        ///     Date of the invoice's maturity, that is the last day to pay the invoice.
        /// </summary>
        public DateTime DueDate => _invoice.DueDate;

        /// <summary>
        ///     The externally assigned text
        /// </summary>
        public string TextField => _invoice.TextField;

        /// <summary>
        ///     The externally assigned integer value
        /// </summary>
        public int? IntegerField => _invoice.IntegerField;

        /// <summary>
        ///     Internal unique numeric identificator of the invoice.
        /// </summary>
        /// <remarks>
        ///     It may not the same as InvoiceId on the server, because it is unique over all collections of orders
        /// </remarks>
        public int InvoiceInternalId => _invoice.InvoiceInternalId;

        /// <summary>
        ///     Gets the item collection in the async task belonging to the current invoice.
        /// </summary>
        /// <param name="searchText">The search text.</param>
        public async Task<CollectionPresenter<InvoiceItem>> GetInvoiceItemCollectionAsync(string searchText)
        {
            // Recorded before the load starts, so CompareFilterSettings already matches this text
            // while the load is still running, and it matches even if the load throws.
            _lastSearchText = searchText;

            var filter = GetFilter(searchText);

            CollectionPresenter<InvoiceItem> result = null;

            // Loading runs through CustomTaskScheduler rather than on the caller's thread; result
            // is assigned inside the delegate and read only after the await completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                // LoadItems refills the shared InvoiceItems collection, so each call replaces the
                // items seen by any later enumeration of it.
                _invoice.InvoiceItems.LoadItems(filter);

                var allInvoiceItems = new List<InvoiceItem>();
                foreach (var invoiceItem in _invoice.InvoiceItems)
                {
                    // Each item is wrapped in a new presenter object, so the returned list never
                    // shares wrappers with earlier calls.
                    allInvoiceItems.Add(new InvoiceItem(invoiceItem));
                }

                result = new CollectionPresenter<InvoiceItem>(allInvoiceItems);
            });

            return result;
        }

        internal BlInvoice BlInvoice => _invoice;

        #endregion

        /// <summary>
        ///     Check search text
        /// </summary>
        /// <returns>true - equal, false - different.</returns>
        public bool CompareFilterSettings(string searchText)
        {
            // Plain ordinal string equality. Before any search, only a null argument matches, and
            // null and empty text count as different even though both mean no filter.
            return _lastSearchText == searchText;
        }

        /// <summary>
        /// Gets the VAT rate collection in the async task belonging to the current invoice.
        /// </summary>
        /// <returns></returns>
        public async Task<CollectionPresenter<VatRate>> GetVatRateCollectionAsync()
        {
            CollectionPresenter<VatRate> result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // Loads without a filter; the VAT rates are reloaded on every call.
                _invoice.VatRates.LoadItems();

                var allVatRates = new List<VatRate>();
                foreach (var vatRate in _invoice.VatRates)
                {
                    allVatRates.Add(new VatRate(vatRate));
                }

                result = new CollectionPresenter<VatRate>(allVatRates);
            });

            return result;
        }

        /// <summary>
        ///     Gets the customer in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetCustomerAsync()
        {
            Customer result = null;

            // Reading related entities happens inside the scheduled task too, because a lookup may
            // hit storage. A missing customer yields null rather than an exception; the other
            // related-entity getters follow the same pattern.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Customer != null)
                {
                    result = new Customer(_invoice.Customer);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the wholesaler in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetWholesalerAsync()
        {
            Customer result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Wholesaler != null)
                {
                    result = new Customer(_invoice.Wholesaler);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the sales team in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.SalesTeam != null)
                {
                    result = new SalesTeam(_invoice.SalesTeam);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the user in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<User> GetUserAsync()
        {
            User result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.User != null)
                {
                    result = new User(_invoice.User);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the payment term in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            PaymentTerm result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.PaymentTerm != null)
                {
                    result = new PaymentTerm(_invoice.PaymentTerm);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the dimension 1 selected value in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Codelist1Value != null)
                {
                    result = new CodelistItem(_invoice.Codelist1Value);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the dimension 2 selected value in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Codelist2Value != null)
                {
                    result = new CodelistItem(_invoice.Codelist2Value);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the dimension 3 selected value in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Codelist3Value != null)
                {
                    result = new CodelistItem(_invoice.Codelist3Value);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the dimension 4 selected value in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Codelist4Value != null)
                {
                    result = new CodelistItem(_invoice.Codelist4Value);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the dimension 5 selected value in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Codelist5Value != null)
                {
                    result = new CodelistItem(_invoice.Codelist5Value);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the dimension 6 selected value in the async task.
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Codelist6Value != null)
                {
                    result = new CodelistItem(_invoice.Codelist6Value);
                }
            });

            return result;
        }

        /// <summary>
        ///     Gets the filter by specified fields
        /// </summary>
        /// <param name="fulltext">The full text</param>
        private InvoiceItemCollectionFilterBuilder GetFilter(string fulltext)
        {
            var filter = new InvoiceItemCollectionFilterBuilder();

            // Null, empty or whitespace-only text adds no full-text condition, so the builder then
            // returns all items.
            if (!string.IsNullOrWhiteSpace(fulltext))
            {
                filter.FilterOrderProductsUsingFulltext(fulltext);
            }

            return filter;
        }

        /// <summary>
        ///     Gets the label for Codelist1 in the async task.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;

            // Labels are read on the scheduler as well; null is returned if the wrapped label is
            // null.
            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.Codelist1Label; });

            return result;
        }

        /// <summary>
        ///     Gets the label for Codelist2 in the async task.
        /// </summary>
        public async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.Codelist2Label; });

            return result;
        }

        /// <summary>
        ///     Gets the label for Codelist3 in the async task.
        /// </summary>
        public async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.Codelist3Label; });

            return result;
        }

        /// <summary>
        ///     Gets the label for Codelist4 in the async task.
        /// </summary>
        public async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.Codelist4Label; });

            return result;
        }

        /// <summary>
        ///     Gets the label for Codelist5 in the async task.
        /// </summary>
        public async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.Codelist5Label; });

            return result;
        }

        /// <summary>
        ///     Gets the label for Codelist6 in the async task.
        /// </summary>
        public async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.Codelist6Label; });

            return result;
        }

        /// <summary>
        ///     Gets the label for TextField in the async task.
        /// </summary>
        public async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.TextFieldLabel; });

            return result;
        }

        /// <summary>
        ///     Gets the label for IntegerField in the async task.
        /// </summary>
        public async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.IntegerFieldLabel; });

            return result;
        }

        /// <summary>
        ///     Gets the label for DecimalField in the async task.
        /// </summary>
        public async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;

            await CustomTaskScheduler.Schedule(() => { result = BlInvoice.DecimalFieldLabel; });

            return result;
        }
        /// <summary>
        ///     Gets the order in the async task.
        /// </summary>
        /// <param name="customer">Customer from which order was retrieved</param>
        /// <returns></returns>
        public async Task<FinalOrder> GetOrderAsync(Customer customer)
        {
            FinalOrder result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (_invoice.Order != null)
                {
                    // The customer argument is not used; the order is wrapped with null for both
                    // remaining constructor arguments.
                    result = new FinalOrder(_invoice.Order, null, null);
                }
            });

            return result;
        }

        /// <summary>
        /// Two invoices are equal when their internal ids match, regardless of which wrapper
        /// instance is used. A non-Invoice or null argument gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var ret = false;
            // GetHashCode is overridden alongside this and uses the same id, so equal invoices hash
            // alike in hashed collections.
            if (obj is Invoice other && other.BlInvoice.InvoiceInternalId == _invoice.InvoiceInternalId)
            {
                ret = true;
            }

            return ret;
        }

        public override int GetHashCode()
        {
            return _invoice.InvoiceInternalId.GetHashCode();
        }
    }
}
