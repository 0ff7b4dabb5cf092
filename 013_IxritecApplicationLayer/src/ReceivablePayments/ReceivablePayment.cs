/*
 * Composes one receivable payment: the caller selects receivables and credits and adds cash or
 * cheque cash-desk movements, and each change is written into the business-layer
 * EditableReceivablePayment through CustomTaskScheduler. After each change the payment is
 * revalidated and the payment mechanism spreads the money over the selected items. Events are
 * posted to the UI context rather than raised directly. SaveAsync turns the credits and then the
 * receivables into payment items, saves once, uploads document photos and fires the two change
 * callbacks. A separate region tracks which receivables and credits the current list filter shows
 * and toggles their visibility in the business object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.ReceivablePayments.Data;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.Users;
using ReceivablePaymentPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.ReceivablePaymentPrintTemplate;
using PrintTemplate = Ixritec.BusinessLayer.PrintTemplates.PrintTemplate;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    /// <summary>
    /// Instances come only from Create. Three int-keyed dictionaries (credits, payment items, cash
    /// movements) mirror what was selected or added to the business object, and later steps
    /// (balance, save, removal) read from those dictionaries.
    /// </summary>
    public class ReceivablePayment
    {
        /// <summary>
        /// Invoked once, after a successful save, so listeners can reload the credits still
        /// available.
        /// </summary>
        private readonly Action _availableCreditChanged;
        /// <summary>
        /// Keyed by Credit.InternalId; adding a credit whose id is already present is ignored.
        /// </summary>
        private readonly Dictionary <int, Credit> _credits;
        private readonly EditableReceivablePayment _editableReceivablePayment;
        /// <summary>
        /// Keyed by Receivable.InternalId; each item starts with a paid sum of zero, and the
        /// payment mechanism later fills in how much of it is paid.
        /// </summary>
        private readonly Dictionary <int, ReceivablePaymentItem> _pamentItems;
        /// <summary>
        /// Cash movements are keyed by their cash desk InternalId, so there is one entry per desk.
        /// Cheque movements are keyed by the wrapper's GetHashCode, so one desk can hold several
        /// cheques. Used for the balance, for per-movement revalidation and for photo uploads on
        /// save.
        /// </summary>
        private readonly Dictionary <int, EditableReceivableCashMovement> _receivableCashMovements;
        /// <summary>
        /// Invoked after a successful save, after the available-credit callback.
        /// </summary>
        private readonly Action _receivableCollectionChanged;
        private readonly ReceivablePaymentMechanismBase _receivablePaymentMechanism;
        private readonly ReceivablePaymentConfigurationAndCustomizationError _receivablePaymentConfigurationAndCustomizationError;
        private readonly ReceivableListRepository _receivableListRepository;
        /// <summary>
        /// Written by AddCashMovement and read by the one-argument
        /// OnRaiseCashDeskMovementCollectionChangedEvent. The two run back to back in the same
        /// scheduled step, so the flag describes the movement just added.
        /// </summary>
        private bool _isExistCashMovement;
        /// <summary>
        /// Latest validation result; null until the first validation runs.
        /// RefreshValidationStatusAsync compares it with each new result to decide which events to
        /// raise.
        /// </summary>
        private ReceivablePaymentValidation _receivablePaymentValidationResult;
        /// <summary>
        /// Set only after every step of SaveAsync has finished; any later SaveAsync call then
        /// throws.
        /// </summary>
        private bool _isSaved;
        /// <summary>
        /// Holds the saved business payment. If a save succeeds but a later step throws (for
        /// example a photo upload), a retry reuses this instead of saving a second time.
        /// </summary>
        private BusinessLayer.ReceivablePayments.HistoricalReceivablePayment _savedHistoricalReceivablePaymentBl;

        /// <summary>
        /// Private; all three collections start empty, and the collaborators are kept for the whole
        /// life of the object.
        /// </summary>
        private ReceivablePayment(Action receivableCollectionChanged, Action availableCreditChanged, ReceivablePaymentMechanismBase receivablePaymentMechanism, EditableReceivablePayment editableReceivablePayment, ReceivablePaymentConfigurationAndCustomizationError receivablePaymentConfigurationAndCustomizationError, ReceivableListRepository receivableListRepository)
        {
            _receivableCollectionChanged = receivableCollectionChanged;
            _availableCreditChanged = availableCreditChanged;
            _pamentItems = new Dictionary<int, ReceivablePaymentItem>();
            _credits = new Dictionary<int, Credit>();
            _editableReceivablePayment = editableReceivablePayment;
            _receivablePaymentMechanism = receivablePaymentMechanism;
            _receivablePaymentConfigurationAndCustomizationError = receivablePaymentConfigurationAndCustomizationError;
            _receivableListRepository = receivableListRepository;
            _receivableCashMovements = new Dictionary<int, EditableReceivableCashMovement>();
        }

        public event EventHandler <CashDeskMovementCollectionChangedEventArgs> CashDeskMovementCollectionChanged;

        public event EventHandler <CreditCollectionChangedEventArgs> CreditCollectionChanged;

        public event EventHandler FailedValidationsChanged;

        public event EventHandler <ReceivablePaymentItemChangedEventArgs> PaymentItemChanged;

        public event EventHandler ValidationStatusChanged;

        public ReceivablePaymentConfigurationAndCustomizationError ReceivablePaymentConfigurationAndCustomizationError => _receivablePaymentConfigurationAndCustomizationError;

        /// <summary>
        /// Sums of zero or less are ignored silently. Adding to a desk that already has a cash
        /// movement increases its sum instead of creating a new one: desk 5 holding 100 plus a new
        /// 50 becomes one movement of 150 and raises a Change event.
        /// </summary>
        public async Task AddCashDeskMovementAsync(EditableReceivableCashMovementDataOfTypeCash editableReceivableCashMovementDataOfTypeCash)
        {
            if (editableReceivableCashMovementDataOfTypeCash.Sum <= decimal.Zero)
            {
                return;
            }

            await CustomTaskScheduler.Schedule(
                () =>
            {
                // AddCashMovement sets _isExistCashMovement, which the next line reads, so these
                // two calls must stay together and in this order.
                EditableReceivableCashMovement cashMovement = AddCashMovement(editableReceivableCashMovementDataOfTypeCash);
                OnRaiseCashDeskMovementCollectionChangedEvent(cashMovement);
            });

            // Revalidation runs before the paid sums are recomputed on every mutating path in this
            // class.
            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// Unlike cash, every call creates a new cheque movement, even for a desk that already has
        /// one. It is recorded under the new wrapper's hash code.
        /// </summary>
        public async Task AddChequeDeskMovementAsync(EditableReceivableCashMovementDataOfTypeDocument editableReceivableCashMovementDataOfTypeDocument)
        {
            if (editableReceivableCashMovementDataOfTypeDocument.Sum <= decimal.Zero)
            {
                return;
            }

            EditableReceivableCashMovement cashMovement = await AddChequeMovementAsync(editableReceivableCashMovementDataOfTypeDocument);

            OnRaiseCashDeskMovementCollectionChangedEvent(cashMovement, CashDeskMovementCollectionAction.Add);
            _receivableCashMovements.Add(cashMovement.GetHashCode(), cashMovement);

            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// A duplicate credit is ignored. The local dictionary is updated first, then the business
        /// open item is marked selected on the scheduler, then listeners are notified.
        /// </summary>
        public async Task AddCreditAsync(Credit credit)
        {
            if (_credits.ContainsKey(credit.InternalId))
            {
                return;
            }

            _credits.Add(credit.InternalId, credit);

            await CustomTaskScheduler.Schedule(
                () =>
            {
                _editableReceivablePayment.SetIsOpenItemSelected(true, credit.BlOpenItem);
            });

            OnRaiseCreditCollectionChangedEvent(credit, CreditCollectionAction.Add);

            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// The receivable enters with a paid sum of zero and no event is raised here.
        /// PaymentItemChanged events come from the payment mechanism during
        /// UpdatePaidSumOfPaymentItems.
        /// </summary>
        public async Task AddReceivableAsync(Receivable receivable)
        {
            if (_pamentItems.ContainsKey(receivable.InternalId))
            {
                return;
            }

            _pamentItems.Add(receivable.InternalId, new ReceivablePaymentItem(receivable, decimal.Zero));

            await CustomTaskScheduler.Schedule(
                () =>
            {
                _editableReceivablePayment.SetIsOpenItemSelected(true, receivable.BlOpenItem);
            });

            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// Templates are filtered to receivable-payment templates in the formats the session
        /// supports, then loaded on the scheduler. Each loaded item is cast to the business
        /// receivable-payment template type, and a cast throws if the collection holds any other
        /// type.
        /// </summary>
        public async Task<CollectionPresenter <ReceivablePaymentPrintTemplate>> GetAvailablePrintTemplatesAsync()
        {
            var printtemplates = new List <ReceivablePaymentPrintTemplate>();
            var filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterReceivablePaymentPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(
                () =>
            {
                var printTemlateCollection = new PrintTemplateCollection();
                printTemlateCollection.LoadItems(filter);

                foreach (PrintTemplate printTemplate in printTemlateCollection)
                {
                    printtemplates.Add(new ReceivablePaymentPrintTemplate((BusinessLayer.PrintTemplates.ReceivablePaymentPrintTemplate)printTemplate));
                }
            });

            return new CollectionPresenter <ReceivablePaymentPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// Loads the current user's cash desks on the scheduler and wraps each one in the
        /// application-layer CashDesk.
        /// </summary>
        public async Task<CollectionPresenter <CashDesk>> GetCashDeskCollectionAsync()
        {
            var cashDesks = new List <CashDesk>();

            await CustomTaskScheduler.Schedule(
                () =>
            {
                CashDeskCollection cashDeskCollection = ApplicationSessionContext.Instance.CurrentUser.CashDesks;
                cashDeskCollection.LoadItems();

                foreach (BusinessLayer.ReceivablePayments.CashDesk blCashDesk in cashDeskCollection)
                {
                    cashDesks.Add(CashDesk.Create(blCashDesk));
                }
            });

            return new CollectionPresenter <CashDesk>(cashDesks);
        }

        /// <summary>
        /// Reads the stored result without validating again. Before any validation it returns an
        /// empty collection.
        /// </summary>
        public CollectionPresenter <ReceivablePaymentValidationResult> GetFailedValidations()
        {
            var reval = new List <ReceivablePaymentValidationResult>();

            if (_receivablePaymentValidationResult != null)
            {
                reval = _receivablePaymentValidationResult.FailedValidations.ToList();
            }

            return new CollectionPresenter <ReceivablePaymentValidationResult>(reval);
        }

        /// <summary>
        /// Revalidates and stores the result, but raises neither validation event, unlike
        /// RefreshValidationStatusAsync.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            _receivablePaymentValidationResult = await ValidateInternalAsync();

            return ValidationResultToValidationStatus(_receivablePaymentValidationResult);
        }

        /// <summary>
        /// The existence check uses the movement's cash desk id against the business object's
        /// movements, so it passes for a cheque whenever any movement for that desk exists. Removal
        /// then takes the dictionary key that matches the movement type.
        /// </summary>
        public async Task RemoveCashDeskMovementAsync(EditableReceivableCashMovement editableCashMovement)
        {
            int key = GetKey(editableCashMovement);

            if (!ExistCashDeskMovement(key))
            {
                return;
            }

            await CustomTaskScheduler.Schedule(
                () =>
            {
                _editableReceivablePayment.CashMovements.RemoveCashMovement(editableCashMovement.EditableReceivableCashMovementBl);
                OnRaiseCashDeskMovementCollectionChangedEvent(editableCashMovement, CashDeskMovementCollectionAction.Remove);
                RemoveCashMovementFromDictionary(editableCashMovement);
            });

            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// An unknown credit is ignored; otherwise the steps of AddCreditAsync run in reverse,
        /// ending with a Remove event.
        /// </summary>
        public async Task RemoveCreditAsync(Credit credit)
        {
            if (!_credits.ContainsKey(credit.InternalId))
            {
                return;
            }

            _credits.Remove(credit.InternalId);

            await CustomTaskScheduler.Schedule(
                () =>
            {
                _editableReceivablePayment.SetIsOpenItemSelected(false, credit.BlOpenItem);
            });

            OnRaiseCreditCollectionChangedEvent(credit, CreditCollectionAction.Remove);

            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// An unknown receivable is ignored; otherwise it is dropped from the payment items and
        /// deselected in the business object.
        /// </summary>
        public async Task RemoveReceivableAsync(Receivable receivable)
        {
            if (!_pamentItems.ContainsKey(receivable.InternalId))
            {
                return;
            }

            _pamentItems.Remove(receivable.InternalId);

            await CustomTaskScheduler.Schedule(
                () =>
            {
                _editableReceivablePayment.SetIsOpenItemSelected(false, receivable.BlOpenItem);
            });

            await RefreshValidationStatusAsync();
            await UpdatePaidSumOfPaymentItems();
        }

        /// <summary>
        /// Throws InvalidOperationException when already saved, or when there are no cash movements
        /// and no receivables. The current customer activity, if any, is passed to the business
        /// save.
        /// </summary>
        public async Task<HistoricalReceivablePayment> SaveAsync()
        {
            if (_isSaved)
            {
                throw new InvalidOperationException();
            }

            if (IsEmpty)
            {
                throw new InvalidOperationException();
            }

            // Copied into a local so the scheduled lambda can skip the business save when an
            // earlier attempt already completed it.
            BusinessLayer.ReceivablePayments.HistoricalReceivablePayment savedPaymentBl = _savedHistoricalReceivablePaymentBl;
            CustomerActivity activity = null;

            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                activity = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl;
            }

            await CustomTaskScheduler.Schedule(
                () =>
            {
                if (savedPaymentBl != null)
                {
                    return;
                }

                // Credits become payment items before the receivables do, so the business payment
                // holds the credit items first, followed by the receivables in PayReceivables
                // order.
                UseCredits(_editableReceivablePayment);
                PayReceivables(_editableReceivablePayment);
                savedPaymentBl = _editableReceivablePayment.Save(activity);
                _savedHistoricalReceivablePaymentBl = savedPaymentBl;
            });

            // Photos are uploaded only for document (cheque) movements, and only after the
            // business payment is saved.
            foreach (KeyValuePair <int, EditableReceivableCashMovement> receivableCashMovement in _receivableCashMovements)
            {
                if (receivableCashMovement.Value is EditableReceivableCashMovementOfTypeDocument emd)
                {
                    await emd.BlobUploader.BackgroundSynchronizationAsync();
                }
            }

            // The callbacks fire only after the save and every upload have finished.
            _availableCreditChanged();
            _receivableCollectionChanged();

            // Set last, so an exception in any earlier step leaves the object open to another
            // SaveAsync call.
            _isSaved = true;

            return new HistoricalReceivablePayment(savedPaymentBl);
        }

        /// <summary>
        /// Validation runs even for an empty payment, and a failed validation replaces the empty
        /// status. An empty payment with failures returns ReceivablePaymentIsNotValid. Warnings
        /// alone also count as not valid, because only IsValid passes.
        /// </summary>
        public async Task<ReceivablePaymentSaveAvailability> GetCanSaveAsync()
        {
            ReceivablePaymentSaveAvailability status = ReceivablePaymentSaveAvailability.Available;

            if (IsEmpty)
            {
                status = ReceivablePaymentSaveAvailability.ReceivablePaymentIsEmpty;
            }

            ValidationStatus validationStatus = await GetValidationStatusAsync();
            if (validationStatus != ValidationStatus.IsValid)
            {
                status = ReceivablePaymentSaveAvailability.ReceivablePaymentIsNotValid;
            }

            return status;
        }

        /// <summary>
        /// Credits do not count here. A payment holding only credits, with no cash movement and no
        /// receivable, is empty.
        /// </summary>
        private bool IsEmpty
        {
            get
            {
                return (_editableReceivablePayment == null || !_editableReceivablePayment.CashMovements.Any()) && _pamentItems.Count == 0;
            }
        }

        /// <summary>
        /// The only way to build an instance; the arguments are handed unchanged to the private
        /// constructor.
        /// </summary>
        internal static ReceivablePayment Create(Action receivableCollectionChanged, Action availableCreditChanged, ReceivablePaymentMechanismBase receivablePaymentMechanism, EditableReceivablePayment editableReceivablePayment, ReceivablePaymentConfigurationAndCustomizationError receivablePaymentConfigurationAndCustomizationError, ReceivableListRepository receivableListRepository)
        {
            return new ReceivablePayment(receivableCollectionChanged, availableCreditChanged, receivablePaymentMechanism, editableReceivablePayment, receivablePaymentConfigurationAndCustomizationError, receivableListRepository);
        }

        /// <summary>
        /// The handler is copied to a local before the null check. The call is then posted to the
        /// UI context, so subscribers run there and after this method has returned.
        /// </summary>
        protected virtual void OnRaiseFailedValidationsChangedEvent()
        {
            EventHandler handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, EventArgs.Empty);
                });
            }
        }

        protected virtual void OnRaiseValidationStatusChangedEvent()
        {
            EventHandler handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, EventArgs.Empty);
                });
            }
        }

        /// <summary>
        /// The key is the cash desk id. For a cash movement this matches its dictionary key.
        /// </summary>
        private static int GetKey(EditableReceivableCashMovement cashMovement)
        {
            return cashMovement.CashDesk.InternalId;
        }

        /// <summary>
        /// Called inside the scheduled step of AddCashDeskMovementAsync. It creates the desk's cash
        /// movement or adds the new sum to the existing one, and in both cases the note is replaced
        /// by the new note. The returned wrapper receives callbacks that revalidate and recompute
        /// paid sums when it is edited.
        /// </summary>
        private EditableReceivableCashMovement AddCashMovement(EditableReceivableCashMovementDataOfTypeCash editableReceivableCashMovementDataOfTypeCash)
        {
            _isExistCashMovement = ExistCashDeskMovement(editableReceivableCashMovementDataOfTypeCash.CashDesk.InternalId);
            BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeCash cashMovement;
            if (!_isExistCashMovement)
            {
                cashMovement = _editableReceivablePayment.CashMovements.AddCashMovement(editableReceivableCashMovementDataOfTypeCash.CashDesk.BlCashDeskOfTypeCash, editableReceivableCashMovementDataOfTypeCash.Sum);
            }
            else
            {
                // First cannot fail here, because ExistCashDeskMovement just found a movement with
                // the same desk predicate. The cast assumes that desk's movement is of the cash
                // type.
                cashMovement = (BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeCash)_editableReceivablePayment.CashMovements.First(x => x.CashDesk.CashDeskInternalId == editableReceivableCashMovementDataOfTypeCash.CashDesk.InternalId);
                cashMovement.Sum = cashMovement.Sum + editableReceivableCashMovementDataOfTypeCash.Sum;
            }

            cashMovement.Note = editableReceivableCashMovementDataOfTypeCash.Note;

            return new EditableReceivableCashMovementOfTypeCash(editableReceivableCashMovementDataOfTypeCash.CashDesk, cashMovement, async () => { await RefreshValidationStatusAsync(); }, async () => { await UpdatePaidSumOfPaymentItems(); });
        }

        /// <summary>
        /// The business cheque movement is created and filled on the scheduler. The wrapper is
        /// built afterwards and given the document photo last.
        /// </summary>
        private async Task<EditableReceivableCashMovement> AddChequeMovementAsync(EditableReceivableCashMovementDataOfTypeDocument editableReceivableCashMovementDataOfTypeDocument)
        {
            BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeDocument cashMovement = null;

            await CustomTaskScheduler.Schedule(
                () =>
            {
                cashMovement = _editableReceivablePayment.CashMovements.AddCashMovement(editableReceivableCashMovementDataOfTypeDocument.CashDesk.BlCashDeskOfTypeCheque, editableReceivableCashMovementDataOfTypeDocument.Sum);
                cashMovement.Sum = editableReceivableCashMovementDataOfTypeDocument.Sum;
                cashMovement.Note = editableReceivableCashMovementDataOfTypeDocument.Note;
                cashMovement.DocumentDate = editableReceivableCashMovementDataOfTypeDocument.DocumentDate;
                cashMovement.DocumentNumber = editableReceivableCashMovementDataOfTypeDocument.DocumentNumber;
                cashMovement.EmittingEntity = editableReceivableCashMovementDataOfTypeDocument.EmittingEntity;
            });

            var editableReceivableCashMovement = new EditableReceivableCashMovementOfTypeDocument(editableReceivableCashMovementDataOfTypeDocument.CashDesk, cashMovement, async () => { await RefreshValidationStatusAsync(); }, async () => { await UpdatePaidSumOfPaymentItems(); });

            await editableReceivableCashMovement.SetDocumentPhotoAsync(editableReceivableCashMovementDataOfTypeDocument.DocumentPhoto);

            return editableReceivableCashMovement;
        }

        /// <summary>
        /// Sums the remaining open amount of each selected receivable. For receivables of 300 with
        /// 100 paid and of 50 with nothing paid, this gives 200 + 50 = 250.
        /// </summary>
        private decimal CalculateReceivablesTotalAmount()
        {
            return _pamentItems.Values.Sum(x => x.Receivable.SumOverall - x.Receivable.SumPaid);
        }

        /// <summary>
        /// Checks the business object's movements of every type, not the local dictionary.
        /// </summary>
        private bool ExistCashDeskMovement(int cashDeskKey)
        {
            return _editableReceivablePayment.CashMovements.Any(x => x.CashDesk.CashDeskInternalId == cashDeskKey);
        }

        /// <summary>
        /// Returns true when the number of failures differs. When the counts are equal and
        /// non-zero, it returns true only if some old failure is missing from the new set, using
        /// the equality of ReceivablePaymentValidationResult. Old {A,B} against new {A,C} gives
        /// true because B is gone. Zero failures on both sides gives false.
        /// </summary>
        private bool FailedValidationsResultWasChanged(ReceivablePaymentValidation receivablePaymentValidation)
        {
            bool result = false;

            int oldFailedValidationsCount = 0;
            int newFailedValidationsCount = 0;

            if (_receivablePaymentValidationResult != null)
            {
                oldFailedValidationsCount = _receivablePaymentValidationResult.FailedValidations.Count();
            }

            if (receivablePaymentValidation != null)
            {
                newFailedValidationsCount = receivablePaymentValidation.FailedValidations.Count();
            }

            if (oldFailedValidationsCount == newFailedValidationsCount && oldFailedValidationsCount > 0)
            {
                if (_receivablePaymentValidationResult != null && receivablePaymentValidation != null)
                {
                    var oldFailedValidationsSummaries = new HashSet <ReceivablePaymentValidationResult>();
                    var newFailedValidationsSummaries = new HashSet <ReceivablePaymentValidationResult>();

                    foreach (ReceivablePaymentValidationResult failedValidation in _receivablePaymentValidationResult.FailedValidations)
                    {
                        oldFailedValidationsSummaries.Add(failedValidation);
                    }

                    foreach (ReceivablePaymentValidationResult failedValidation in receivablePaymentValidation.FailedValidations)
                    {
                        newFailedValidationsSummaries.Add(failedValidation);
                    }

                    oldFailedValidationsSummaries.ExceptWith(newFailedValidationsSummaries);

                    if (oldFailedValidationsSummaries.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            else if (oldFailedValidationsCount != newFailedValidationsCount)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Posts the Add, Change or Remove notification for one movement to the UI context.
        /// </summary>
        private void OnRaiseCashDeskMovementCollectionChangedEvent(EditableReceivableCashMovement cashDeskMovement, CashDeskMovementCollectionAction action)
        {
            EventHandler <CashDeskMovementCollectionChangedEventArgs> handler = CashDeskMovementCollectionChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CashDeskMovementCollectionChangedEventArgs(cashDeskMovement, action));
                });
            }
        }

        /// <summary>
        /// Chooses Change or Add and keeps the dictionary in step. The indexer replaces the desk's
        /// entry, while Dictionary.Add throws if the desk key is already present.
        /// </summary>
        private void OnRaiseCashDeskMovementCollectionChangedEvent(EditableReceivableCashMovement cashMovement)
        {
            if (_isExistCashMovement)
            {
                OnRaiseCashDeskMovementCollectionChangedEvent(cashMovement, CashDeskMovementCollectionAction.Change);
                _receivableCashMovements[cashMovement.CashDesk.InternalId] = cashMovement;
            }
            else
            {
                OnRaiseCashDeskMovementCollectionChangedEvent(cashMovement, CashDeskMovementCollectionAction.Add);
                _receivableCashMovements.Add(cashMovement.CashDesk.InternalId, cashMovement);
            }
        }

        /// <summary>
        /// Posts the credit Add or Remove notification to the UI context.
        /// </summary>
        private void OnRaiseCreditCollectionChangedEvent(Credit credit, CreditCollectionAction action)
        {
            EventHandler <CreditCollectionChangedEventArgs> handler = CreditCollectionChanged;

            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new CreditCollectionChangedEventArgs(credit, action));
                });
            }
        }

        /// <summary>
        /// Adds receivables to the business payment by earliest due date, then by smallest
        /// remaining open amount, then by InternalId, so the order is fixed even on ties. For
        /// example, two receivables due on the same day with 40 and 90 open are added 40 first.
        /// Each uses the SumPaid the mechanism assigned.
        /// </summary>
        private void PayReceivables(EditableReceivablePayment payment)
        {
            IOrderedEnumerable <ReceivablePaymentItem> orderedPames = _pamentItems.Values.OrderBy(x => x.Receivable.DueDate)
                .ThenBy(x => x.Receivable.SumOverall - x.Receivable.SumPaid)
                .ThenBy(x => x.Receivable.InternalId);

            foreach (ReceivablePaymentItem receivablePaymentItem in orderedPames)
            {
                payment.ReceivablePaymentItems.AddPaymentItem(receivablePaymentItem.Receivable.BlOpenItem, receivablePaymentItem.SumPaid);
            }
        }

        /// <summary>
        /// Passed to the payment mechanism as the callback it uses to report each item whose paid
        /// sum changed.
        /// </summary>
        private void RaisePaymentItemChangedEvent(ReceivablePaymentItem receivablePaymentItem)
        {
            EventHandler <ReceivablePaymentItemChangedEventArgs> handler = PaymentItemChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(() =>
                {
                    handler(this, new ReceivablePaymentItemChangedEventArgs(receivablePaymentItem));
                });
            }
        }

        /// <summary>
        /// Asks every recorded cash or cheque wrapper to refresh its own validation; called on the
        /// scheduler.
        /// </summary>
        private void RefreshEditableReceivableCashMovementValidation()
        {
            foreach (KeyValuePair <int, EditableReceivableCashMovement> cashMovement in _receivableCashMovements)
            {
                cashMovement.Value.RefreshValidationStatus();
            }
        }

        /// <summary>
        /// On the first validation, or when the overall status changes (for example from valid to
        /// warnings only), both events are raised. Otherwise only the failed-validations event is
        /// raised, and only if the set of failures changed.
        /// </summary>
        private async Task RefreshValidationStatusAsync()
        {
            ReceivablePaymentValidation receivablePaymentValidationResultNew = await ValidateInternalAsync();

            if (_receivablePaymentValidationResult == null || ValidationResultToValidationStatus(_receivablePaymentValidationResult) != ValidationResultToValidationStatus(receivablePaymentValidationResultNew))
            {
                OnRaiseValidationStatusChangedEvent();
                OnRaiseFailedValidationsChangedEvent();
            }
            else
            {
                if (FailedValidationsResultWasChanged(receivablePaymentValidationResultNew))
                {
                    OnRaiseFailedValidationsChangedEvent();
                }
            }

            // Stored only after the comparisons, because FailedValidationsResultWasChanged reads
            // the previous result from this field.
            _receivablePaymentValidationResult = receivablePaymentValidationResultNew;

            await CustomTaskScheduler.Schedule(
                () =>
            {
                RefreshEditableReceivableCashMovementValidation();
            });
        }

        /// <summary>
        /// Removes using the same key the movement was added under: the desk id for cash, the
        /// wrapper's hash code for a cheque. Other types are left in place.
        /// </summary>
        private void RemoveCashMovementFromDictionary(EditableReceivableCashMovement editableCashMovement)
        {
            if (editableCashMovement.Type == EditableReceivableCashMovementType.Cash)
            {
                _receivableCashMovements.Remove(editableCashMovement.CashDesk.InternalId);
            }
            else if (editableCashMovement.Type == EditableReceivableCashMovementType.Cheque)
            {
                _receivableCashMovements.Remove(editableCashMovement.GetHashCode());
            }
        }

        /// <summary>
        /// The mechanism receives the live item, credit and business movement collections and
        /// recalculates each item's SumPaid, reporting changes through
        /// RaisePaymentItemChangedEvent.
        /// </summary>
        private async Task UpdatePaidSumOfPaymentItems()
        {
            await _receivablePaymentMechanism.UpdatePaidSumOfPaymentItems(_pamentItems.Values, _credits.Values, _editableReceivablePayment.CashMovements, RaisePaymentItemChangedEvent);
        }

        /// <summary>
        /// Uses credits in the order _credits enumerates them until the receivables' open total is
        /// covered; the amount of each credit is its absolute open amount. With 250 open, credits
        /// of 100 and 200 add items of 100 and 150 and leave 0, and any further credit is skipped
        /// by the return.
        /// </summary>
        private void UseCredits(EditableReceivablePayment payment)
        {
            decimal receivablesTotalAmount = CalculateReceivablesTotalAmount();

            foreach (Credit credit in _credits.Values)
            {
                if (receivablesTotalAmount <= decimal.Zero)
                {
                    return;
                }

                decimal creditTotalAmount = Math.Abs(credit.BlOpenItem.SumOverall - credit.BlOpenItem.SumPaid);

                if (receivablesTotalAmount >= creditTotalAmount)
                {
                    payment.ReceivablePaymentItems.AddPaymentItem(credit.BlOpenItem, creditTotalAmount);
                    receivablesTotalAmount = receivablesTotalAmount - creditTotalAmount;
                }
                else
                {
                    payment.ReceivablePaymentItems.AddPaymentItem(credit.BlOpenItem, receivablesTotalAmount);
                    receivablesTotalAmount = receivablesTotalAmount - receivablesTotalAmount;
                }
            }
        }

        /// <summary>
        /// Any Error-type failure gives OneOrMoreErrorValidationsFailed, any other failure gives
        /// FailedOnlyWarningValidations, and a null result or one with no failures is IsValid.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(ReceivablePaymentValidation receivablePaymentValidation)
        {
            var result = ValidationStatus.IsValid;

            if (receivablePaymentValidation != null)
            {
                if (receivablePaymentValidation.FailedValidations.Any(x => x.Type == ValidationResultType.Error))
                {
                    result = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (receivablePaymentValidation.FailedValidations.Any())
                {
                    result = ValidationStatus.FailedOnlyWarningValidations;
                }
            }

            return result;
        }

        /// <summary>
        /// The business validation runs on the scheduler and each of its failures is wrapped. An
        /// overpayment error is then appended when GetReceivablesAreOverpaidAsync reports it.
        /// </summary>
        private async Task<ReceivablePaymentValidation> ValidateInternalAsync()
        {
            var receivablePaymentValidation = new ReceivablePaymentValidation();
            BusinessLayer.ReceivablePayments.ReceivablePaymentValidation receivablePaymentValidationBl = null;
            await CustomTaskScheduler.Schedule(
                () =>
            {
                receivablePaymentValidationBl = _editableReceivablePayment.Validate();
            });
            foreach (BusinessLayer.ReceivablePayments.ReceivablePaymentValidationResult receivablePaymentValidationResult in receivablePaymentValidationBl.FailedValidations)
            {
                receivablePaymentValidation.AddFailedValidation(new ReceivablePaymentValidationResult(receivablePaymentValidationResult));
            }

            if (await GetReceivablesAreOverpaidAsync())
            {
                receivablePaymentValidation.AddFailedValidation(new ReceivablePaymentValidationResult(ValidationResultType.Error, ReceivablePaymentValidationFailure.ReceivablesCannotBeOverpaid));
            }

            return receivablePaymentValidation;
        }

        /// <summary>
        /// Returns true only when the user's configuration does not allow overpayment and the
        /// balance is above zero. When overpayment is allowed, the balance is never computed.
        /// </summary>
        private async Task<bool> GetReceivablesAreOverpaidAsync()
        {
            var result = !await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetReceivableOverpaidIsAllowedAsync();
            if (result)
            {
                result = await GetBalanceAsync() > decimal.Zero;
            }

            return result;
        }

        /// <summary>
        /// The balance is the movement total minus (open receivables minus the credits' open
        /// amounts). With 250 open in receivables, 100 in credits and 200 in movements, the balance
        /// is 200 - 150 = 50, which is positive and therefore an overpayment. Movement sums come
        /// from the local dictionary through each wrapper's GetSumAsync.
        /// </summary>
        private async Task<decimal> GetBalanceAsync()
        {
            decimal paymentItemsSum = new decimal();
            paymentItemsSum += CalculateReceivablesTotalAmount();
            paymentItemsSum -= _credits.Sum(x => x.Value.SumOverall - x.Value.SumPaid);

            decimal cashDeskSum = new decimal();

            foreach (KeyValuePair <int, EditableReceivableCashMovement> valuePair in _receivableCashMovements)
            {
                cashDeskSum += await valuePair.Value.GetSumAsync();
            }

            return cashDeskSum - paymentItemsSum;
        }

        #region Receivable list

        /// <summary>
        /// Receivables returned by the last listing, keyed by InternalId; null until the first
        /// listing. ToDictionary throws if a listing repeats an id.
        /// </summary>
        private Dictionary <int, Receivable> _currentReceivables;
        /// <summary>
        /// Same role as _currentReceivables, for credits.
        /// </summary>
        private Dictionary <int, Credit> _currentCredits;

        /// <summary>
        /// For a first call with a narrower filter, the full list is fetched first as a baseline,
        /// so items left out by the filter are then hidden. Baseline {1,2,3} with a filtered result
        /// of {1,3} hides 2, and a later All listing of {1,2,3} shows 2 again.
        /// </summary>
        public async Task<ReceivableCollectionPresenter> GetAvailableReceivablesAsync(ReceivableFilter receivableFilter)
        {
            if (_currentReceivables == null && receivableFilter.Relation != ReceivableRelation.All)
            {
                await InitCurrentReceivables();
            }

            SetFilter(receivableFilter, _receivableListRepository.Customer);

            var receivables = await _receivableListRepository.GetReceivableCollectionAsync(receivableFilter);

            if (_currentReceivables == null)
            {
                _currentReceivables = receivables.ToDictionary(x => x.InternalId);
            }
            else
            {
                await UpdateReceivablesIsSelectedAsync(receivables);
            }

            return receivables;
        }

        /// <summary>
        /// Same flow as GetAvailableReceivablesAsync, applied to credits and _currentCredits.
        /// </summary>
        public async Task<CreditCollectionPresenter> GetAvailableCreditsAsync(ReceivableFilter receivableFilter)
        {
            if (_currentCredits == null && receivableFilter.Relation != ReceivableRelation.All)
            {
                await InitCurrentCredits();
            }

            SetFilter(receivableFilter, _receivableListRepository.Customer);

            var credits = await _receivableListRepository.GetCreditCollectionAsync(receivableFilter);

            if (_currentCredits == null)
            {
                _currentCredits = credits.ToDictionary(x => x.InternalId);
            }
            else
            {
                await UpdateCreditsIsSelectedAsync(credits);
            }

            return credits;
        }

        /// <summary>
        /// Maps the filter relation to display type data on the business payment before the list is
        /// fetched. For Customer, it uses CustomerReceivables when the filter customer is the
        /// current customer and SoldTo otherwise; an unmapped relation throws InvalidDataException.
        /// </summary>
        private void SetFilter(ReceivableFilter receivableFilter, Customer currentCustomer)
        {
            ReceivableDisplayTypeData displayTypeData;
            switch (receivableFilter.Relation)
            {
            case ReceivableRelation.All:
                displayTypeData = new ReceivableDisplayTypeData(null, ReceivableDisplayType.All);
                break;

            case ReceivableRelation.Customer:
                displayTypeData = new ReceivableDisplayTypeData(
                    receivableFilter.Customer != null ? receivableFilter.Customer.BlCustomer : null,
                    IsCurrentCustomer(receivableFilter.Customer, currentCustomer) ? ReceivableDisplayType.CustomerReceivables : ReceivableDisplayType.SoldTo);

                break;

            case ReceivableRelation.CustomerOrPayer:
                displayTypeData = new ReceivableDisplayTypeData(null, ReceivableDisplayType.CustomerIsPayer);
                break;

            case ReceivableRelation.DefaultPayer:
                displayTypeData = new ReceivableDisplayTypeData(null, ReceivableDisplayType.CustomerDefaultPayer);
                break;

            default:
                throw new System.IO.InvalidDataException("ReceivableFilter");
            }

            _editableReceivablePayment.DisplayTypeData = displayTypeData;
        }

        /// <summary>
        /// False when either customer is null; otherwise compares CustomerInternalId.
        /// </summary>
        private bool IsCurrentCustomer(Customer customer, Customer currentCustomer)
        {
            return currentCustomer != null && (customer != null && customer.CustomerInternalId == currentCustomer.CustomerInternalId);
        }

        /// <summary>
        /// Fetches the full list without changing the business object's display type and uses it as
        /// the visibility baseline.
        /// </summary>
        private async Task InitCurrentReceivables()
        {
            var initList = await _receivableListRepository.GetReceivableCollectionAsync(new ReceivableFilter(null, ReceivableRelation.All));
            _currentReceivables = initList.ToDictionary(x => x.InternalId);
        }

        /// <summary>
        /// Credit counterpart of InitCurrentReceivables.
        /// </summary>
        private async Task InitCurrentCredits()
        {
            var initList = await _receivableListRepository.GetCreditCollectionAsync(new ReceivableFilter(null, ReceivableRelation.All));
            _currentCredits = initList.ToDictionary(x => x.InternalId);
        }

        /// <summary>
        /// Makes visible each open item that is new in this listing and hides each one that dropped
        /// out since the previous listing, each change in its own scheduled step. The new listing
        /// then becomes the baseline.
        /// </summary>
        private async Task UpdateReceivablesIsSelectedAsync(ReceivableCollectionPresenter receivables)
        {
            var newCurrentReceivables = receivables.ToDictionary(x => x.InternalId);

            foreach (KeyValuePair <int, Receivable> newCurrentReceivable in newCurrentReceivables)
            {
                if (!_currentReceivables.ContainsKey(newCurrentReceivable.Key))
                {
                    await CustomTaskScheduler.Schedule(
                        () =>
                    {
                        _editableReceivablePayment.SetIsOpenItemVisible(true, newCurrentReceivable.Value.BlOpenItem);
                    });
                }
            }

            foreach (KeyValuePair <int, Receivable> currentReceivable in _currentReceivables)
            {
                if (!newCurrentReceivables.ContainsKey(currentReceivable.Key))
                {
                    await CustomTaskScheduler.Schedule(
                        () =>
                    {
                        _editableReceivablePayment.SetIsOpenItemVisible(false, currentReceivable.Value.BlOpenItem);
                    });
                }
            }

            _currentReceivables = newCurrentReceivables;
        }

        /// <summary>
        /// Credit counterpart of UpdateReceivablesIsSelectedAsync, diffing against _currentCredits.
        /// </summary>
        private async Task UpdateCreditsIsSelectedAsync(CreditCollectionPresenter credits)
        {
            var newCurrentCredits = credits.ToDictionary(x => x.InternalId);

            foreach (KeyValuePair <int, Credit> newCurrentCredit in newCurrentCredits)
            {
                if (!_currentCredits.ContainsKey(newCurrentCredit.Key))
                {
                    await CustomTaskScheduler.Schedule(
                        () =>
                    {
                        _editableReceivablePayment.SetIsOpenItemVisible(true, newCurrentCredit.Value.BlOpenItem);
                    });
                }
            }

            foreach (KeyValuePair <int, Credit> currentCredit in _currentCredits)
            {
                if (!newCurrentCredits.ContainsKey(currentCredit.Key))
                {
                    await CustomTaskScheduler.Schedule(
                        () =>
                    {
                        _editableReceivablePayment.SetIsOpenItemVisible(false, currentCredit.Value.BlOpenItem);
                    });
                }
            }

            _currentCredits = newCurrentCredits;
        }
        #endregion
    }
}
