/*
 * Presents a business-layer open item to the application layer from the point of view of an
 * optional current customer. Plain values are read straight from the wrapped item. Each
 * Get...Async method runs its business-layer access inside
 * Core.AyncSupport.CustomTaskScheduler.Schedule, captures the result in a local and returns it
 * after the await, giving null when the underlying reference is null. The customer-relative flags
 * compare the current customer's id with the item's customer and payer ids. Equality and hashing
 * use the open item's internal id, and receivable flags come from a configuration created once per
 * instance.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Invoices;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations;
using Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags;
using Ixritec.BusinessLayer.Infrastructure;

using System;
using System.Linq;
using System.Threading.Tasks;
using BlOpenItem = Ixritec.BusinessLayer.ReceivablePayments.OpenItem;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public abstract class OpenItemBase
    {
        private readonly BlOpenItem _openItem;
        /// <summary>
        /// Optional current customer. When it is null, every customer-relative flag below is false
        /// and GetIsCurrentCustomersDefaultPayer returns false.
        /// </summary>
        private readonly Customer _customer;

        /// <summary>
        /// Built on first use by GetReceivableConfiguration and reused for every later flag request
        /// on this instance.
        /// </summary>
        private ReceivableConfiguration _receivableConfiguration;


        internal OpenItemBase(BlOpenItem openItem, Customer customer)
        {
            _openItem = openItem;
            _customer = customer;
        }



        /// <summary>
        /// True when the item belongs to the current customer but names a different payer. For
        /// current customer 5, an item with customer 5 and payer 7 gives true, while payer 5 gives
        /// false here and in both flags below.
        /// </summary>
        public bool IsCurrentCustomerMarkedAsPayer => _customer != null && _openItem.PayerInternalId != null && _openItem.CustomerInternalId == _customer.CustomerInternalId && _openItem.PayerInternalId != _customer.CustomerInternalId;

        /// <summary>
        /// True when the item belongs to another customer and the current customer is its payer,
        /// e.g. customer 7 and payer 5 for current customer 5.
        /// </summary>
        public bool IsCurrentCustomerMarkedAsSoldTo => _customer != null && _openItem.PayerInternalId != null && _openItem.CustomerInternalId != _customer.CustomerInternalId && _openItem.PayerInternalId == _customer.CustomerInternalId;

        /// <summary>
        /// True when neither the item's customer nor its payer is the current customer. Like the
        /// two flags above, it is false whenever the item has no payer id.
        /// </summary>
        public bool IsOtherCustomerMarkedAsSoldTo => _customer != null && _openItem.PayerInternalId != null && _openItem.CustomerInternalId != _customer.CustomerInternalId && _openItem.PayerInternalId != _customer.CustomerInternalId;



        /// <summary>
        /// Unlike the flags above, this does not require a payer id to be set.
        /// </summary>
        internal bool IsCurrentCustomerOpenItem => _customer != null && _openItem.CustomerInternalId == _customer.CustomerInternalId;

        internal bool IsCurrentCustomerPayer => _customer != null && _openItem.PayerInternalId != null && _openItem.PayerInternalId == _customer.CustomerInternalId;

        /// <summary>
        /// Reads the customer's default payer ids without scheduling anything itself, unlike the
        /// Get...Async methods. Returns false when there is no current customer or the item has no
        /// payer id.
        /// </summary>
        [SchedulerInvocationRequired]
        internal bool GetIsCurrentCustomersDefaultPayer()
        {
            bool isCurrentCustomersDefaultPayer = false;

            if (_customer != null)
            {
                var customersDefaultPayers = _customer.GetDefaultPayerIds();
                // The null check comes first, so the cast of the nullable payer id cannot throw.
                isCurrentCustomersDefaultPayer = _openItem.PayerInternalId != null && customersDefaultPayers.Contains((int)_openItem.PayerInternalId);
            }

            return isCurrentCustomersDefaultPayer;
        }

        internal int InternalId => _openItem.OpenItemInternalId;

        internal BlOpenItem BlOpenItem => _openItem;



        /// <summary>
        /// The digit and decimal-place limits are declared as attributes on the amounts: SumOverall
        /// and SumPaid allow 17 digits, DecimalField allows 14, and each allows 4 decimal places.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SumOverall => _openItem.SumOverall;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal SumPaid => _openItem.SumPaid;

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField => _openItem.DecimalField;

        public string Id => _openItem.Id;

        public DateTime IssuedDate => _openItem.IssuedDate;

        public DateTime DueDate => _openItem.DueDate;

        public DateTime? LastPaymentDate => _openItem.LastPaymentDate;

        public string OrderNumber => _openItem.OrderNumber;

        public DateTime? OrderDeliveryDate => _openItem.OrderDeliveryDate;

        public DateTime? OrderBillDate => _openItem.OrderBillDate;

        public string OrderUserName => _openItem.OrderUserName;

        public string InvoiceNumber => _openItem.InvoiceNumber;

        public string TransactionNumber => _openItem.TransactionNumber;

        public string TextField => _openItem.TextField;

        public int? IntegerField => _openItem.IntegerField;

        public string Note => _openItem.Note;

        /// <summary>
        /// Returns null when the item has no order; otherwise a new FinalOrder is created on every
        /// call, so callers get distinct instances for the same order.
        /// </summary>
        public async Task<FinalOrder> GetOrderAsync()
        {
            FinalOrder order = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Order != null)
                {
                    order = new FinalOrder(_openItem.Order);
                }
            });

            return order;
        }

        /// <summary>
        /// This and the following label getters read the label straight from the business-layer
        /// item within the scheduler and return it unchanged, possibly null.
        /// </summary>
        public async Task<string> GetCodelist1LabelAsync()
        {
            string codelist1Label = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                codelist1Label = BlOpenItem.Codelist1Label;
            });

            return codelist1Label;
        }

        public async Task<string> GetCodelist2LabelAsync()
        {
            string codelist2Label = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                codelist2Label = BlOpenItem.Codelist2Label;
            });

            return codelist2Label;
        }

        public async Task<string> GetCodelist3LabelAsync()
        {
            string codelist3Label = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                codelist3Label = BlOpenItem.Codelist3Label;
            });

            return codelist3Label;
        }

        public async Task<string> GetCodelist4LabelAsync()
        {
            string codelist4Label = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                codelist4Label = BlOpenItem.Codelist4Label;
            });

            return codelist4Label;
        }

        public async Task<string> GetCodelist5LabelAsync()
        {
            string codelist5Label = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                codelist5Label = BlOpenItem.Codelist5Label;
            });

            return codelist5Label;
        }

        public async Task<string> GetCodelist6LabelAsync()
        {
            string codelist6Label = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                codelist6Label = BlOpenItem.Codelist6Label;
            });

            return codelist6Label;
        }

        /// <summary>
        /// The three custom-field labels follow the same pattern for the text, integer and decimal
        /// fields whose values are exposed as TextField, IntegerField and DecimalField.
        /// </summary>
        public async Task<string> GetCustomTextFieldLabelAsync()
        {
            string customTextFieldLabel = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                customTextFieldLabel = BlOpenItem.TextFieldLabel;
            });

            return customTextFieldLabel;
        }

        public async Task<string> GetCustomIntegerFieldLabelAsync()
        {
            string customIntegerFieldLabel = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                customIntegerFieldLabel = BlOpenItem.IntegerFieldLabel;
            });

            return customIntegerFieldLabel;
        }

        public async Task<string> GetCustomDecimalFieldLabelAsync()
        {
            string customDecimalFieldLabel = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                customDecimalFieldLabel = BlOpenItem.DecimalFieldLabel;
            });

            return customDecimalFieldLabel;
        }

        /// <summary>
        /// LoadItems runs inside the scheduler before the presenter is created, so the presenter
        /// receives a loaded collection and converts its items only when first asked.
        /// </summary>
        public async Task<HistoricalReceivablePaymentListPresenter> GetHistoricalPaymentListAsync()
        {
            BusinessLayer.ReceivablePayments.HistoricalReceivablePaymentCollection historicalPaymentCollection = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                {
                    historicalPaymentCollection = _openItem.HistoricalReceivablePayments;
                    historicalPaymentCollection.LoadItems();
                });

            return new HistoricalReceivablePaymentListPresenter(historicalPaymentCollection);
        }

        /// <summary>
        /// Two instances are equal only when both wrap non-null items with the same
        /// OpenItemInternalId, whatever their concrete type, so instances of different subclasses
        /// over the same item id compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;

            var otherOpenItem = obj as OpenItemBase;
            if (otherOpenItem != null && BlOpenItem != null && otherOpenItem.BlOpenItem != null)
            {
                result = (BlOpenItem.OpenItemInternalId == otherOpenItem.BlOpenItem.OpenItemInternalId);
            }

            return result;
        }

        /// <summary>
        /// Uses the same internal id as Equals, so equal instances hash alike; 0 is returned when
        /// no item is wrapped.
        /// </summary>
        public override int GetHashCode()
        {
            if (_openItem == null)
            {
                return 0;
            }

            return _openItem.OpenItemInternalId;
        }

        /// <summary>
        /// Null when the item has no invoice; otherwise a fresh Invoice wrapper is created on each
        /// call.
        /// </summary>
        public async Task<Invoice> GetInvoiceAsync()
        {
            Invoice invoice = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Invoice != null)
                {
                    invoice = new Invoice(_openItem.Invoice);
                }
            });

            return invoice;
        }

        /// <summary>
        /// This and the five following value getters return null when the corresponding
        /// business-layer value is missing, and otherwise return a new CodelistItem around it.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem codelistItem = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Codelist1Value != null)
                {
                    codelistItem = new CodelistItem(_openItem.Codelist1Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelistItem = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Codelist2Value != null)
                {
                    codelistItem = new CodelistItem(_openItem.Codelist2Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelistItem = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Codelist3Value != null)
                {
                    codelistItem = new CodelistItem(_openItem.Codelist3Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelistItem = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Codelist4Value != null)
                {
                    codelistItem = new CodelistItem(_openItem.Codelist4Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelistItem = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Codelist5Value != null)
                {
                    codelistItem = new CodelistItem(_openItem.Codelist5Value);
                }
            });

            return codelistItem;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelistItem = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Codelist6Value != null)
                {
                    codelistItem = new CodelistItem(_openItem.Codelist6Value);
                }
            });

            return codelistItem;
        }

        /// <summary>
        /// Payer and customer are wrapped as new Customer objects from the item's own references
        /// and do not depend on the current customer passed to the constructor.
        /// </summary>
        public async Task<Customer> GetPayerAsync()
        {
            Customer payer = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Payer != null)
                {
                    payer = new Customer(_openItem.Payer);
                }
            });

            return payer;
        }

        public async Task<Customer> GetCustomerAsync()
        {
            Customer customer = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_openItem.Customer != null)
                {
                    customer = new Customer(_openItem.Customer);
                }
            });

            return customer;
        }

        /// <summary>
        /// The flags are requested for the current culture through the memoized configuration, and
        /// the sequence is copied with ToList before it is handed to the presenter.
        /// </summary>
        public async Task<CollectionPresenter<ReceivableFlag>> GetAvailableFlagsAsync()
        {
            var memoizedReceivableFlags = await GetReceivableConfiguration().GetReceivableFlagsAsync(CurrentCulture.Instance.Get());

            return new CollectionPresenter<ReceivableFlag>(memoizedReceivableFlags.ToList());
        }

        /// <summary>
        /// This overload compares the wrapped business-layer objects with object.Equals instead of
        /// their ids. It is visible only to derived types, and Equals(object) does not call it.
        /// </summary>
        protected bool Equals(OpenItemBase other)
        {
            return Equals(_openItem, other._openItem);
        }

        /// <summary>
        /// Passes this instance to the configuration on the first call; later calls return the same
        /// object.
        /// </summary>
        private ReceivableConfiguration GetReceivableConfiguration()
        {
            if (_receivableConfiguration == null)
            {
                _receivableConfiguration = new ReceivableConfiguration(this);
            }

            return _receivableConfiguration;
        }
    }
}
