/*
 * Editable receivable cash movements come in a cash kind and a document kind, each wrapping a
 * business-layer movement that is read and written inside CustomTaskScheduler.Schedule. Each field
 * setter writes only when the value differs, re-validates in the same scheduled step through
 * RefreshValidationStatus, and then awaits the header-refresh callback; for Sum the optional
 * paid-sum callback runs last. The base class keeps the last validation result and compares each
 * new one with it. From that comparison it decides whether to post ValidationStatusChanged,
 * FailedValidationsChanged or neither to the UI context. The document kind also stores a photo as
 * a blob whose name lives on the business object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    #region data objects

    /// <summary>
    /// As a struct with auto-properties, a default instance has Sum 0 and a null Note and CashDesk,
    /// and copies are independent; its Sum allows 14 digits, fewer than the 17 on
    /// EditableCashMovement.Sum.
    /// </summary>
    public struct EditableReceivableCashMovementDataOfTypeCash
    {
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Sum { get; set; }
        public string Note { get; set; }
        public CashDeskOfTypeCash CashDesk { get; set; }
    }

    /// <summary>
    /// The length limits on DocumentNumber (34) and EmittingEntity (128) are attributes only;
    /// nothing in this file enforces them.
    /// </summary>
    public struct EditableReceivableCashMovementDataOfTypeDocument
    {
        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal Sum { get; set; }
        public string Note { get; set; }
        public CashDeskOfTypeCheque CashDesk { get; set; }
        [System.ComponentModel.DataAnnotations.StringLength(34)]
        public string DocumentNumber { get; set; }
        public DateTime? DocumentDate { get; set; }
        [System.ComponentModel.DataAnnotations.StringLength(128)]
        public string EmittingEntity { get; set; }
        public StandardizedPhoto DocumentPhoto { get; set; }
    }

    #endregion

    #region base

    public abstract class EditableReceivableCashMovement
    {
        /// <summary>
        /// Fixed at construction; the cash-kind branch of Equals compares its InternalId.
        /// </summary>
        private readonly CashDesk _cashDesk;
        private readonly IReceivableCashMovement _receivableCashMovement;
        /// <summary>
        /// Every setter that changes a value awaits this delegate without a null check, so each
        /// subclass must receive a non-null delegate.
        /// </summary>
        protected readonly Func<Task> _refreshHeaderValidation;
        private ReceivablePaymentValidation _editableReceivableCashMovementValidationResult = null;
        /// <summary>
        /// This holds the last validation result seen and stays null until RefreshValidationStatus
        /// or GetValidationStatusAsync first runs. RefreshValidationStatus uses it as the baseline
        /// when deciding which events to raise.
        /// </summary>
        private ReceivableCashMovementValidation _receivableCashMovementValidation = null;

        internal abstract EditableReceivableCashMovementType Type { get; }

        public abstract Task<decimal> GetSumAsync();
        public abstract Task SetSumAsync(decimal sum);
        public abstract Task<string> GetNoteAsync();
        public abstract Task SetNoteAsync(string note);

        internal EditableReceivableCashMovement(
            CashDesk cashDesk,
            IReceivableCashMovement receivableCashMovement,
            Func<Task> refreshHeaderValidation)
        {
            _cashDesk = cashDesk;
            _receivableCashMovement = receivableCashMovement;
            _refreshHeaderValidation = refreshHeaderValidation;
        }

        public event EventHandler<ValidationStatus> ValidationStatusChanged;
        public event EventHandler FailedValidationsChanged;

        public CashDesk CashDesk
        {
            get { return _cashDesk; }
        }

        internal IReceivableCashMovement EditableReceivableCashMovementBl
        {
            get { return _receivableCashMovement; }
        }

        /// <summary>
        /// Maps a result to three levels: null or no failures gives IsValid, any Error-typed
        /// failure gives OneOrMoreErrorValidationsFailed, and failures with no Error among them
        /// give FailedOnlyWarningValidations. For example, one Error plus one non-error entry maps
        /// to the error level, while a single non-error entry maps to the warning-only level.
        /// </summary>
        private ValidationStatus ValidationResultToValidationStatus(BusinessLayer.ReceivablePayments.ReceivableCashMovementValidation cashMovementValidation)
        {
            ValidationStatus r = ValidationStatus.IsValid;

            if (cashMovementValidation != null)
            {
                if (cashMovementValidation.FailedValidations.Any(x => x.Type == ValidationResultType.Error))
                {
                    r = ValidationStatus.OneOrMoreErrorValidationsFailed;
                }
                else if (cashMovementValidation.FailedValidations.Any())
                {
                    r = ValidationStatus.FailedOnlyWarningValidations;
                }
            }

            return r;
        }

        internal void RefreshValidationStatus()
        {
            // The setters call this from inside their scheduled delegates, so validation runs in
            // the same step as the write it follows.
            ReceivableCashMovementValidation cashMovementValidation = _receivableCashMovement.Validate();

            // When there is no earlier result or the level changes, both events fire; at an
            // unchanged level, only a different failure list raises FailedValidationsChanged.
            if (_receivableCashMovementValidation == null || ValidationResultToValidationStatus(_receivableCashMovementValidation) != ValidationResultToValidationStatus(cashMovementValidation))
            {
                OnRaiseValidationStatusChangedEvent(ValidationResultToValidationStatus(cashMovementValidation));
                OnRaiseFailedValidationsChangedEvent();
            }
            else if (FailedValidationsResultWasChanged(cashMovementValidation))
            {
                OnRaiseFailedValidationsChangedEvent();
            }

            // Storing the result after the comparisons lets them see the previous result; storing
            // it first would make every comparison equal and suppress every event.
            _receivableCashMovementValidation = cashMovementValidation;
        }

        /// <summary>
        /// Different counts mean changed and two zero counts mean unchanged; equal non-zero counts
        /// fall through to a set comparison.
        /// </summary>
        private bool FailedValidationsResultWasChanged(BusinessLayer.ReceivablePayments.ReceivableCashMovementValidation receivableCashMovementValidation)
        {
            bool result = false;
            int _failedValidationsCount = 0;
            int validationResultFailedValidationsCount = 0;
            if (_receivableCashMovementValidation != null)
            {
                _failedValidationsCount = _receivableCashMovementValidation.FailedValidations.Count();
            }
            if (receivableCashMovementValidation != null)
            {
                validationResultFailedValidationsCount = receivableCashMovementValidation.FailedValidations.Count();
            }

            // Each side becomes a set of wrapped results, and the new set is removed from the old
            // one; anything left over means a failure was replaced. For example, old {A, B} and
            // new {A, C} leave {B}, giving true, while old {A, B} and new {B, A} leave nothing.
            // Membership depends on how ReceivableCashMovementValidationResult defines equality.
            if (_failedValidationsCount == validationResultFailedValidationsCount && _failedValidationsCount > 0)
            {
                if (_receivableCashMovementValidation != null && receivableCashMovementValidation != null)
                {
                    HashSet<ReceivableCashMovementValidationResult> current = new HashSet<ReceivableCashMovementValidationResult>();
                    HashSet<ReceivableCashMovementValidationResult> @new = new HashSet<ReceivableCashMovementValidationResult>();

                    foreach (var fv in _receivableCashMovementValidation.FailedValidations)
                    {
                        current.Add(new ReceivableCashMovementValidationResult(fv));
                    }

                    foreach (var fv in receivableCashMovementValidation.FailedValidations)
                    {
                        @new.Add(new ReceivableCashMovementValidationResult(fv));
                    }
                    
                    current.ExceptWith(@new);

                    if (current.Count > 0)
                    {
                        result = true;
                    }
                }
            }
            else if(_failedValidationsCount != validationResultFailedValidationsCount)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Built from the stored result, not a fresh validation, so it reflects the last refresh;
        /// before any validation it returns an empty collection.
        /// </summary>
        public CollectionPresenter<ReceivableCashMovementValidationResult> GetFailedValidations()
        {
            List<ReceivableCashMovementValidationResult> validationResults = new List<ReceivableCashMovementValidationResult>();
            if (_receivableCashMovementValidation != null)
            {
                foreach(var failedResult in _receivableCashMovementValidation.FailedValidations)
                {
                    validationResults.Add(new ReceivableCashMovementValidationResult(failedResult));
                }
            }
            return new CollectionPresenter<ReceivableCashMovementValidationResult>(validationResults);
        }

        /// <summary>
        /// Overwrites the stored result without raising any event, so a later
        /// RefreshValidationStatus compares against this result.
        /// </summary>
        public async Task<ValidationStatus> GetValidationStatusAsync()
        {
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        _receivableCashMovementValidation = _receivableCashMovement.Validate();
                    });
            return ValidationResultToValidationStatus(_receivableCashMovementValidation);
        }

        protected virtual void OnRaiseValidationStatusChangedEvent(ValidationStatus validationStatus)
        {
            // Copying the handler to a local fixes the subscriber list at this moment; the call
            // itself happens later, when the UI context runs the posted action.
            var handler = ValidationStatusChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () =>
                    {
                        handler(this, validationStatus);
                    });
            }
        }

        protected virtual void OnRaiseFailedValidationsChangedEvent()
        {
            var handler = FailedValidationsChanged;
            if (handler != null)
            {
                ApplicationSessionContext.Instance.PostInUiContext(
                    () =>
                    {
                        handler(this, EventArgs.Empty);
                    });
            }
        }

        /// <summary>
        /// Only the argument's kind is inspected. A cash movement is equal when both cash desks
        /// share an InternalId. A document movement is compared through GetHashCode values. Any
        /// other object, including null, gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            bool result = false;
            EditableReceivableCashMovement editableReceivableCashMovement = obj as EditableReceivableCashMovement;
            if (editableReceivableCashMovement != null)
            {
                if (editableReceivableCashMovement is EditableReceivableCashMovementOfTypeCash)
                {
                    result = this.CashDesk.InternalId == editableReceivableCashMovement.CashDesk.InternalId;
                }
                else if (editableReceivableCashMovement is EditableReceivableCashMovementOfTypeDocument)
                {
                    result = this.GetHashCode() == editableReceivableCashMovement.GetHashCode();
                }
            }
            return result;
        }
    }

    public class EditableReceivableCashMovementOfTypeCash : EditableReceivableCashMovement
    {
        private readonly BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeCash _editableReceivableCashMovementOfTypeCash;
        /// <summary>
        /// Optional: SetSumAsync checks it for null before awaiting it, unlike the header-refresh
        /// delegate.
        /// </summary>
        private readonly Func<Task> _updatePaidSum;

        internal EditableReceivableCashMovementOfTypeCash(
            CashDeskOfTypeCash cashDesk,
            BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeCash editableReceivableCashMovement,
            Func<Task> refreshHeaderValidation,
            Func<Task> updatePaidSum)
            : base(cashDesk, editableReceivableCashMovement, refreshHeaderValidation)
        {
            _editableReceivableCashMovementOfTypeCash = editableReceivableCashMovement;
            _updatePaidSum = updatePaidSum;
        }

        internal override EditableReceivableCashMovementType Type
        {
            get { return EditableReceivableCashMovementType.Cash; }
        }

        public override async Task<Decimal> GetSumAsync()
        {
            decimal result = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _editableReceivableCashMovementOfTypeCash.Sum;
            });
            return result;
        }

        public override async Task SetSumAsync(decimal sum)
        {
            bool needFireUpdatePaidSumEvent = false;
            // The comparison reads the business object directly, outside the scheduler; an equal
            // sum skips the write, the validation and both callbacks.
            if (_editableReceivableCashMovementOfTypeCash.Sum != sum)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableReceivableCashMovementOfTypeCash.Sum = sum;

                    RefreshValidationStatus();
                });
                // The header refresh starts only after the scheduled write and validation finish,
                // and the paid-sum callback runs only after the header refresh completes.
                await _refreshHeaderValidation();

                needFireUpdatePaidSumEvent = true;
            }

            if (needFireUpdatePaidSumEvent && _updatePaidSum != null)
            {
                await _updatePaidSum();
            }
        }

        public override async Task<string> GetNoteAsync()
        {
            string note = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                note = _editableReceivableCashMovementOfTypeCash.Note;
            });
            return note;
        }

        public override async Task SetNoteAsync(string note)
        {
            if (_editableReceivableCashMovementOfTypeCash.Note != note)
            {
                await CustomTaskScheduler.Schedule(() =>
                 {
                     _editableReceivableCashMovementOfTypeCash.Note = note;

                     RefreshValidationStatus();
                 });
                await _refreshHeaderValidation();
            }
        }
    }

    public class EditableReceivableCashMovementOfTypeDocument : EditableReceivableCashMovement
    {
        private readonly BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeDocument _editableReceivableCashMovementOfTypeDocument;
        private readonly Func<Task> _updatePaidSum;

        internal EditableReceivableCashMovementOfTypeDocument(
            CashDeskOfTypeCheque cashDesk,
            BusinessLayer.ReceivablePayments.EditableReceivableCashMovementOfTypeDocument editableReceivableCashMovement,
            Func<Task> refreshHeaderValidation,
            Func<Task> updatePaidSum)
            : base(cashDesk, editableReceivableCashMovement, refreshHeaderValidation)
        {
            _editableReceivableCashMovementOfTypeDocument = editableReceivableCashMovement;
            _updatePaidSum = updatePaidSum;
            // Each document movement owns its own uploader; SetDocumentPhotoAsync uses it when it
            // stores a new photo.
            BlobUploader = new Ixritec.ApplicationLayer.Infrastructure.Blobs.BlobUploader();
        }

        internal Ixritec.ApplicationLayer.Infrastructure.Blobs.BlobUploader BlobUploader
        {
            get;
            private set;
        }

        public async Task<DateTime?> GetDocumentDateAsync()
        {
            DateTime? documentDate = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                documentDate = _editableReceivableCashMovementOfTypeDocument.DocumentDate;
            });
            return documentDate;
        }

        public async Task SetDocumentDateAsync(DateTime? documentDate)
        {
            // This and the DocumentNumber and EmittingEntity setters follow the same steps:
            // compare outside the scheduler, then, only on a change, write, revalidate and refresh
            // the header.
            if (_editableReceivableCashMovementOfTypeDocument.DocumentDate != documentDate)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableReceivableCashMovementOfTypeDocument.DocumentDate = documentDate;

                    RefreshValidationStatus();
                });
                await _refreshHeaderValidation();
            }
        }

        public async Task<string> GetDocumentNumberAsync()
        {
            string documentNumber = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                documentNumber = _editableReceivableCashMovementOfTypeDocument.DocumentNumber;
            });
            return documentNumber;
        }

        public async Task SetDocumentNumberAsync(string documentNumber)
        {
            if (_editableReceivableCashMovementOfTypeDocument.DocumentNumber != documentNumber)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableReceivableCashMovementOfTypeDocument.DocumentNumber = documentNumber;

                    RefreshValidationStatus();
                });
                await _refreshHeaderValidation();
            }
        }

        public async Task<string> GetEmittingEntityAsync()
        {
            string emittingEntity = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                emittingEntity = _editableReceivableCashMovementOfTypeDocument.EmittingEntity;
            });
            return emittingEntity;
        }

        public async Task SetEmittingEntityAsync(string emittingEntity)
        {
            if (_editableReceivableCashMovementOfTypeDocument.EmittingEntity != emittingEntity)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableReceivableCashMovementOfTypeDocument.EmittingEntity = emittingEntity;

                    RefreshValidationStatus();
                });
                await _refreshHeaderValidation();
            }
        }

        public async Task<Ixritec.ApplicationLayer.Infrastructure.Blobs.BlobFile> GetDocumentPhotoAsync()
        {
            // The business object holds only the blob name, and the file is loaded by that name
            // with the second argument passed as true.
            return await Ixritec.ApplicationLayer.Infrastructure.Blobs.BlobFile.LoadExistingFileAsync(_editableReceivableCashMovementOfTypeDocument.DocumentPhotoName, true);
        }

        public async Task<Infrastructure.Blobs.BlobFile> SetDocumentPhotoAsync(StandardizedPhoto photo)
        {
            Infrastructure.Blobs.BlobFile blobFile = null;
            // The saved photo is loaded and wrapped so StandardizedPhoto.Equals can compare it
            // with the incoming one; with no saved file, the comparison is against null.
            Infrastructure.Blobs.BlobFile savedBlobFile = await GetDocumentPhotoAsync();
            StandardizedPhoto savedPhoto = savedBlobFile != null ? new StandardizedPhoto(savedBlobFile.Data) : null;
            // There are three outcomes. A photo with data that differs from the saved one is
            // uploaded as a new high-definition jpeg. A null or empty photo clears the stored
            // name. A photo with data equal to the saved one matches neither branch, so nothing
            // changes and null is returned.
            if (photo != null && photo.HasData() && !photo.Equals(savedPhoto))
            {
                        Infrastructure.Blobs.BlobFile newBlodFile = await Infrastructure.Blobs.BlobFile.CreateNewPhotoAsync(
                                BlobUploader,
                                photo,
                                StandardizedPhotoResizingType.HighDefinition,
                                "jpeg",
                                NetworkStorageHashing.NetworkStorageHash.ObjectType.CardIndividuals,
                                true);
                        blobFile = newBlodFile;

                        // The name is written, revalidated and the header refreshed only when the
                        // new blob's name differs from the stored one; the new blob is returned
                        // either way.
                        if (_editableReceivableCashMovementOfTypeDocument.DocumentPhotoName != blobFile.Name)
                        {
                            await CustomTaskScheduler.Schedule(() =>
                            {
                                _editableReceivableCashMovementOfTypeDocument.DocumentPhotoName = blobFile.Name;

                                RefreshValidationStatus();
                            });
                            await _refreshHeaderValidation();
                        }
                    }
            else if(photo == null || !photo.HasData())
            {
                blobFile = null;
                // Clearing runs only when a name is set, so a second null photo triggers no
                // validation or header refresh.
                if (_editableReceivableCashMovementOfTypeDocument.DocumentPhotoName != null)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        _editableReceivableCashMovementOfTypeDocument.DocumentPhotoName = null;

                        RefreshValidationStatus();
                    });
                    await _refreshHeaderValidation();
                }
            }

            return blobFile;
        }        

        /// <summary>
        /// The document kind reports Cheque, matching the CashDeskOfTypeCheque its constructor
        /// requires.
        /// </summary>
        internal override EditableReceivableCashMovementType Type
        {
            get { return EditableReceivableCashMovementType.Cheque; }
        }

        public override async Task<Decimal> GetSumAsync()
        {
            decimal result = 0;
            await CustomTaskScheduler.Schedule(() =>
            {
                result = _editableReceivableCashMovementOfTypeDocument.Sum;
            });
            return result;
        }

        public override async Task SetSumAsync(decimal sum)
        {
            bool needFireUpdatePaidSumEvent = false;
            // Mirrors the cash kind: the write and validation share one scheduled step, followed
            // by the header refresh and then the optional paid-sum callback.
            if (_editableReceivableCashMovementOfTypeDocument.Sum != sum)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableReceivableCashMovementOfTypeDocument.Sum = sum;

                    RefreshValidationStatus();
                });
                await _refreshHeaderValidation();

                needFireUpdatePaidSumEvent = true;
            }

            if(needFireUpdatePaidSumEvent && _updatePaidSum != null) 
            {
                await _updatePaidSum();
            }
        }

        public override async Task<string> GetNoteAsync()
        {
            string note = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                note = _editableReceivableCashMovementOfTypeDocument.Note;
            });
            return note;
        }

        public override async Task SetNoteAsync(string note)
        {
            if (_editableReceivableCashMovementOfTypeDocument.Note != note)
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    _editableReceivableCashMovementOfTypeDocument.Note = note;

                    RefreshValidationStatus();
                });
                await _refreshHeaderValidation();
            }
        }
    }

    #endregion
}
