/*
 * Wraps a business-layer compensation draft for the application layer. The synchronous properties
 * read straight from the wrapped draft. The async getters run their business-layer access through
 * CustomTaskScheduler.Schedule and return application-layer wrappers. PrepareForEditAsync is the
 * path into editing: it reloads the stored draft, fills in a missing type, switches to the default
 * configuration when validation reports it corrupted or missing, and calls Edit. It then builds an
 * EditableCompensationDraft and hands it this object's private raise methods and RevertChanges,
 * and those raise methods forward to the three Func properties when they are set. Reload, revert
 * and edit preparation all update shared state: the wrapped draft reference, a cached validation
 * result and two flags.
 */
using System;
using System.Threading.Tasks;

using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.SalesTeams;

using BlCompensationDraft = Ixritec.BusinessLayer.Documents.Compensations.CompensationDraft;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    public class CompensationDraft : Compensation
    {
        #region Fields

        /// <summary>
        /// Supplies the sold-to customer and the customer handed to the editable draft.
        /// </summary>
        private readonly Activities.CustomerActivity _activity;

        /// <summary>
        /// Set to true once SwitchActualConfigurationToDefaultConfigurationIfNecessary has run and
        /// reset to false by a reload, so the default-configuration switch happens at most once
        /// between reloads.
        /// </summary>
        private bool _isCompensationConfigurationAndCustomizationChecked;
        /// <summary>
        /// True for a draft not yet reported as created. DeleteAsync raises the deleted callback
        /// only when this is false, and RaiseCompensationDraftCreatedEventAsync clears it.
        /// </summary>
        private bool _isNewCompensationDraft;
        /// <summary>
        /// Not readonly because ReloadBlCompensationDraft replaces it with a freshly loaded
        /// instance. Every property and getter reads whichever instance is current.
        /// </summary>
        private BlCompensationDraft _compensationDraft;
        /// <summary>
        /// Null means no validation has been run yet.
        /// GetCompensationConfigurationAndCustomizationError fills it lazily, and only
        /// RevertChanges clears it (for stored drafts), so the reload in PrepareForEditAsync keeps
        /// an earlier result.
        /// </summary>
        private CompensationConfigurationAndCustomizationError? _compensationConfigurationAndCustomizationError;

        #endregion


        #region Constructors

        internal CompensationDraft(BlCompensationDraft compensationDraft, Activities.CustomerActivity activity, bool isNewCompensationDraft)
        {
            _compensationDraft = compensationDraft;
            _activity = activity;
            _isNewCompensationDraft = isNewCompensationDraft;
        }

        #endregion


        #region Properties

        /// <summary>
        /// Declares a limit of 17 digits and 4 decimal places. The same pair of attributes is on
        /// every monetary property of this class.
        /// </summary>
        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatedTotalValue => _compensationDraft.CompensatedTotalValue;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatedTotalValueWithoutVAT => _compensationDraft.CompensatedTotalValueWithoutVAT;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatingTotalValue => _compensationDraft.CompensatingTotalValue;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatingTotalValueWithoutVAT => _compensationDraft.CompensatingTotalValueWithoutVAT;

        public override string CompensationNumber => _compensationDraft.CompensationNumber;

        public override string CompensationPONumber => _compensationDraft.CompensationPONumber;

        public override DateTime DeliveryDate => _compensationDraft.DeliveryDate;

        public override string DeliveryNote => _compensationDraft.DeliveryNote;

        public DateTime? LastChangedDate => _compensationDraft.LastChangedDate;

        public string Note => _compensationDraft.Note;

        public override byte[] Signature => _compensationDraft.Signature;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal TotalValue => _compensationDraft.TotalValue;

        [MaxCountOfDigits(17)]
        [MaxCountOfDecimalPlaces(4)]
        public override decimal TotalValueWithoutVAT => _compensationDraft.TotalValueWithoutVAT;

        /// <summary>
        /// Exposes the current wrapped instance inside the assembly. After a reload, a reference
        /// obtained earlier points to the replaced instance, not the new one.
        /// </summary>
        internal BlCompensationDraft BlCompensationDraft => _compensationDraft;

        #endregion


        #region Delegates and Events

        /// <summary>
        /// Each callback is optional: the raise methods call it only when set and await it, so an
        /// exception thrown by a callback reaches whoever triggered the raise.
        /// </summary>
        internal Func<CompensationDraft, Task> CompensationDraftCreatedAsyncAction { get; set; }
        internal Func<CompensationDraft, bool, Task> CompensationDraftDeletedAsyncAction { get; set; }
        internal Func<FinalCompensation, CompensationDraft, Task> FinalCompensationCreatedAsyncAction { get; set; }

        #endregion


        #region Public instance methods

        /// <summary>
        /// Deletes through the scheduler first and notifies afterwards, passing unhookEvents as
        /// true. A draft still marked new is deleted without any notification.
        /// </summary>
        public async Task DeleteAsync()
        {
            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { _compensationDraft.Delete(); });

            if (_isNewCompensationDraft == false)
                await RaiseCompensationDraftDeleteEventAsync(this, true);
        }

        /// <summary>
        /// Equality rests on the business-layer internal id, so wrappers around separately loaded
        /// instances of the same stored draft are equal. Two drafts whose id has no value also
        /// compare equal, because == on two empty nullables yields true.
        /// </summary>
        public override bool Equals(object obj)
        {
            var areEquals = false;

            if (obj is CompensationDraft compensationDraft)
            {
                areEquals = BlCompensationDraft.CompensationDraftInternalId == compensationDraft.BlCompensationDraft.CompensationDraftInternalId;
            }

            return areEquals;
        }

        /// <summary>
        /// When the draft already has a type, the list holds exactly that type paired with the
        /// draft's sales team. Otherwise it holds the types available to the current customer for
        /// the current user, filtered to the draft's sales team. Both cases read the customer and
        /// user from ApplicationSessionContext rather than from _activity.
        /// </summary>
        public async Task<CollectionPresenter<CompensationTypeSTData>> GetAvailableCompensationTypesSTDataAsync()
        {
            var types = new System.Collections.Generic.List<CompensationTypeSTData>();

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.Type != null)
                {
                    types.Add(new CompensationTypeSTData(new Codelists.CodelistItem(_compensationDraft.Type), new SalesTeam(_compensationDraft.SalesTeam)));
                }
                else
                {
                    var tmpTypes = ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl.Customer.GetAvailableCompensationTypes(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                    var codelistItemCollectionFilter = new BusinessLayer.Codelists.CodelistItemCollectionFilterBuilder();
                    codelistItemCollectionFilter.FilterCodelistItemForSalesTeams(new[] { _compensationDraft.SalesTeam });

                    tmpTypes.LoadItems(codelistItemCollectionFilter);

                    foreach (var item in tmpTypes)
                    {
                        types.Add(new CompensationTypeSTData(new Codelists.CodelistItem(item), new SalesTeam(_compensationDraft.SalesTeam)));
                    }
                }
            });

            return new CollectionPresenter<CompensationTypeSTData>(types);
        }


        /// <summary>
        /// Returns null when the draft has no bill-to. The payer, payment term, ship-to, user,
        /// sales team and wholesaler getters follow the same null-checked pattern.
        /// </summary>
        public async Task<Customers.Customer> GetBillToAsync()
        {
            Customers.Customer result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.BillTo != null)
                    result = new Customers.Customer(_compensationDraft.BillTo);
            });

            return result;
        }

        /// <summary>
        /// Labels are static members of the business-layer draft class, so they are the same for
        /// every draft, yet they are still read through the scheduler. The same holds for the other
        /// label getters.
        /// </summary>
        public override async Task<string> GetCodelist1LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.Codelist1Label; });

            return result;
        }

        /// <summary>
        /// Unlike the customer getters, the codelist value getters wrap the value without a null
        /// check, so a CodelistItem is created even when the value is absent. The same holds for
        /// values 2 to 6.
        /// </summary>
        public async Task<Codelists.CodelistItem> GetCodelist1ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = new Codelists.CodelistItem(_compensationDraft.Codelist1Value); });

            return result;
        }

        public override async Task<string> GetCodelist2LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.Codelist2Label; });

            return result;

        }

        public async Task<Codelists.CodelistItem> GetCodelist2ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = new Codelists.CodelistItem(_compensationDraft.Codelist2Value); });

            return result;
        }


        public override async Task<string> GetCodelist3LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.Codelist3Label; });

            return result;

        }

        public async Task<Codelists.CodelistItem> GetCodelist3ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = new Codelists.CodelistItem(_compensationDraft.Codelist3Value); });

            return result;
        }

        public override async Task<string> GetCodelist4LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.Codelist4Label; });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetCodelist4ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = new Codelists.CodelistItem(_compensationDraft.Codelist4Value); });

            return result;
        }

        public override async Task<string> GetCodelist5LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.Codelist5Label; });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetCodelist5ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = new Codelists.CodelistItem(_compensationDraft.Codelist5Value); });

            return result;
        }

        public override async Task<string> GetCodelist6LabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.Codelist6Label; });

            return result;
        }

        public async Task<Codelists.CodelistItem> GetCodelist6ValueAsync()
        {
            Codelists.CodelistItem result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = new Codelists.CodelistItem(_compensationDraft.Codelist6Value); });

            return result;
        }

        /// <summary>
        /// The EverythingOk default is always overwritten, either by the cached result or by a
        /// fresh validation. Validation runs at most once until RevertChanges clears the cache.
        /// </summary>
        public async Task<CompensationConfigurationAndCustomizationError> GetConfigurationAndCustomizationErrorAsync()
        {
            var result = CompensationConfigurationAndCustomizationError.EverythingOk;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
                result = GetCompensationConfigurationAndCustomizationError());

            return result;
        }

        public override async Task<string> GetDecimalFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.DecimalFieldLabel; });

            return result;
        }

        /// <summary>
        /// The decimal field's value lives in NReserved. The integer and text fields likewise map
        /// to LReserved and TReserved, each paired with its static label.
        /// </summary>
        public async Task<decimal?> GetDecimalFieldValueAsync()
        {
            decimal? result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = _compensationDraft.NReserved; });

            return result;
        }

        public override async Task<string> GetIntegerFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.IntegerFieldLabel; });

            return result;
        }

        public async Task<int?> GetIntegerFieldValueAsync()
        {
            int? result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = _compensationDraft.LReserved; });

            return result;
        }

        public async Task<Customers.Customer> GetPayerAsync()
        {
            Customers.Customer result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.Payer != null)
                    result = new Customers.Customer(_compensationDraft.Payer);
            });

            return result;
        }

        public async Task<PaymentTerms.PaymentTerm> GetPaymentTermAsync()
        {
            PaymentTerms.PaymentTerm result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.PaymentTerm != null)
                    result = new PaymentTerms.PaymentTerm(_compensationDraft.PaymentTerm);
            });

            return result;
        }

        public async Task<Customers.Customer> GetShipToAsync()
        {
            Customers.Customer result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.ShipTo != null)
                    result = new Customers.Customer(_compensationDraft.ShipTo);
            });

            return result;
        }

        /// <summary>
        /// The sold-to customer comes from the activity, not from the draft, and this method does
        /// not go through the scheduler itself.
        /// </summary>
        public async Task<Customers.Customer> GetSoldToAsync()
        {
            return await _activity.GetCustomerAsync();
        }

        public override async Task<string> GetTextFieldLabelAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = BusinessLayer.Documents.Compensations.CompensationDraft.TextFieldLabel; });

            return result;
        }

        public async Task<string> GetTextFieldValueAsync()
        {
            string result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() => { result = _compensationDraft.TReserved; });

            return result;
        }

        /// <summary>
        /// The result is null only when there is no wrapped draft. Otherwise the type and the sales
        /// team are each null when absent, so callers can get a CompensationTypeSTData with null
        /// parts.
        /// </summary>
        public override async Task<CompensationTypeSTData> GetTypeAsync()
        {
            CompensationTypeSTData result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft != null)
                {
                    var type = _compensationDraft.Type != null ? new Codelists.CodelistItem(_compensationDraft.Type) : null;
                    var salesTeam = _compensationDraft.SalesTeam != null ? new SalesTeam(_compensationDraft.SalesTeam) : null;

                    result = new CompensationTypeSTData(type, salesTeam);
                }
            });

            return result;
        }

        public override async Task<Users.User> GetUserAsync()
        {
            Users.User result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.User != null)
                    result = new Users.User(_compensationDraft.User);
            });

            return result;
        }

        public override async Task<SalesTeam> GetSalesTeamAsync()
        {
            SalesTeam result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.SalesTeam != null)
                    result = new SalesTeam(_compensationDraft.SalesTeam);
            });

            return result;
        }

        public async Task<Customers.Customer> GetWholesalerAsync()
        {
            Customers.Customer result = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                if (_compensationDraft.Wholesaler != null)
                    result = new Customers.Customer(_compensationDraft.Wholesaler);
            });

            return result;
        }

        /// <summary>
        /// compensationTypeSTData must be non-null when the draft has no type, because its Type is
        /// read then. It is ignored when the draft already has a type.
        /// </summary>
        public async Task<EditableCompensationDraft> PrepareForEditAsync(CompensationTypeSTData compensationTypeSTData)
        {
            EditableCompensationDraft editableCompensationDraft = null;

            await Core.AyncSupport.CustomTaskScheduler.Schedule(() =>
            {
                // Reloading first makes editing start from the stored state and resets the checked
                // flag, which lets the configuration switch below run again.
                ReloadBlCompensationDraft();

                // Only a missing type is filled in; an existing type is kept, matching
                // GetAvailableCompensationTypesSTDataAsync, which then offers only that type.
                if (_compensationDraft.Type == null)
                    _compensationDraft.Type = compensationTypeSTData.Type.BlCodelistItem;

                // Runs before Edit, so editing starts from the default configuration whenever
                // validation reported it corrupted or missing.
                SwitchActualConfigurationToDefaultConfigurationIfNecessary();

                _compensationDraft.Edit(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);

                // The switch above already cached the validation result, so this returns the value
                // seen before the switch, and the editable draft receives the error that triggered
                // it.
                var compensationConfigurationAndCustomizationError = GetCompensationConfigurationAndCustomizationError();

                // The editable draft gets the private raise methods and RevertChanges, so its
                // create, delete, finalize and revert actions flow back through this wrapper to
                // the Func properties and this object's state.
                editableCompensationDraft = new EditableCompensationDraft(this,
                    _activity,
                    _activity.CustomerActivityBl.Customer,
                    _compensationDraft.SalesTeam,
                    _isNewCompensationDraft,
                    RaiseFinalCompensationCreatedEventAsync,
                    RaiseCompensationDraftCreatedEventAsync,
                    RaiseCompensationDraftDeleteEventAsync,
                    RevertChanges,
                    compensationConfigurationAndCustomizationError,
                    _compensationDraft.CompensatedItems.ItemsRemovedDueToInvalidReason);
            });

            return editableCompensationDraft;
        }

        #endregion


        #region Internal instance methods

        /// <summary>
        /// Delegates directly to the business layer without the scheduler, unlike the async
        /// getters.
        /// </summary>
        internal decimal GetBasePrice(BusinessLayer.Products.Product product)
        {
            return _compensationDraft.GetBasePrice(product);
        }

        #endregion


        #region Private instance methods

        /// <summary>
        /// Only a stored draft (one with an id) is reloaded. It loads the whole draft collection of
        /// the current customer for the current user, picks the draft with this id and resets the
        /// checked flag, but leaves the validation cache intact. A new draft keeps its instance.
        /// </summary>
        private void ReloadBlCompensationDraft()
        {
            if (_compensationDraft.CompensationDraftInternalId.HasValue == true)
            {
                var compensationDrafts= ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl.Customer.GetCompensationDrafts(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                compensationDrafts.LoadItems();
                var compensationDraft = compensationDrafts.GetCompensationDraft(_compensationDraft.CompensationDraftInternalId.Value);

                _compensationDraft = compensationDraft;
                _isCompensationConfigurationAndCustomizationChecked = false;
            }
        }

        /// <summary>
        /// Computes lazily and caches. The cast converts the business-layer validation result to
        /// the application enum by its underlying value.
        /// </summary>
        private CompensationConfigurationAndCustomizationError GetCompensationConfigurationAndCustomizationError()
        {
            if (_compensationConfigurationAndCustomizationError.HasValue == false)
                _compensationConfigurationAndCustomizationError = (CompensationConfigurationAndCustomizationError)_compensationDraft.ValidateConfigurationAndCustomization();

            return _compensationConfigurationAndCustomizationError.Value;
        }

        /// <summary>
        /// Clearing the new flag first means a later DeleteAsync will report the deletion of the
        /// now-stored draft.
        /// </summary>
        private async Task RaiseCompensationDraftCreatedEventAsync(CompensationDraft compensationDraft)
        {
            _isNewCompensationDraft = false;

            if (CompensationDraftCreatedAsyncAction != null)
                await CompensationDraftCreatedAsyncAction(compensationDraft);
        }

        /// <summary>
        /// unhookEvents is passed through unchanged; DeleteAsync always passes true.
        /// </summary>
        private async Task RaiseCompensationDraftDeleteEventAsync(CompensationDraft compensationDraft, bool unhookEvents)
        {
            if (CompensationDraftDeletedAsyncAction != null)
                await CompensationDraftDeletedAsyncAction(compensationDraft, unhookEvents);
        }

        private async Task RaiseFinalCompensationCreatedEventAsync(FinalCompensation finalCompensation, CompensationDraft compensationDraft)
        {
            if (FinalCompensationCreatedAsyncAction != null)
                await FinalCompensationCreatedAsyncAction(finalCompensation, compensationDraft);
        }

        /// <summary>
        /// Discards edits by reloading the stored state. For stored drafts it also clears the
        /// validation cache and the checked flag, so the next PrepareForEditAsync validates again
        /// and may switch again. A new draft keeps both its instance and its cache.
        /// </summary>
        private void RevertChanges()
        {
            ReloadBlCompensationDraft();

            if (_compensationDraft.CompensationDraftInternalId.HasValue == true)
            {
                _compensationConfigurationAndCustomizationError = null;
                _isCompensationConfigurationAndCustomizationChecked = false;
            }
        }

        /// <summary>
        /// Example: the first call after a reload with MissingConfiguration switches and sets the
        /// flag; a second call without a reload sees the flag and skips the switch even for the
        /// same error. The flag is set to true whatever the outcome.
        /// </summary>
        private void SwitchActualConfigurationToDefaultConfigurationIfNecessary()
        {
            // Called before the flag check, so the error gets cached even when the switch is
            // skipped.
            var compensationConfigurationAndCustomizationError = GetCompensationConfigurationAndCustomizationError();

            if (_isCompensationConfigurationAndCustomizationChecked == false)
            {
                if (compensationConfigurationAndCustomizationError == CompensationConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization
                    || compensationConfigurationAndCustomizationError == CompensationConfigurationAndCustomizationError.MissingConfiguration)
                {
                    _compensationDraft.SwitchActualConfigurationToDefaultConfiguration();
                }
            }

            _isCompensationConfigurationAndCustomizationChecked = true;
        }

        #endregion
    }
}
