/*
 * Wraps business-layer cash desks for the application layer, exposing their balance, name, type
 * and a dated history of movements. The static Create picks the subclass from the business-layer
 * type and casts the wrapped object to match; cash desks can create and save movements, while
 * cheque desks refuse saving. Saving first validates against the session's current trip and the
 * desk's balance, then runs the business save on the custom task scheduler, and then raises an
 * internal balance-changed event that the desks presenter listens to. Loading and saving run
 * inside CustomTaskScheduler.Schedule, while sorting and validation run on the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using BlCashDeskOfTypeCash = Ixritec.BusinessLayer.ReceivablePayments.CashDeskOfTypeCash;
using BlCashDeskOfTypeCheque = Ixritec.BusinessLayer.ReceivablePayments.CashDeskOfTypeCheque;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public abstract class CashDesk
    {
        private readonly BusinessLayer.ReceivablePayments.CashDesk _cashDesk;

        /// <summary>
        /// Internal, so only application-layer code such as the desks presenter can subscribe; it
        /// is raised only after a successful save.
        /// </summary>
        internal event EventHandler CashBalanceChanged;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal CashBalance => _cashDesk.CashBalance;

        public string Name => _cashDesk.Name;

        /// <summary>
        /// Converts the business-layer enum by its numeric value, so both enums must keep matching
        /// values.
        /// </summary>
        public CashDeskType Type => (Ixritec.ApplicationLayer.ReceivablePayments.CashDeskType)_cashDesk.Type;


        public int InternalId => _cashDesk.CashDeskInternalId;

        /// <summary>
        /// Loads the history on the task scheduler, wrapping each business movement and adding its
        /// raw business sum in the same pass; after the await the list is sorted newest first. The
        /// total covers all loaded movements, for example sums of 100 and -30 give 70.
        /// </summary>
        public async Task<HistoricalCashMovementCollectionPresenter> GetHistoricalCashMovementCollectionAsync()
        {
            List<HistoricalCashMovement> historicalCashMovements = new List<HistoricalCashMovement>();
            // Both locals are filled inside the scheduled lambda and are read only after the await
            // completes.
            decimal sum = 0;

            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.ReceivablePayments.HistoricalCashMovementCollection historicalCashMovementCollection = _cashDesk.HistoricalCashMovements;
                historicalCashMovementCollection.LoadItems();

                foreach (BusinessLayer.ReceivablePayments.HistoricalCashMovement blHistoricalCashMovement in historicalCashMovementCollection)
                {
                    historicalCashMovements.Add(HistoricalCashMovement.Create(blHistoricalCashMovement));
                    sum += blHistoricalCashMovement.Sum;
                }
            });

            // Sorting happens after the await, so it runs on the caller's context and not on the
            // scheduler.
            historicalCashMovements = historicalCashMovements.OrderByDescending(e => e.CashMovementDate).ToList();

            return new HistoricalCashMovementCollectionPresenter(historicalCashMovements, sum);
        }

        /// <summary>
        /// Chooses the wrapper from the business type: Cash becomes CashDeskOfTypeCash, Document
        /// becomes CashDeskOfTypeCheque, and any other value throws. The cast assumes the business
        /// object's runtime class matches its Type.
        /// </summary>
        internal static CashDesk Create(BusinessLayer.ReceivablePayments.CashDesk cashDesk)
        {
            CashDesk result;
            if (cashDesk.Type == BusinessLayer.ReceivablePayments.CashDeskType.Cash)
            {
                result = new CashDeskOfTypeCash((BlCashDeskOfTypeCash)cashDesk);
            }
            else if (cashDesk.Type == BusinessLayer.ReceivablePayments.CashDeskType.Document)
            {
                result = new CashDeskOfTypeCheque((BlCashDeskOfTypeCheque)cashDesk);
            }
            else
            {
                throw new Exception("Invalid cash desk type");
            }

            return result;
        }

        internal CashDesk(BusinessLayer.ReceivablePayments.CashDesk cashDesk)
        {
            _cashDesk = cashDesk;
        }

        /// <summary>
        /// Tells the UI whether saving a movement may be offered for this desk.
        /// </summary>
        public abstract bool AllowedSaveCashMovement { get; }

        /// <summary>
        /// Checks run in order and the first failure wins, so a missing trip is reported even when
        /// the sum is also zero. Cash-in is limited by the movement's maximal allowed sum and
        /// cash-out by the current balance. Both comparisons are strict, so with a balance of 50 a
        /// cash-out of 50 passes, while 60 yields CashDeskWasOverdrawn.
        /// </summary>
        protected CashMovementValidationResult ValidateCashMovement(EditableCashMovement cashMovement)
        {
            CashMovementValidationResult result = CashMovementValidationResult.Ok;

            if (ApplicationSessionContext.Instance.CurrentTrip == null)
            {
                result = CashMovementValidationResult.NoRunningTrip;
            }
            else if (cashMovement.Sum.Equals(decimal.Zero))
            {
                result = CashMovementValidationResult.SumIsEmpty;
            }
            else if (cashMovement.CashFlowDirection == CashFlowDirection.CashIn && cashMovement.Sum > cashMovement.MaximalAllowedSum)
            {
                result = CashMovementValidationResult.SumIsHigherAsMaximalAllowedSum;
            }
            else if (cashMovement.CashFlowDirection == CashFlowDirection.CashOut && cashMovement.Sum > CashBalance)
            {
                result = CashMovementValidationResult.CashDeskWasOverdrawn;
            }

            return result;
        }

        protected void RaiseCashBalanceChangedEvent()
        {
            if (CashBalanceChanged != null)
            {
                CashBalanceChanged(this, EventArgs.Empty);
            }
        }
    }


    public class CashDeskOfTypeCash : CashDesk
    {
        private readonly BusinessLayer.ReceivablePayments.CashDeskOfTypeCash _cashDeskOfTypeCash;

        internal CashDeskOfTypeCash(BusinessLayer.ReceivablePayments.CashDeskOfTypeCash cashDeskOfTypeCash) : base(cashDeskOfTypeCash)
        {
            _cashDeskOfTypeCash = cashDeskOfTypeCash;
        }

        /// <summary>
        /// Saving needs a running trip, which matches the first check in ValidateCashMovement.
        /// </summary>
        public override bool AllowedSaveCashMovement => ApplicationSessionContext.Instance.CurrentTrip != null;

        internal BusinessLayer.ReceivablePayments.CashDeskOfTypeCash BlCashDeskOfTypeCash => _cashDeskOfTypeCash;

        /// <summary>
        /// Builds the business-layer editable movement on the scheduler with the chosen direction
        /// and an initial value of 0, then wraps it.
        /// </summary>
        public async Task<EditableCashMovementOfTypeCash> CreateNewEditableCashMovementAsync(CashFlowDirection cashFlowDirection)
        {
            EditableCashMovementOfTypeCash cashDesk = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                if (cashFlowDirection == CashFlowDirection.CashIn)
                {
                    cashDesk = new EditableCashMovementOfTypeCash(_cashDeskOfTypeCash.GetNewEditableCashMovement(BusinessLayer.ReceivablePayments.CashFlowDirection.CashIn, 0));
                }
                else
                {
                    cashDesk = new EditableCashMovementOfTypeCash(_cashDeskOfTypeCash.GetNewEditableCashMovement(BusinessLayer.ReceivablePayments.CashFlowDirection.CashOut, 0));
                }
            });

            return cashDesk;
        }

        /// <summary>
        /// Returns the validation result without saving when it is not Ok. On Ok the business save
        /// runs with the current trip, and the balance-changed event fires only after that save has
        /// finished.
        /// </summary>
        public async Task<CashMovementValidationResult> SaveAsync(EditableCashMovementOfTypeCash cashMovement)
        {
            CashMovementValidationResult result = ValidateCashMovement(cashMovement);

            if (result == CashMovementValidationResult.Ok)
            {
                await CustomTaskScheduler.Schedule(() => _cashDeskOfTypeCash.Save(cashMovement.BlEditableCashMovementOfTypeCash, ApplicationSessionContext.Instance.CurrentTrip.BlTrip));
                RaiseCashBalanceChangedEvent();
            }

            return result;
        }
    }


    public class CashDeskOfTypeCheque : CashDesk
    {
        private readonly BusinessLayer.ReceivablePayments.CashDeskOfTypeCheque _cashDeskOfTypeCheque;

        internal CashDeskOfTypeCheque(BusinessLayer.ReceivablePayments.CashDeskOfTypeCheque cashDeskOfTypeCheque) : base(cashDeskOfTypeCheque)
        {
            _cashDeskOfTypeCheque = cashDeskOfTypeCheque;
        }

        /// <summary>
        /// Cheque desks never allow saving movements here, and this class offers no save method.
        /// </summary>
        public override bool AllowedSaveCashMovement => false;

        internal BusinessLayer.ReceivablePayments.CashDeskOfTypeCheque BlCashDeskOfTypeCheque => _cashDeskOfTypeCheque;
    }
}
