/*
 * Wraps a business-layer historical cash movement in read-only application-layer objects. Plain
 * properties read straight through to the wrapped object. Related objects (payment, cash desk,
 * order) are fetched inside lambdas awaited through the custom scheduler and wrapped after the
 * await; each loader returns null when the business object has none. The static Create picks the
 * Cash or Document subclass from the cash desk type, and a collection presenter pairs the
 * movements with a total supplied by whoever builds it.
 */
namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.Threading.Tasks;
    using Core.Attributes;
    using Data;
    using Documents.Orders;
    using Infrastructure.Blobs;
    using BlReceivablePayments = Ixritec.BusinessLayer.ReceivablePayments;
    using AyncSupport = Ixritec.ApplicationLayer.Core.AyncSupport;

    public class HistoricalCashMovement
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor and never copied from, so every property and loader reads
        /// the business object at the moment of the call.
        /// </summary>
        private readonly BlReceivablePayments.HistoricalCashMovement _historicalCashMovement;

        #endregion

        #region Constructors

        internal HistoricalCashMovement(BlReceivablePayments.HistoricalCashMovement historicalCashMovement)
        {
            _historicalCashMovement = historicalCashMovement;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Source of cash movement
        /// </summary>
        public CashFlowSource CashFlowSource
        {
            // Decided only by whether the movement carries a receivable payment id: null gives
            // DepositWithdrawal and any value gives ReceivablePaymentMovement. Unlike
            // GetSourceTypeAsync, this neither loads the payment nor looks at the direction.
            get
            {
                return _historicalCashMovement.ReceivablePaymentInternalId == null
                           ? CashFlowSource.DepositWithdrawal
                           : CashFlowSource.ReceivablePaymentMovement;
            }
        }

        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get { return _historicalCashMovement.DecimalField; }
        }

        [MaxCountOfDigits(14), MaxCountOfDecimalPlaces(4)]
        public decimal Sum
        {
            get { return _historicalCashMovement.Sum; }
        }

        public DateTime CashMovementDate
        {
            get { return _historicalCashMovement.CashMovementDate; }
        }

        public string TextField
        {
            get { return _historicalCashMovement.TextField; }
        }

        public int? IntegerField
        {
            get { return _historicalCashMovement.IntegerField; }
        }

        public string Note
        {
            get { return _historicalCashMovement.Note; }
        }

        public string Description
        {
            get { return _historicalCashMovement.Description; }
        }

        public CashFlowDirection CashFlowDirection
        {
            // The enum is converted by numeric value, so the business-layer and application-layer
            // CashFlowDirection members must keep the same underlying numbers.
            get { return (Ixritec.ApplicationLayer.ReceivablePayments.CashFlowDirection)_historicalCashMovement.CashFlowDirection; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Starts from WithdrawalOrDeposit and switches to ReceivableMovement only when the
        /// condition below holds. The related payment is read inside the scheduled lambda and
        /// checked only after the await has finished.
        /// </summary>
        public async Task<HistoricalCashMovementSource> GetSourceTypeAsync()
        {
            var result = HistoricalCashMovementSource.WithdrawalOrDeposit;

            BlReceivablePayments.HistoricalReceivablePayment payment = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                payment = _historicalCashMovement.ReceivablePayment;
            });

            if (_historicalCashMovement.CashFlowDirection.Equals(CashFlowDirection.CashIn) && payment != null)
            {
                result = HistoricalCashMovementSource.ReceivableMovement;
            }

            return result;
        }

        public async Task<CashDesk> GetCashDeskAsync()
        {
            // Stays null when the movement has no cash desk; otherwise CashDesk.Create wraps the
            // desk inside the scheduled work.
            CashDesk result = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalCashMovement.CashDesk != null)
                {
                    result = CashDesk.Create(_historicalCashMovement.CashDesk);
                }
            });
            return result;
        }

        public async Task<HistoricalReceivablePayment> GetReceivablePaymentAsync()
        {
            // Null when there is no payment. The wrapper uses the one-argument constructor, so
            // cancelling through it invokes no callback.
            HistoricalReceivablePayment result = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalCashMovement.ReceivablePayment != null)
                {
                    result = new HistoricalReceivablePayment(_historicalCashMovement.ReceivablePayment);
                }
            });
            return result;
        }

        /// <summary>
        /// Dispatches on the cash desk type: Cash desks yield HistoricalCashMovementOfTypeCash and
        /// Document desks yield HistoricalCashMovementOfTypeDocument. The business object must
        /// already be the matching subclass, or the cast throws InvalidCastException. A null
        /// CashDesk throws NullReferenceException before the switch. In the shown code it is called
        /// only from inside a scheduled lambda.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static HistoricalCashMovement Create(BlReceivablePayments.HistoricalCashMovement historicalCashMovement)
        {
            switch (historicalCashMovement.CashDesk.Type)
            {
                case BlReceivablePayments.CashDeskType.Cash:
                    return new HistoricalCashMovementOfTypeCash((BlReceivablePayments.HistoricalCashMovementOfTypeCash)historicalCashMovement);
                case BlReceivablePayments.CashDeskType.Document:
                    return new HistoricalCashMovementOfTypeDocument((BlReceivablePayments.HistoricalCashMovementOfTypeDocument)historicalCashMovement);
                default:
                    // Any other desk type is rejected, so a single unexpected movement stops the
                    // caller's loop.
                    throw new Exception("Invalid historical cash movement type");
            }
        }

        public async Task<FinalOrder> GetOrderAsync()
        {
            // Stays null when the movement has no order.
            FinalOrder result = null;

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalCashMovement.Order != null)
                {
                    result = new FinalOrder(_historicalCashMovement.Order);
                }
            });
            return result;
        }

        #endregion
    }

    public class HistoricalCashMovementCollectionPresenter : Core.Presenters.CollectionPresenter<HistoricalCashMovement>
    {
        #region Fields 

        /// <summary>
        /// The total is handed in rather than computed here. HistoricalReceivablePayment
        /// accumulates it in the same loop that builds the list, so movements of 100 and 25 give
        /// 125.
        /// </summary>
        private readonly decimal _sum;

        #endregion

        #region Constructors

        internal HistoricalCashMovementCollectionPresenter(System.Collections.Generic.List<HistoricalCashMovement> sourceCollection,
                                                           decimal sum)
            : base(sourceCollection)
        {
            _sum = sum;
        }

        #endregion

        #region Properties

        public decimal Sum
        {
            get { return _sum; }
        }

        #endregion
    }

    /// <summary>
    /// Adds no members. Create returns it for Cash desk movements, so callers can tell cash
    /// movements apart by their type.
    /// </summary>
    public class HistoricalCashMovementOfTypeCash : HistoricalCashMovement
    {
        #region Constructors

        internal HistoricalCashMovementOfTypeCash(BlReceivablePayments.HistoricalCashMovementOfTypeCash historicalCashMovementOfTypeCash)
            : base(historicalCashMovementOfTypeCash)
        {

        } 

        #endregion
    }

    public class HistoricalCashMovementOfTypeDocument : HistoricalCashMovement
    {
        #region Fields

        /// <summary>
        /// The same object as the base field, typed as the document subclass. The base field is
        /// private and lacks the document-specific properties, so this typed copy is needed to
        /// reach them.
        /// </summary>
        private readonly BlReceivablePayments.HistoricalCashMovementOfTypeDocument _historicalCashMovementOfTypeDocument;

        #endregion

        #region Constructors

        internal HistoricalCashMovementOfTypeDocument(BlReceivablePayments.HistoricalCashMovementOfTypeDocument historicalCashMovementOfTypeDocument)
            : base(historicalCashMovementOfTypeDocument)
        {
            _historicalCashMovementOfTypeDocument = historicalCashMovementOfTypeDocument;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The DataAnnotations attribute declares a 128-character maximum for validators that read
        /// annotations; the getter itself does not enforce it.
        /// </summary>
        [StringLength(128)]
        public string EmittingEntity
        {
            get { return _historicalCashMovementOfTypeDocument.EmittingEntity; }
        }

        public string DocumentNumber
        {
            get { return _historicalCashMovementOfTypeDocument.DocumentNumber; }
        }

        public DateTime? DocumentDate
        {
            get { return _historicalCashMovementOfTypeDocument.DocumentDate; }
        }

        #endregion

        #region Methods

        public async Task<BlobFile> GetDocumentPhotoAsync()
        {
            // Loads the photo by the name stored on the movement, with isPublic set to true.
            // Unlike the other loaders, it is awaited directly rather than through the custom
            // scheduler.
            return await BlobFile.LoadExistingFileAsync(_historicalCashMovementOfTypeDocument.DocumentPhotoName, isPublic: true); 
        }

        #endregion
    }
}
