/*
 * Loads one stored payment by its internal id and exposes it as a read-only object that can be
 * cancelled, saved and printed. The constructor runs one joined query and copies the plain columns
 * into properties. Every related id becomes a Lazy factory, so the sales team, payer, customer,
 * creator, rejection reason, payment method and totals are fetched only on first access. The
 * repositories are also Lazy, and each is created at most once per instance. Cancelling, saving,
 * printing and total calculation hand this payment to those repositories. Items and e-mail
 * recipients are built from this instance, so they can read its already filled fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Payments.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Payments
{
    /// <summary>
    /// Predstavlja jedno plaćanje koje se nalazi u bazi
    /// </summary>
    public class HistoricalPayment
    {
        /// <summary>
        /// The left joins keep the payment row even when it has no approval item or check record. A
        /// missing CheckPayment row gives a null CheckPaymentInternalId, which later selects the
        /// non-check payment method. A missing ApprovalItem row leaves ApprovalStatus and
        /// RejectionReason null.
        /// </summary>
        private const string HistoricalPaymentStatement = @"
         select Payment.PMT_ID as PaymentInternalId,
                Payment.PMTT_ID as PaymentTypeId,
                Payment.ST_ID as SalesTeamId,
                Payment.CUS_ID as CustomerId,
                Payment.PMT_PayToCustomer as PayToCustomerId,
                Payment.PMT_DateCreated as CreatedDate,
                Payment.PMT_DateCancelled as CanceledDate,
                Payment.PMT_PaymentNumber as PaymentNumber,
                Payment.PMT_ContactName as ContactName,
                Payment.PMT_ContactSignature as ContactSignature,
                Payment.PMT_Creator as Creator,                
                Payment.PMT_RealID as Id,
                Payment.CUS_ID as Customer,
                CheckPayment.PMT_ID as CheckPaymentInternalId,
                ApprovalItem.AI_ApprovalStatus as ApprovalStatus,
                ApprovalItem.AI_RejectionReason as RejectionReason
           from Payment
             left outer join PaymentType
               on PaymentType.PMTT_ID = Payment.PMTT_ID
             left outer join ApprovalItem
                on ApprovalItem.PMT_ID = Payment.PMT_ID
             left outer join CheckPayment
               on CheckPayment.PMT_ID = Payment.PMT_ID
          where Payment.PMT_ID = @paymentId";

        /// <summary>
        /// These are assigned only after FillFieldsFromDataReader has run. That order works because
        /// the total-values lambda built there reads _paymentTotalValueRepository only when it is
        /// first evaluated, and by then the constructor has assigned it.
        /// </summary>
        private readonly Lazy<PaymentTotalValueRepository> _paymentTotalValueRepository;
        private readonly Lazy<PaymentEmailRecipientCollection> _paymentEmailRecipientCollection;
        private readonly Lazy<HistoricalPaymentItemCollection> _historicalPaymentItemCollection;
        private readonly Lazy<PaymentItemFinalObjectsRepository> _paymentItemFinalObjectsRepository;
        private readonly Lazy<PaymentCancelRepository> _paymentCancelRepository;
        private readonly Lazy<PaymentRepository> _paymentRepository;
        private readonly Lazy<PaymentPrintingRepository> _paymentPrintingRepository;
        /// <summary>
        /// These are set inside FillFieldsFromDataReader rather than in the constructor, so they
        /// cannot be readonly. Each captures an id read from the row and resolves it on first
        /// access.
        /// </summary>
        private Lazy<SalesTeam> _salesTeam;
        private Lazy<PaymentMethod> _paymentMethod;
        private Lazy<Customer> _payer;
        private Lazy<Customer> _customer;
        private Lazy<User> _creator;
        private Lazy<CodelistItem> _rejectionReason;
        private Lazy<Tuple<decimal, decimal>> _totalValues;

        internal HistoricalPayment(int paymentId)
        {
            // The query is filtered by PMT_ID. A null row means no such payment, and construction
            // stops with RecordNotFoundException before any field is set.
            using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(HistoricalPaymentStatement, true, new DbIntParameter("paymentId", paymentId)))
            {
                if (reader == null)
                {
                    throw new RecordNotFoundException();
                }

                this.FillFieldsFromDataReader(reader);
            }

            _paymentTotalValueRepository = new Lazy<PaymentTotalValueRepository>(() => { return new PaymentTotalValueRepository(); });
            // The collections receive this instance, so they can use fields filled above, such as
            // PaymentInternalId.
            _paymentEmailRecipientCollection = new Lazy<PaymentEmailRecipientCollection>(() => { return new PaymentEmailRecipientCollection(this); });
            _historicalPaymentItemCollection = new Lazy<HistoricalPaymentItemCollection>(() => { return new HistoricalPaymentItemCollection(this); });
            _paymentItemFinalObjectsRepository = new Lazy<PaymentItemFinalObjectsRepository>(() => { return new PaymentItemFinalObjectsRepository(); });
            _paymentCancelRepository = new Lazy<PaymentCancelRepository>(() => { return new PaymentCancelRepository(); });
            _paymentPrintingRepository = new Lazy<PaymentPrintingRepository>(() => { return new PaymentPrintingRepository(); });
            _paymentRepository = new Lazy<PaymentRepository>(() => { return new PaymentRepository(); });
        }

        /// <summary>
        /// ID plaćanja
        /// </summary>
        public string Id
        {
            get;
            private set;
        }

        /// <summary>
        /// Interni ID plaćanja (.PMT_ID)
        /// </summary>
        public int PaymentInternalId
        {
            get;
            private set;
        }

        public string PaymentNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null when the SalesTeamId column was null; otherwise a SalesTeam is constructed
        /// on the first read and reused afterwards.
        /// </summary>
        public SalesTeam SalesTeam
        {
            get
            {
                return _salesTeam.Value;
            }
        }

        /// <summary>
        /// Vrednost plaćanja sa PDV-om
        /// </summary>
        public decimal TotalValue
        {
            get
            {
                // The first access to either total calls GetTotalValues once. Item1 is the value
                // with VAT and Item2 the value without it, and both properties share that cached
                // tuple.
                return _totalValues.Value.Item1;
            }
        }

        /// <summary>
        /// Vrednost plaćanja bez PDV-a
        /// </summary>
        public decimal TotalValueWithoutVAT
        {
            get { return _totalValues.Value.Item2; }
        }

        public PaymentMethod PaymentMethod
        {
            get { return _paymentMethod.Value; }
        }

        /// <summary>
        /// Status odobravanja
        /// </summary>
        public ApprovalPaymentStatus ApprovalStatus
        {
            // When the payment has no approval item, the status is default(ApprovalPaymentStatus)
            // rather than null.
            get;
            private set;
        }

        /// <summary>
        /// Kupac koji plaća
        /// </summary>
        public Customer Payer
        {
            get { return _payer.Value; }
        }

        /// <summary>
        /// Datum kreiranja
        /// </summary>
        public DateTime CreatedDate
        {
            get;
            private set;
        }

        /// <summary>
        /// Datum otkazivanja
        /// </summary>
        public DateTime? CanceledDate
        {
            get;
            // Null while the payment is not cancelled. The internal setter lets other code in this
            // assembly update it after load.
            internal set;
        }

        /// <summary>
        /// Ime lica za kontakt
        /// </summary>
        public string ContactName
        {
            get;
            private set;
        }

        /// <summary>
        /// Digitalni potpis lica za kontakt
        /// </summary>
        public byte[] ContactSignature
        {
            get;
            private set;
        }

        /// <summary>
        /// Korisnik koji je kreirao plaćanje
        /// </summary>
        public User Creator
        {
            // Null when the row had no creator id or when User.CheckIfExists returns false for
            // that id.
            get { return _creator.Value; }
        }

        public Customer Customer
        {
            get { return _customer.Value; }
        }

        /// <summary>
        /// Null when no rejection reason id was stored. Otherwise the id is looked up in the
        /// RejectionReason codelist on first access.
        /// </summary>
        public CodelistItem RejectionReason
        {
            get
            {
                return _rejectionReason.Value;
            }
        }

        public HistoricalPaymentItemCollection PaymentItems
        {
            get
            {
                return _historicalPaymentItemCollection.Value;
            }
        }

        public PaymentEmailRecipientCollection PaymentEmailRecipients
        {
            get
            {
                return _paymentEmailRecipientCollection.Value;
            }
        }

        /// <summary>
        /// Interni ID tipa plaćanja (.PaymentType_PMTT_ID)
        /// </summary>
        internal int PaymentTypeInternalId
        {
            get;
            private set;
        }

        /// <summary>
        /// Payment items use this to fetch their booking sheet order and product, so all items of
        /// this payment share one repository instance.
        /// </summary>
        internal PaymentItemFinalObjectsRepository PaymentItemFinalObjectsRepository
        {
            get { return _paymentItemFinalObjectsRepository.Value; }
        }

        /// <summary>
        /// Proverava da li plaćanje može da se otkaže
        /// </summary>
        public bool CheckIfIsCancelable()
        {
            return _paymentCancelRepository.Value.CanCancel(this);
        }

        /// <summary>
        /// Otkazuje plaćanje
        /// </summary>
        public void Cancel(CustomerActivity activity)
        {
            // Cancel checks CanCancel itself, so callers cannot skip the check. A payment that
            // cannot be cancelled raises InvalidOperationException, and the repository's Cancel is
            // never called.
            if (!this.CheckIfIsCancelable())
            {
                throw new InvalidOperationException();
            }

            _paymentCancelRepository.Value.Cancel(this, activity);
        }

        public void Save()
        {
            _paymentRepository.Value.Save(this);
        }

        /// <summary>
        /// Štampa plaćanje
        /// </summary>
        /// <param name="activity">Aktivnost kupca</param>
        /// <param name="printTemplate">Šablon štampe plaćanja</param>
        /// <param name="printEngineExportType">Tip izlazne datoteke</param>
        /// <returns>PrintFile objekat koji sadrži podatke iz izlazne datoteke štampe</returns>
        public PrintFile Print(CustomerActivity activity, PaymentPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            // The print is recorded for activity.User before the print engine runs, so that record
            // is already written if rendering then fails.
            _paymentPrintingRepository.Value.Save(this, activity.User);

            // The engine receives only PaymentInternalId, as its PaymentID parameter. Its output
            // is wrapped together with the template, the export type and Customer, not Payer.
            return new PrintFile(
                BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
                                                                      printEngineExportType,
                                                                      new PrintEngineParameter("PaymentID", this.PaymentInternalId)),
                printTemplate,
                printEngineExportType,
                this.Customer);
        }

        /// <summary>
        /// Works like the activity overload, but records the print directly for the given user.
        /// </summary>
        public PrintFile Print(User user, PaymentPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            _paymentPrintingRepository.Value.Save(this, user);

            return new PrintFile(
                BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
                                                                      printEngineExportType,
                                                                      new PrintEngineParameter("PaymentID", this.PaymentInternalId)),
                printTemplate,
                printEngineExportType,
                this.Customer);
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // Missing integer and date columns become 0 and DateTime.MinValue through
            // GetValueOrDefault. Nullable values such as CanceledDate keep null.
            this.PaymentInternalId = dataReaderRow.GetIntValue("PaymentInternalId").GetValueOrDefault();
            this.PaymentNumber = dataReaderRow.GetStringValue("PaymentNumber", true);

            // Ids are copied into locals that the lambdas capture, so the lazy loaders do not need
            // the reader, which is disposed when the constructor's using block ends.
            int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() =>
            {
                if (!salesTeamId.HasValue)
                {
                    return null;
                }

                return new SalesTeam(salesTeamId.Value);
            });

            // Only the presence of a CheckPayment row matters. Any non-null id selects
            // HistoricalCheckPaymentMethod, otherwise HistoricalNonCheckPaymentMethod is used, and
            // both receive this payment.
            bool checkPayment = dataReaderRow.GetIntValue("CheckPaymentInternalId").HasValue;
            _paymentMethod = new Lazy<PaymentMethod>(() =>
            {
                PaymentMethod paymentMethod;
                if (checkPayment)
                {
                    paymentMethod = new HistoricalCheckPaymentMethod(this);
                }
                else
                {
                    paymentMethod = new HistoricalNonCheckPaymentMethod(this);
                }

                return paymentMethod;
            });

            ApprovalPaymentStatusToDbValueConverter approvalPaymentStatusToDbValueConverter = new ApprovalPaymentStatusToDbValueConverter();
            string approvalStatus = dataReaderRow.GetStringValue("ApprovalStatus", true);
            this.ApprovalStatus = approvalStatus != null ? approvalPaymentStatusToDbValueConverter.Convert(approvalStatus) : default(ApprovalPaymentStatus);

            int? rejectionReason = dataReaderRow.GetIntValue("RejectionReason");
            _rejectionReason = new Lazy<CodelistItem>(() =>
            {
                if (!rejectionReason.HasValue)
                {
                    return null;
                }

                return CodelistItemCollection.GetCodelistItem(CodelistItemId.RejectionReason, rejectionReason.Value);
            });

            // Payer comes from PMT_PayToCustomer and Customer from CUS_ID. They are separate Lazy
            // objects, so each builds its own Customer instance even when the two ids are equal.
            int? payerId = dataReaderRow.GetIntValue("PayToCustomerId");
            _payer = new Lazy<Customer>(() =>
            {
                if (payerId.HasValue)
                {
                    return new Customer(payerId.Value);
                }

                return null;
            });

            int? customerId = dataReaderRow.GetIntValue("Customer");
            _customer = new Lazy<Customer>(() =>
            {
                if (!customerId.HasValue)
                {
                    return null;
                }

                return new Customer(customerId.Value);
            });

            this.CreatedDate = dataReaderRow.GetDateTimeValue("CreatedDate").GetValueOrDefault();
            this.CanceledDate = dataReaderRow.GetDateTimeValue("CanceledDate");
            this.ContactName = dataReaderRow.GetStringValue("ContactName", true);
            this.ContactSignature = dataReaderRow.GetBlobValue("ContactSignature", true);

            int? creatorId = dataReaderRow.GetIntValue("Creator");
            _creator = new Lazy<User>(() =>
            {
                if (!creatorId.HasValue || !User.CheckIfExists(creatorId.Value))
                {
                    return null;
                }

                return new User(creatorId.Value);
            });
            
            this.PaymentTypeInternalId = dataReaderRow.GetIntValue("PaymentTypeId").GetValueOrDefault();
            // The repository is passed this payment and computes both totals together the first
            // time TotalValue or TotalValueWithoutVAT is read.
            _totalValues = new Lazy<Tuple<decimal, decimal>>(() => { return _paymentTotalValueRepository.Value.GetTotalValues(this); });
            this.Id = dataReaderRow.GetStringValue("Id", true);
        }
    }
}
