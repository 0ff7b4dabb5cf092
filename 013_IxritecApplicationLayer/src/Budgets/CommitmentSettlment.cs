/*
 * Wraps a business-layer commitment settlement so that a caller can enter the settled amount, a
 * note and a photo and then complete it. SettleAsync validates first. It then runs the
 * business-layer Settle through CustomTaskScheduler for the session's current user and waits for
 * the BlobUploader to synchronize. Finally it passes the new SettledCommitment to the optional
 * callback. SetPhotoAsync queues uploads on the same uploader, so a photo set before settling is
 * synchronized during SettleAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Users;
using Ixritec.NetworkStorageHashing;

namespace Ixritec.ApplicationLayer.Budgets
{
    public class CommitmentSettlment
    {
        #region [Members]

        private readonly Ixritec.BusinessLayer.Budgets.CommitmentSettlment _commitmentSettlment;
        /// <summary>
        /// Optional; when it is null, SettleAsync skips the notification.
        /// </summary>
        private readonly Func<SettledCommitment, Task> _settledCommitmentCreated;
        private Budget _budget;
        private User _user;
        private FinalOrder _finalOrder;
        private Customer _customer;

        /// <summary>
        /// One uploader per instance, created in the constructor and shared by SetPhotoAsync and
        /// SettleAsync.
        /// </summary>
        private readonly BlobUploader _blobUploader;

        #endregion

        #region [Events]
        #endregion

        #region [Properties]

        public Budget Budget
        {
            get { return _budget; }
        }

        public User CommitingUser
        {
            get { return _user; }
        }

        public FinalOrder Order
        {
            get { return _finalOrder; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Amount
        {
            get { return _commitmentSettlment.Amount; }
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? SettledAmount
        {
            get { return _commitmentSettlment.SettledAmount; }
            // Writes straight through to the business object; nothing is checked until
            // ValidateAsync runs.
            set { _commitmentSettlment.SettledAmount = value; }
        }

        public int OrderInternalId
        {
            get { return _commitmentSettlment.OrderInternalId; }
        }

        public string Note
        {
            get { return _commitmentSettlment.Note; }
            set { _commitmentSettlment.Note = value; }
        }

        public DateTime CommitedDate
        {
            get { return _commitmentSettlment.CommitedDate; }
        }

        #endregion

        #region [Ctors]

        private CommitmentSettlment(BusinessLayer.Budgets.CommitmentSettlment commitmentSettlment, Func<SettledCommitment, Task> settledCommitmentCreated)
        {
            _commitmentSettlment = commitmentSettlment;
            _settledCommitmentCreated = settledCommitmentCreated;
            _blobUploader = new BlobUploader();
        }

        #endregion

        #region [Interface implementations]
        #endregion

        #region [Base overrides]
        #endregion

        #region [Public methods]

        /// <summary>
        /// Contains no await, so it completes synchronously. A null amount gives
        /// SettledAmountIsEmpty. An amount above Amount, such as 120 against 100, gives
        /// SettledAmountGreaterThanCommitedAmount, and an amount equal to Amount passes.
        /// </summary>
        public async Task<CommitmentSettlementValidation> ValidateAsync()
        {
            var failedValidations = new List<ValidationItem<CommitmentSettlementValidationFailure>>();

            if (SettledAmount == null)
            {
                failedValidations.Add(new ValidationItem<CommitmentSettlementValidationFailure>()
                {
                    Type = ValidationResultType.Error,
                    Identification = CommitmentSettlementValidationFailure.SettledAmountIsEmpty
                });
            }
            else
            {
                if (SettledAmount > Amount)
                {
                    failedValidations.Add(new ValidationItem<CommitmentSettlementValidationFailure>()
                    {
                        Type = ValidationResultType.Error,
                        Identification =
                            CommitmentSettlementValidationFailure.SettledAmountGreaterThanCommitedAmount
                    });
                }
            }

            return new CommitmentSettlementValidation(failedValidations);
        }

        /// <summary>
        /// Validates the underlying object and stores it in application storage.
        /// </summary>
        public async Task<SettledCommitment> SettleAsync()
        {
            // Validation runs again here, so an invalid settlement throws
            // InvalidOperationException before any business-layer change.
            if (!(await ValidateAsync()).Result)
            {
                throw new InvalidOperationException("Validations failed.");
            }

            SettledCommitment retVal = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The settling user is the session's current user, not CommitingUser, and the
                // customer kept by Create is passed to the result.
                retVal = SettledCommitment.Create(_commitmentSettlment.Settle(ApplicationSessionContext.Instance.CurrentUser.BlUser), this._customer);
            });

            // Runs after the settlement. If synchronization throws, the settlement stands and the
            // callback is not invoked.
            await _blobUploader.BackgroundSynchronizationAsync();

            // This could perhaps be done in the Commitment Settlement Bl layer, but callback is preffered to avoid heavy/redundant use of linq in db queries.
            if (_settledCommitmentCreated != null)
            {
                // Awaited, so the callback finishes before SettleAsync returns.
                await _settledCommitmentCreated(retVal);
            }

            return retVal;
        }

        public async Task<BlobFile> GetPhotoAsync()
        {
            return await BlobFile.LoadExistingFileAsync(_commitmentSettlment.PhotoName, true);
        }

        public async Task<BlobFile> SetPhotoAsync(StandardizedPhoto photo)
        {
            BlobFile photoFile = null;

            var currentPhotoFile = await GetPhotoAsync();
            // The stored photo is wrapped so that the new one can be compared with it.
            var currentPhoto = currentPhotoFile != null ? new StandardizedPhoto(currentPhotoFile.Data) : null;

            // Only a non-empty photo that differs from the stored one is uploaded and recorded in
            // PhotoName. An equal photo keeps PhotoName but returns null, and a null or empty
            // photo clears PhotoName.
            if (photo != null && photo.HasData() && !photo.Equals(currentPhoto))
            {
                photoFile = await BlobFile.CreateNewPhotoAsync(_blobUploader, photo,
                    StandardizedPhotoResizingType.HighDefinition, "jpeg", NetworkStorageHash.ObjectType.Photo, true);
                _commitmentSettlment.PhotoName = photoFile.Name;
            }
            else if (photo == null || !photo.HasData())
            {
                photoFile = null;
                _commitmentSettlment.PhotoName = null;
            }

            return photoFile;
        }

        #endregion

        #region [Private methods]
        #endregion

        #region [Static members]

        [SchedulerInvocationRequired]
        internal static CommitmentSettlment Create(BusinessLayer.Budgets.CommitmentSettlment commitmentSettlment, Customer customer, Func<SettledCommitment, Task> settledCommitmentCreated)
        {
            // The budget, user and order are wrapped only when present; the customer is kept for
            // SettleAsync.
            return new CommitmentSettlment(commitmentSettlment, settledCommitmentCreated)
            {
                _budget = commitmentSettlment.Budget == null ? null : Budget.Create(commitmentSettlment.Budget),
                _user = commitmentSettlment.CommitingUser == null ? null : new User(commitmentSettlment.CommitingUser),
                _customer = customer,

                _finalOrder = commitmentSettlment.Order == null
                ? null
                : new FinalOrder(commitmentSettlment.Order, null, null)
            };
        }

        #endregion
    }
}
