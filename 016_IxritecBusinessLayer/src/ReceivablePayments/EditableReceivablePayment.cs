/*
 * Builds a customer payment against open items before it is committed: cash movements record the
 * money received, and payment items record how much goes to each open item. Cash movements are
 * drafted in a temporary repository as they are edited, and the repositories and collections are
 * created lazily on first use. Save validates the payment and then, within one database
 * transaction, generates ids, books any surplus as a credit, and inserts the payment header, its
 * items and its cash movements. It returns the stored payment as a HistoricalReceivablePayment.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.ReceivablePayments.Repository;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.WorkingDay;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
    public class EditableReceivablePayment : IReceivablePayment
    {
        private readonly ReceivablePaymentRepository _receivablePaymentRepository = new ReceivablePaymentRepository();
        private readonly ReceivablePaymentItemRepository _receivablePaymentItemRepository = new ReceivablePaymentItemRepository();

        private readonly Customer _customer;
        private readonly Lazy<ValidationRepository> _validationRepository;
        private readonly Lazy<ReceivablePaymentTemporaryRepository> _receivablePaymentTemporaryRepository;
        private readonly Lazy<ReceivablePaymentConfigurationRepository> _receivablePaymentConfigurationRepository;
        private readonly TripPresenter _tripPresenter;
        private Lazy<EditableCashMovementCollection> _cashMovements;
        private Lazy<EditableReceivablePaymentItemCollection> _paymentItems;

        internal EditableReceivablePayment(User user, Customer customer)
        {
            _customer = customer;
            User = user;
            // CustomerInternalId is implemented explicitly, so it is set through the
            // AsReceivablePayment view of this object.
            AsReceivablePayment.CustomerInternalId = _customer.CustomerInternalId;
            // Each payment gets a fresh GUID as its temporary id, used before Save generates the
            // database ids.
            TemporaryReceivablePaymentInternalId = Guid.NewGuid().ToString();
            _cashMovements = new Lazy<EditableCashMovementCollection>(() => new EditableCashMovementCollection(this));
            _paymentItems = new Lazy<EditableReceivablePaymentItemCollection>(() => new EditableReceivablePaymentItemCollection());
            _validationRepository = new Lazy<ValidationRepository>(() => new ValidationRepository());
            _receivablePaymentTemporaryRepository = new Lazy<ReceivablePaymentTemporaryRepository>(() => new ReceivablePaymentTemporaryRepository());
            // Unlike the other repositories, the configuration repository is given this payment.
            _receivablePaymentConfigurationRepository = new Lazy<ReceivablePaymentConfigurationRepository>(() => new ReceivablePaymentConfigurationRepository(this));
            _tripPresenter = new TripPresenter();
            DisplayTypeData = new ReceivableDisplayTypeData();
        }

        public decimal CurrentBalance
        {
            get
            {
                // Credit items count negatively. For example, cash of 100 with a non-credit item
                // of 80 and a credit item of 20 gives items of 80 - 20 = 60 and a balance of 100 -
                // 60 = 40.
                var paymentItemsSum = ReceivablePaymentItems.Sum(x => x.OpenItem.Type == OpenItemType.Credit ? -x.Sum : x.Sum);
                return CashMovements.Sum(editableCashMovement => ((EditableCashMovement)editableCashMovement).Sum) - paymentItemsSum;
            }
        }

        public decimal AvailableCredit
        {
            get
            {
                // Each read queries the customer's credit open items afresh, through a new
                // Customer built from the id, so calling it repeatedly is not cheap.
                var openItemCollectionFilterBuilder = new OpenItemCollectionFilterBuilder();
                openItemCollectionFilterBuilder.FilterOpenItemsWhereOpenItemIs(OpenItemType.Credit);
                var openItemCollection = new OpenItemCollection(new Customer(Customer.CustomerInternalId), User);
                openItemCollection.LoadItems(openItemCollectionFilterBuilder);

                decimal usedCredit = openItemCollection.Sum(
                    openItem => openItem.SumOverall - openItem.SumPaid);

                decimal usedCreditInActualRecivablePayment = ReceivablePaymentItems.Where(x=> x.OpenItem.Type == OpenItemType.Credit).Sum(x => x.Sum);

                usedCredit += usedCreditInActualRecivablePayment;

                // The result is outstanding credit plus the credit applied in this payment,
                // negated. For example, open credits with 30 unpaid and 10 of credit applied here
                // give -40.
                return -1m * usedCredit;
            }
        }

        public EditableCashMovementCollection CashMovements
        {
            get { return _cashMovements.Value; }
        }

        public EditableReceivablePaymentItemCollection ReceivablePaymentItems
        {
            get { return _paymentItems.Value; }
        }

        public Customer Customer
        {
            get { return _customer; }
        }

        /// <summary>
        /// Totals the cash movements only; CurrentBalance subtracts the payment items from this
        /// figure.
        /// </summary>
        public decimal Sum => CashMovements.Sum(editableCashMovement => ((EditableCashMovement)editableCashMovement).Sum);

        public ReceivableDisplayTypeData DisplayTypeData
        {
            get; set;
        }

        internal string TemporaryReceivablePaymentInternalId { get; private set; }

        internal User User { get; private set; }
        

        internal ReceivablePaymentTemporaryRepository ReceivablePaymentTemporaryRepository
        {
            get { return _receivablePaymentTemporaryRepository.Value; }
        }

        internal ReceivablePaymentConfigurationRepository ReceivablePaymentConfigurationRepository
        {
            get { return _receivablePaymentConfigurationRepository.Value; }
        }

        internal ValidationRepository ValidationRepository
        {
            get { return _validationRepository.Value; }
        }

        int IReceivablePayment.CustomerInternalId { get; set; }

        /// <summary>
        /// This self-view is needed to reach the explicitly implemented CustomerInternalId.
        /// </summary>
        private IReceivablePayment AsReceivablePayment => this;

        public ReceivablePaymentConfigurationAndCustomizationError ValidateConfigurationAndCustomization()
        {
            return ReceivablePaymentConfigurationRepository.CheckConfigurationAndCustomizationValidation();
        }

        public void SwitchActualConfigurationToDefaultConfiguration()
        {
            ReceivablePaymentConfigurationRepository.SwitchUsedConfigurationToDefaultConfiguration();
        }

        public ReceivablePaymentValidation Validate()
        {
            return _validationRepository.Value.GetReceivablePaymentValidation(this);
        }

        public void GetAvailableReceivalbe()
        {
        }

        public HistoricalReceivablePayment Save(CustomerActivity activity)
        {
            // Saving an invalid payment is refused before any database work starts.
            if (!Validate().Result)
            {
                throw new InvalidOperationException();
            }

            int? paymentInternalId = null;
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Both ids come from a generator bound to the user's device. The internal id is
                // passed to every insert below, and the prefixed id is stored with the header.
                var databaseIdGenerator = new DatabaseIdGenerator(User.Device);
                var receivablePaymentInternalId = databaseIdGenerator.GenerateTabId(DatabaseTable.ReceivablePaymentInternalId);
                var receivablePaymentTemporaryId = databaseIdGenerator.GenerateTabIdWithPrefix(DatabaseTable.ReceivablePaymentId);

                // Money received beyond what is applied to open items is stored as a credit item,
                // before the header and the items are inserted.
                var currentBalance = this.CurrentBalance;
                if (currentBalance > 0)
                {
                    _receivablePaymentItemRepository.InsertCredit(this, databaseIdGenerator, receivablePaymentInternalId, currentBalance);
                }

                // The running trip is looked up once and passed to both the header and the cash
                // movements.
                var trip = _tripPresenter.GetActualRunningTrip(User);

                _receivablePaymentRepository.InsertReceivablePayment(this, receivablePaymentInternalId, receivablePaymentTemporaryId, User.UserInternalId, activity, trip);
                foreach (var x in ReceivablePaymentItems)
                {
                    _receivablePaymentItemRepository.InsertReceivablePaymentItem(x, receivablePaymentInternalId);
                }



                // Cash movements are saved last, each one through its own desk, with the new
                // payment id.
                _cashMovements.Value.Save(receivablePaymentInternalId, trip);

                paymentInternalId = receivablePaymentInternalId;
            });

            // After a save the collections are dropped, so this instance cannot be reused:
            // CashMovements, ReceivablePaymentItems, Sum and CurrentBalance would throw on access.
            _cashMovements = null;
            _paymentItems = null;

            // The result is null only when the transaction body never reached the id assignment.
            return paymentInternalId != null ? new HistoricalReceivablePayment(paymentInternalId.Value) : null;
        }

        public void SetIsOpenItemVisible(bool isVisible, OpenItem openItem)
        {
            // Stores the open item's visibility for this payment in the temporary repository;
            // nothing in memory changes.
            ReceivablePaymentTemporaryRepository.UpdateIsOpenItemVisible(this, isVisible, openItem);
        }

        public void SetIsOpenItemSelected(bool isSelected, OpenItem openItem)
        {
            ReceivablePaymentTemporaryRepository.UpdateIsOpenItemSelected(this, isSelected, openItem);
        }
    }
}
