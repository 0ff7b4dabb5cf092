/*
 * Presents one historical receivable payment to the application layer. Scalar properties read
 * straight from the wrapped business object. Each async method does its business-layer work
 * (loading items or movements, cancelling, validating, printing) inside a lambda awaited through
 * the custom scheduler. It stores the results in captured locals and wraps them after the await.
 * Cancellation can report back through an optional callback supplied at construction, and
 * CanCancelPaymentAsync gathers session-level and business-layer reasons into one validation
 * object.
 */
using System.Linq;
using AyncSupport = Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Core.Attributes;
    using Core.Presenters;
    using Customers;
    using Infrastructure;
    using Infrastructure.Printing;
    using PrintTemplates;
    using Users;
    using BlReceivablePayments = BusinessLayer.ReceivablePayments;
    using BlPrintTemplates = BusinessLayer.PrintTemplates;

    public class HistoricalReceivablePayment
    {
        #region Fields

        private readonly BlReceivablePayments.HistoricalReceivablePayment _historicalReceivablePayment;
        /// <summary>
        /// Null when the one-argument constructor is used; otherwise CancelAsync passes this
        /// instance to it once the cancel work has been awaited.
        /// </summary>
        private readonly Action<HistoricalReceivablePayment> _cancelledAction;
        #endregion

        #region Constructors

        internal HistoricalReceivablePayment(BlReceivablePayments.HistoricalReceivablePayment historicalReceivablePayment)
        {
            _historicalReceivablePayment = historicalReceivablePayment; 
        }

        /// <summary>
        /// Chains to the first constructor, so the wrapped object is set before the callback is
        /// stored.
        /// </summary>
        internal HistoricalReceivablePayment(BlReceivablePayments.HistoricalReceivablePayment historicalPayment, Action<HistoricalReceivablePayment> cancelledAction) : this(historicalPayment)
        {
            _cancelledAction = cancelledAction; 
        }

        #endregion

        #region Methods

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Sum => _historicalReceivablePayment.Sum;

        public DateTime PaymentDate => _historicalReceivablePayment.PaymentDate;

        public DateTime? CanceledDate => _historicalReceivablePayment.CanceledDate; 

        public string CancelationNumber => _historicalReceivablePayment.CancelationNumber; 

        public bool Printed => _historicalReceivablePayment.Printed; 

        public string Id => _historicalReceivablePayment.Id;

        /// <summary>
        /// Converted by numeric value, so both ReceivablePaymentStatus enums must keep matching
        /// underlying numbers.
        /// </summary>
        public ReceivablePaymentStatus Status => (Ixritec.ApplicationLayer.ReceivablePayments.ReceivablePaymentStatus)_historicalReceivablePayment.Status;

        /// <summary>
        /// Loads all items, finds the one for openItem.InternalId and returns its absolute Sum, so
        /// a stored -120.50 is reported as 120.50. With no matching item the result stays 0.
        /// openItem must not be null, because its id is read inside the scheduled work.
        /// </summary>
        public async Task<decimal> GetPaidSumAsync(OpenItemBase openItem)
        {
            var result = 0m;

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                BlReceivablePayments.HistoricalReceivablePaymentItemCollection historicalReceivablePaymentItemCollection = _historicalReceivablePayment.ReceivablePaymentItems;
                // Every method that reads items or movements calls LoadItems itself before using
                // them, so none relies on a load done by another method.
                historicalReceivablePaymentItemCollection.LoadItems();

                BlReceivablePayments.HistoricalReceivablePaymentItem historicalReceivablePaymentItem = historicalReceivablePaymentItemCollection.GetPaymentItem(openItem.InternalId);

                if (historicalReceivablePaymentItem != null)
                {
                    result = Math.Abs(historicalReceivablePaymentItem.Sum);
                }
            });
            return result;
        }

        /// <summary>
        /// Builds the wrapped movements and their total in a single pass, so the presenter's Sum
        /// covers exactly the listed movements. Create throws for a cash desk type other than Cash
        /// or Document, so one such movement stops the loop.
        /// </summary>
        public async Task<HistoricalCashMovementCollectionPresenter> GetHistoricalCashMovementCollectionAsync()
        {
            var historicalCashMovements = new List<HistoricalCashMovement>();
            var sum = 0m;

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                BlReceivablePayments.HistoricalCashMovementCollection historicalCashMovementCollection = _historicalReceivablePayment.CashMovements;
                historicalCashMovementCollection.LoadItems();

                foreach (BlReceivablePayments.HistoricalCashMovement historicalCashMovement in historicalCashMovementCollection)
                {
                    historicalCashMovements.Add(HistoricalCashMovement.Create(historicalCashMovement));
                    sum += historicalCashMovement.Sum;
                }
            });

            return new HistoricalCashMovementCollectionPresenter(historicalCashMovements, sum);
        }

        /// <summary>
        /// Loads only the items whose open item is a Credit, copies them to a list and captures the
        /// payment's customer. The presenter then splits these items by sign.
        /// </summary>
        public async Task<HistoricalCreditReceivablePaymentItemCollectionPresenter> GetHistoricalCreditPaymentItemCollectionAsync()
        {
            BusinessLayer.Customers.Customer paymentCustomer = null;
            // Replaced inside the scheduled work; the initial empty list only keeps the variable
            // non-null before the await.
            var paymentItems = new List<BlReceivablePayments.HistoricalReceivablePaymentItem>();

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                BlReceivablePayments.HistoricalReceivablePaymentItemCollection receivablePaymentItemCollection = _historicalReceivablePayment.ReceivablePaymentItems;
                var filter = new BlReceivablePayments.HistoricalReceivablePaymentItemCollectionFilterBuilder();
                filter.FilterPaymentItemsWhereOpenItemIs(BlReceivablePayments.OpenItemType.Credit);
                receivablePaymentItemCollection.LoadItems(filter);

                paymentItems = receivablePaymentItemCollection.ToList();
                paymentCustomer = _historicalReceivablePayment.Customer;
            });

            // The Customer wrapper is created after the await, from the business customer read
            // inside the scheduled work, and is shared by all credit items.
            return new HistoricalCreditReceivablePaymentItemCollectionPresenter(paymentItems, new Customer(paymentCustomer));
        }

        /// <summary>
        /// Loads every item without a filter and keeps only those whose open item is a Receivable,
        /// summing just those. For example, receivable items of 80 and 20 plus a credit item of -30
        /// give two entries and a Sum of 100.
        /// </summary>
        public async Task<HistoricalReceivablePaymentItemCollectionPresenter> GetHistoricalReceivablePaymentItemCollectionAsync()
        {
            var historicalReceivablePaymentItems = new List<HistoricalReceivablePaymentItemOfTypeReceivable>();
            var sumReceivables = 0m;

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                BlReceivablePayments.HistoricalReceivablePaymentItemCollection historicalReceivablePaymentItemCollection = _historicalReceivablePayment.ReceivablePaymentItems;
                historicalReceivablePaymentItemCollection.LoadItems();

                foreach (BlReceivablePayments.HistoricalReceivablePaymentItem historicalReceivablePaymentItem in historicalReceivablePaymentItemCollection)
                {
                    if (historicalReceivablePaymentItem.OpenItem.Type == BlReceivablePayments.OpenItemType.Receivable)
                    {
                        sumReceivables += historicalReceivablePaymentItem.Sum;
                        // A new Customer wrapper is created for each item, unlike the credit
                        // presenter, which shares one.
                        historicalReceivablePaymentItems.Add(new HistoricalReceivablePaymentItemOfTypeReceivable(historicalReceivablePaymentItem, new Customer(_historicalReceivablePayment.Customer)));
                    }
                }
            });

            return new HistoricalReceivablePaymentItemCollectionPresenter(historicalReceivablePaymentItems, sumReceivables);
        }

        /// <summary>
        /// Collects the distinct cash desks used by the payment's movements, keyed by
        /// CashDeskInternalId. Movements on desks 1, 2 and 1 give two desks, and the first movement
        /// seen for each id supplies the wrapper. A movement without a cash desk throws here.
        /// </summary>
        public async Task<CollectionPresenter<CashDesk>> GetCashDeskCollectionAsync()
        {
            var cashDesks = new Dictionary<int, CashDesk>();

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                BlReceivablePayments.HistoricalCashMovementCollection historicalCashMovementCollection = _historicalReceivablePayment.CashMovements;
                historicalCashMovementCollection.LoadItems();

                foreach (BlReceivablePayments.HistoricalCashMovement historicalCashMovement in historicalCashMovementCollection)
                {
                    if (!cashDesks.ContainsKey(historicalCashMovement.CashDesk.CashDeskInternalId))
                    {
                        cashDesks.Add(historicalCashMovement.CashDesk.CashDeskInternalId, CashDesk.Create(historicalCashMovement.CashDesk));
                    }
                }
            });

            // The order of Dictionary.Values is not part of its contract, so the order of the
            // desks is not defined.
            return new CollectionPresenter<CashDesk>(cashDesks.Values.ToList());
        }

        /// <summary>
        /// The current user is read from the session before scheduling, and the business Cancel
        /// runs with that user's BlUser inside the scheduled work. The callback, when one was
        /// supplied, runs after the await and receives this instance.
        /// </summary>
        public async Task CancelAsync()
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;
            await AyncSupport.CustomTaskScheduler.Schedule(() => _historicalReceivablePayment.Cancel(user.BlUser));
            if (_cancelledAction != null)
            {
                _cancelledAction(this);
            }
        }
        /// <summary>
        /// Returns every failure it finds rather than stopping at the first: the session checks
        /// come first, then the business-layer check. The business-layer check runs even when a
        /// session check has already failed, so a missing trip plus a cash desk shortfall yields
        /// both NoRunningTrip and NotEnoughInCashDesk.
        /// </summary>
        public async Task<ReceivablePaymentCancelValidation> CanCancelPaymentAsync()
        {
            var cancelValidation = new ReceivablePaymentCancelValidation();

            var sessionContext = ApplicationSessionContext.Instance;

            if (sessionContext.CurrentTrip == null)
            {
                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.NoRunningTrip);
            }

            // The outside-visit permission is asked for only when no customer activity is open;
            // during a visit it is not consulted.
            if (sessionContext.CurrentCustomerActivity == null)
            {
                if (!await ApplicationSessionContext.Instance.CurrentUser.Configuration.GetCanPayAndCancelReceivablePaymentOutsideVisitAsync())
                {
                    cancelValidation.Add(ReceivablePaymentCancelValidationFailure.CanNotCancelOutsideVisit);
                }
            }

            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var validationResult = _historicalReceivablePayment.CheckIfIsCancelable(sessionContext.CurrentUser.BlUser);

                // Only failures of type Error are mapped, each to the application-layer member of
                // the same name. Non-error failures, and identifications not listed in the switch,
                // are dropped.
                if (!validationResult.Result)
                {
                    foreach (var item in validationResult.FailedValidations.Where(x => x.Type.Equals(BusinessLayer.Infrastructure.ValidationResultType.Error)))
                    {
                        switch (item.Identification)
                        {
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.NotCreated:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.NotCreated);
                                break;
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.PaymentItemSumNotEqualPaymentSum:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.PaymentItemSumNotEqualPaymentSum);
                                break;
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.ReceivablePaymentItemCountNotEqualReceivablesCount:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.ReceivablePaymentItemCountNotEqualReceivablesCount);
                                break;
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.NotBelongingToCurrentUser:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.NotBelongingToCurrentUser);
                                break;
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.CreditHasAlreadyBeenUsed:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.CreditHasAlreadyBeenUsed);
                                break;
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.ExceededDateToCancellation:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.ExceededDateToCancellation);
                                break;
                            case BlReceivablePayments.ReceivablePaymentCancelValidationFailure.NotEnoughInCashDesk:
                                cancelValidation.Add(ReceivablePaymentCancelValidationFailure.NotEnoughInCashDesk);
                                break;
                        }
                    }

                }
            });

            return cancelValidation;
        }

        /// <summary>
        /// Builds the filter before scheduling: receivable-payment templates in the formats the
        /// session supports. The templates are then loaded inside the scheduled work.
        /// </summary>
        public async Task<Core.Presenters.CollectionPresenter<PrintTemplates.ReceivablePaymentPrintTemplate>> GetAvailablePrintTemplates()
        {
            var plainPrintTemplates = new List<PrintTemplates.ReceivablePaymentPrintTemplate>();

            var filter = new BlPrintTemplates.PrintTemplateCollectionFilterBuilder();
            filter.FilterReceivablePaymentPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);
                
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                var printTemplateCollection = new BlPrintTemplates.PrintTemplateCollection();
                printTemplateCollection.LoadItems(filter);

                foreach (BlPrintTemplates.PrintTemplate item in printTemplateCollection)
                {
                    // Each loaded template is cast to the receivable-payment subtype, so the
                    // filter must return only those; any other type throws InvalidCastException.
                    plainPrintTemplates.Add(new PrintTemplates.ReceivablePaymentPrintTemplate((BlPrintTemplates.ReceivablePaymentPrintTemplate)item));
                }
            });

            return new Core.Presenters.CollectionPresenter<PrintTemplates.ReceivablePaymentPrintTemplate>(plainPrintTemplates);
        }

        /// <summary>
        /// Exceptions from the business Print call are caught inside the scheduled lambda and
        /// rethrown after the await, so the caller receives the print failure from this method. A
        /// null business print file gives a null result.
        /// </summary>
        public async Task<PrintFile> PrintAsync(PrintTemplates.ReceivablePaymentPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;
            Exception exception = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                try
                {
                    printFile = _historicalReceivablePayment.Print(printTemplate.BlReceivablePaymentPrintTemplate, (Ixritec.BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                }
                catch (Exception e)
                {
                    exception = e;
                }
            });

            if (exception != null)
            {
                throw exception;
            }

            PrintFile result = null;

            if (printFile != null)
            {
                result = new PrintFile(printFile);
            } return result;
        }

        /// <summary>
        /// Null when the payment has no customer.
        /// </summary>
        public async Task<Customer> GetCustomerAsync()
        {
            Customer result = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalReceivablePayment.Customer != null)
                {
                    result = new Customer(_historicalReceivablePayment.Customer);
                }
            });
            return result;
        }

        /// <summary>
        /// Null when the payment has no user.
        /// </summary>
        public async Task<User> GetUserAsync()
        {
            User result = null;
            await AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_historicalReceivablePayment.User != null)
                {
                    result = new User(_historicalReceivablePayment.User);
                }
            });
            return result;
        }

        #endregion
    }
}
