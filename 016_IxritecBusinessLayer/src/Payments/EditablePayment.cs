/*
 * Holds a payment being put together for a customer: the payable documents offered for it, the
 * items picked from them, running totals, and the actions that validate, save or print it.
 * Collections, repositories and option lists are built lazily on first access. The item and
 * document collections receive this payment so they can reach back into it. Items keep TotalValue
 * and TotalValueWithoutVAT current by passing their old and new amounts to the delta-update
 * methods whenever their value changes. Save validates first and throws if validation fails, and
 * Print stores the payment through the printing repository before asking the print engine to
 * render it.
 */
using System;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Documents;
using Ixritec.BusinessLayer.Documents.Compensations;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Payments.Repository;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Payments
{
    public class EditablePayment
    {
        private readonly SalesTeam _salesTeam;
        private readonly Lazy<PaymentMethodTypeCollection> _paymentMethodTypePossibleValues;
        /// <summary>
        /// Shared by all instances and built with the parameterless constructor, unlike
        /// _paymentMethodTypePossibleValues, which is built from this payment's customer and sales
        /// team.
        /// </summary>
        private static readonly Lazy<PaymentMethodTypeCollection> _availablePaymentMethodTypes = new Lazy<PaymentMethodTypeCollection>(() => new PaymentMethodTypeCollection());
        private readonly Lazy<BookingSheetOrderCollection> _availableBookingSheetOrderCollection;
        private readonly Lazy<FinalOrderCollection> _availableFinalOrderCollection;
        private readonly Lazy<FinalCompensationCollection> _availableFinalCompensationCollection;
        private readonly Lazy<EditablePaymentItemCollection> _editablePaymentItemCollection;
        private readonly Lazy<PaymentConfigurationRepository> _paymentConfigurationRepository;
        private readonly Lazy<PaymentRepository> _paymentRepository;
        private readonly Lazy<PaymentPrintingRepository> _paymentPrintingRepository;
        private readonly Lazy<ValidationRepository> _validationRepository;
        private readonly Lazy<PaymentEmailRecipientCollection> _paymentEmailRecipientCollection;
        /// <summary>
        /// These are the running gross and net totals. They change only through the Recalculte
        /// methods below, which items call with their old and new amounts.
        /// </summary>
        private decimal _totalValue;
        private decimal _totalValueWithoutVAT;
        /// <summary>
        /// Created eagerly and exposed internally so that compensated items can look up VAT rates
        /// and amounts through their owning payment.
        /// </summary>
        internal readonly VatRateRepository VatRateRepository;
        internal EditablePayment(Customer customer, User user, SalesTeam salesTeam)
        {
            // Sales-team data, and with it the payments block, is checked only when a sales team
            // is given. Without one, the payment is created regardless of the customer's block.
            if (salesTeam != null && customer.GetSTData(salesTeam).HasPaymentsBlocked)
            {
                throw new InvalidOperationException("Can not add payment because customer has blocking payments!");
            }
            Customer = customer;
            User = user;
            _salesTeam = salesTeam;
            // Each lambda captures this, so the collection receives the payment being built. The
            // Lazy runs on first access, when the constructor has already assigned every field.
            _availableBookingSheetOrderCollection = new Lazy<BookingSheetOrderCollection>(() =>
                new BookingSheetOrderCollection(this, user));

            _availableFinalOrderCollection = new Lazy<FinalOrderCollection>(() =>
                new FinalOrderCollection(this));

            _availableFinalCompensationCollection = new Lazy<FinalCompensationCollection>(() =>
                new FinalCompensationCollection(this));


            // With a sales team, the allowed payment method types come from the customer and the
            // sales team. Otherwise they come from the customer alone.
            if (_salesTeam != null)
            {
                _paymentMethodTypePossibleValues = new Lazy<PaymentMethodTypeCollection>(() =>
                    new PaymentMethodTypeCollection(customer, salesTeam));
            }
            else
            {
                _paymentMethodTypePossibleValues = new Lazy<PaymentMethodTypeCollection>(() =>
                    new PaymentMethodTypeCollection(customer));
            }


            _editablePaymentItemCollection = new Lazy<EditablePaymentItemCollection>(() =>
                new EditablePaymentItemCollection(this));

            _paymentRepository = new Lazy<PaymentRepository>(() => new PaymentRepository());

            _paymentPrintingRepository = new Lazy<PaymentPrintingRepository>(() => new PaymentPrintingRepository());

            _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());

            _paymentEmailRecipientCollection = new Lazy<PaymentEmailRecipientCollection>(() => new PaymentEmailRecipientCollection());

            _paymentConfigurationRepository = new Lazy<PaymentConfigurationRepository>(() => new PaymentConfigurationRepository());

            VatRateRepository = new VatRateRepository();
        }

        public decimal TotalValue
        {
            get
            {
                return _totalValue;
            }
        }

        public decimal TotalValueWithoutVAT
        {
            get
            {
                return _totalValueWithoutVAT;
            }
        }

        public PaymentMethodTypeCollection PaymentMethodTypePossibleValues
        {
            get
            {
                return _paymentMethodTypePossibleValues.Value;
            }
        }

        public static PaymentMethodTypeCollection AllAvailablePaymentMethodTypes
        {
            get
            {
                return _availablePaymentMethodTypes.Value;
            }
        }

        public PaymentMethod PaymentMethod { get; set; }

        public SalesTeam SalesTeam
        {
            get
            {
                return _salesTeam;
            }
        }

        public string ContactName { get; set; }

        public byte[] ContactSignature { get; set; }

        public EditablePaymentItemCollection PaymentItems
        {
            get
            {
                return _editablePaymentItemCollection.Value;
            }
        }

        public PaymentEmailRecipientCollection PaymentEmailRecipients
        {
            get
            {
                return _paymentEmailRecipientCollection.Value;
            }
        }

        public FinalOrderCollection AvailableFinalOrders
        {
            get
            {
                return _availableFinalOrderCollection.Value;
            }
        }

        public FinalCompensationCollection AvailableFinalCompensations
        {
            get
            {
                return _availableFinalCompensationCollection.Value;
            }
        }

        public BookingSheetOrderCollection AvailableFinalBookingSheetOrders
        {
            get
            {
                return _availableBookingSheetOrderCollection.Value;
            }
        }

        /// <summary>
        /// Both XML properties and the configuration methods below go through one lazily created
        /// configuration repository per payment.
        /// </summary>
        public String ActualConfigurationXml
        {
            get
            {
                return _paymentConfigurationRepository.Value.ConfigurationXml;
            }
        }

        public string DefaultConfigurationXml
        {
            get
            {
                return _paymentConfigurationRepository.Value.DefaultConfigurationXml;
            }
        }

        /// <summary>
        /// These internal identifiers are set outside this class. Print does not read
        /// PaymentInternalId and asks the ID generator instead.
        /// </summary>
        internal int? PaymentInternalId { get; set; }
        internal Customer Customer { get; private set; }
        internal User User { get; private set; }

        public PaymentConfigurationError ValidateConfiguration()
        {
            return _paymentConfigurationRepository.Value.CheckConfigurationValidation();
        }

        public PaymentValidation Validate()
        {
            return _validationRepository.Value.GetPaymentValidation(this);
        }

        /// <summary>
        /// Save runs validation itself rather than relying on an earlier Validate call, so items
        /// changed after validating are checked again. A failing result throws
        /// InvalidOperationException without a message, and nothing is saved.
        /// </summary>
        public HistoricalPayment Save(CustomerActivity activity)
        {
            if (!Validate().Result)
            {
                throw new InvalidOperationException();
            }
            // The saving user is taken from the activity, not from the User this payment was
            // created with.
            return _paymentRepository.Value.Save(this, activity.User, activity);
        }

        public PrintFile Print(CustomerActivity activity, PaymentPrintTemplate printTemplate,
            PrintEngineExportType printEngineExportType)
        {
            // Saving comes first, so an exception here stops the method before the print engine
            // runs or any print file is built.
            _paymentPrintingRepository.Value.Save(this, activity.User, activity);
            // The PaymentID parameter is a freshly generated ID from GetPaymentInternalId, not the
            // PaymentInternalId property.
            var printFile =
                BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
                    new PrintEngineParameter("PaymentID", GetPaymentInternalId(activity.User)));
            return new PrintFile(printFile, printTemplate, printEngineExportType, Customer);
        }

        public void SwitchActualConfigurationToDefaultConfiguration()
        {
            _paymentConfigurationRepository.Value.SwitchUsedConfigurationToDefaultConfiguration();
        }

        /// <summary>
        /// Rebuilds the gross total from scratch by walking every item, and leaves
        /// TotalValueWithoutVAT as it is. Booking-sheet items add their Value, with null counted as
        /// 0, while order and compensation items add their TotalValue. Example: a booking-sheet
        /// item worth 50 and a compensation item of 100 net with 21 VAT give 0 + 50 + 121 = 171.
        /// </summary>
        internal void RecalculteTotalValue()
        {
            _totalValue = 0;
            foreach (var editablePaymentItem in PaymentItems)
            {
                switch (editablePaymentItem.Type)
                {
                    case PaymentItemType.BookingSheet:
                        // The as casts fall back to zero if an item's Type does not match its
                        // class. Types not listed in the switch add nothing.
                        var itemOfBookingSheetOnlyWithValue = editablePaymentItem as EditablePaymentBookingSheetItem;
                        _totalValue += itemOfBookingSheetOnlyWithValue?.Value ?? decimal.Zero;
                        break;
                    case PaymentItemType.Order:
                        var orderItem = editablePaymentItem as EditablePaymentOrderItem;
                        _totalValue += orderItem?.TotalValue ?? decimal.Zero;
                        break;
                    case PaymentItemType.Compensation:
                        var compensationItem = editablePaymentItem as EditablePaymentCompensatedItem;
                        _totalValue += compensationItem?.TotalValue ?? decimal.Zero;
                        break;
                }
            }
        }

        /// <summary>
        /// Items call this delta update when one amount changes. Example: with a total of 171 and
        /// an item going from 50 to 30, the result is 171 - 50 + 30 = 151. A newly added item
        /// passes 0 as the old value.
        /// </summary>
        internal void RecalculteTotalValue(decimal oldItemValue, decimal newItemValue)
        {
            _totalValue = _totalValue - oldItemValue + newItemValue;
        }

        /// <summary>
        /// The net total follows the same delta rule. Callers pass net amounts here and gross
        /// amounts to RecalculteTotalValue.
        /// </summary>
        internal void RecalculteTotalValueWithoutVAT(decimal oldItemValue, decimal newItemValue)
        {
            _totalValueWithoutVAT = _totalValueWithoutVAT - oldItemValue + newItemValue;
        }

        /// <summary>
        /// Each call requests a new ID for the PaymentInternalId table from a generator bound to
        /// the user's device.
        /// </summary>
        private int GetPaymentInternalId(User user)
        {
            var generator = new DatabaseIdGenerator(user.Device);
            return generator.GetNextTabId(DatabaseTable.PaymentInternalId);
        }
    }
}
