/*
 * Wraps a business-layer final compensation as a read-only application-layer document. Scalar
 * properties pass straight through to the wrapped object. Most async getters read the business
 * layer inside CustomTaskScheduler.Schedule, build application-layer wrappers only for non-null
 * values, and return them after the await. Item collections are loaded, filtered to positive
 * quantities and totalled into presenters. CanCancelAsync validates configuration and
 * customization once, caches the result in shared fields and switches to the default configuration
 * when needed; ConfigurationAndCustomizationError can be read only after that cache is filled.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.PaymentTerms;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Users;
using BlFinalCompensation = Ixritec.BusinessLayer.Documents.Compensations.FinalCompensation;
using BlPrintTemplate = Ixritec.BusinessLayer.PrintTemplates.PrintTemplate;
using BlPrintFile = Ixritec.BusinessLayer.Infrastructure.Printing.PrintFile;
using BlCompensatedItemCollection = Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItemCollection;
using BlCompensationItemCollection = Ixritec.BusinessLayer.Documents.Compensations.ReadOnlyCompensationItemCollection;
using BlPrintTemplateCollection = Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollection;
using BlPrintTemplateCollectionFilterBuilder = Ixritec.BusinessLayer.PrintTemplates.PrintTemplateCollectionFilterBuilder;
using BlCompensationApprovalUserCollection = Ixritec.BusinessLayer.Documents.Compensations.Repository.CompensationApprovalUserCollection;
using BlCompensationApprovalStatus = Ixritec.BusinessLayer.Documents.Compensations.Repository.CompensationApprovalStatus;

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
    /// <summary>
    /// Compensation
    /// </summary>
    public class FinalCompensation : Compensation
    {
        #region Attributes

        /// <summary>
        /// The wrapped business-layer document. Every property and async method reads from it, and
        /// it is never replaced after construction.
        /// </summary>
        private readonly BlFinalCompensation _finalCompensation;

        /// <summary>
        /// Cached result of ValidateConfigurationAndCustomization. It stays null until
        /// CanCancelAsync or GetCompensationConfigurationAndCustomizationError fills it, and after
        /// that it is never recomputed.
        /// </summary>
        private CompensationConfigurationAndCustomizationError? _configurationAndCustomizationError;
        /// <summary>
        /// Becomes true after the first call to
        /// SwitchActualConfigurationToDefaultConfigurationIfNecessary, so the default-configuration
        /// switch is attempted at most once per wrapper instance.
        /// </summary>
        private bool _isCompensationConfigurationAndCustomizationChecked;

        #endregion

        #region Constructors

        /// <summary>
        /// Internal, so only this assembly creates instances. Nothing checks the argument, and most
        /// members dereference it directly.
        /// </summary>
        internal FinalCompensation(BlFinalCompensation finalCompensation)
        {
            _finalCompensation = finalCompensation;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Exposes the cached validation result. The property itself never triggers validation.
        /// </summary>
        public CompensationConfigurationAndCustomizationError ConfigurationAndCustomizationError
        {
            get
            {
                // Reading this before CanCancelAsync has run, or before the protected getter has
                // been called, throws NotSupportedException instead of returning a default.
                if (_configurationAndCustomizationError == null)
                    throw new NotSupportedException();

                return (CompensationConfigurationAndCustomizationError)_configurationAndCustomizationError;
            }
        }

        public override string CompensationNumber
        {
            get { return _finalCompensation.CompensationNumber; }
        }

        /// <summary>
        /// The digit and decimal-place attributes on the total values only annotate the property.
        /// The getter returns the business-layer value unchanged.
        /// </summary>
        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal TotalValue
        {
            get { return _finalCompensation.TotalValue; }
        }

        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal TotalValueWithoutVAT
        {
            get { return _finalCompensation.TotalValueWithoutVAT; }
        }

        public override string DeliveryNote
        {
            get { return _finalCompensation.DeliveryNote; }
        }

        public override DateTime DeliveryDate
        {
            get { return _finalCompensation.DeliveryDate; }
        }

        public override string CompensationPONumber
        {
            get { return _finalCompensation.CompensationPONumber; }
        }

        public override byte[] Signature
        {
            get { return _finalCompensation.Signature; }
        }

        /// <summary>
        /// The application-layer name is spelled CancelationNumber, but it reads the business-layer
        /// CancellationNumber.
        /// </summary>
        public string CancelationNumber
        {
            get { return _finalCompensation.CancellationNumber; }
        }

        /// <summary>
        /// Null while the compensation has not been cancelled, or whenever the business layer
        /// leaves it unset.
        /// </summary>
        public DateTime? CanceledDate
        {
            get { return _finalCompensation.CanceledDate; }
        }

        public DateTime CreatedDate
        {
            get { return _finalCompensation.CreatedDate; }
        }

        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatingTotalValue
        {
            get { return _finalCompensation.CompensatingTotalValue; }
        }

        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatingTotalValueWithoutVAT
        {
            get { return _finalCompensation.CompensatingTotalValueWithoutVAT; }
        }

        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatedTotalValue
        {
            get { return _finalCompensation.CompensatedTotalValue; }
        }

        [Core.Attributes.MaxCountOfDigits(17)]
        [Core.Attributes.MaxCountOfDecimalPlaces(4)]
        public override decimal CompensatedTotalValueWithoutVAT
        {
            get { return _finalCompensation.CompensatedTotalValueWithoutVAT; }
        }

        /// <summary>
        /// Note of compensation, TC item "Compensation Notes"
        /// </summary>
        public string Note
        {
            get { return _finalCompensation.Note; }
        }

        /// <summary>
        /// Internal access to the wrapped object, used by other application-layer types and by the
        /// codelist label getters below.
        /// </summary>
        internal BlFinalCompensation BlFinalCompensation
        {
            get { return _finalCompensation; }
        }

        /// <summary>
        /// Maps the business-layer status to the application-layer enum. Only the Created state is
        /// split further, by approval status.
        /// </summary>
        public CompensationStatus Status
        {
            get
            {
                // Each comparison reads _finalCompensation.Status afresh. Accepted, Cancelled and
                // Delivered map one-to-one.
                if (_finalCompensation.Status == BusinessLayer.Documents.Compensations.CompensationStatus.Accepted)
                    return CompensationStatus.Accepted;
                if (_finalCompensation.Status == BusinessLayer.Documents.Compensations.CompensationStatus.Cancelled)
                    return CompensationStatus.Cancelled;
                // A Created compensation can report Created, WaitingForApproval, Approved or
                // Rejected, depending on its ApprovalStatus.
                if (_finalCompensation.Status == BusinessLayer.Documents.Compensations.CompensationStatus.Created)
                    return ConvertCreatedFinalCompensationToCompensationStatus();
                if (_finalCompensation.Status == BusinessLayer.Documents.Compensations.CompensationStatus.Delivered)
                    return CompensationStatus.Delivered;

                // Any status value not handled above throws. A new business-layer status therefore
                // needs a branch here before Status can be read for such documents.
                throw new ArgumentException("Compensation status: " + _finalCompensation.Status);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Zobrazi fotografii mimoradneho dobropisu, pokud existuje
        /// </summary>
        /// <returns></returns>
        public async Task<BlobFile> GetPhotoAsync()
        {
            // Unlike the other getters, this one does not go through CustomTaskScheduler. It hands
            // the stored photo name straight to BlobFile.LoadExistingFileAsync.
            return await BlobFile.LoadExistingFileAsync(_finalCompensation.PhotoName, true);
        }

        /// <summary>
        /// Zobrazi zaduvod zamitnuti dobropisu
        /// </summary>
        /// <returns></returns>
        public async Task<CodelistItem> GetRejectionReasonAsync()
        {
            // Stays null when the business layer has no rejection reason. Otherwise the reason is
            // wrapped as a CodelistItem inside the scheduled action.
            CodelistItem rejectionReason = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.RejectionReason != null)
                        rejectionReason = new CodelistItem
                            (
                                _finalCompensation.RejectionReason
                            );
                });

            return rejectionReason;
        }

        /// <summary>
        /// Gets presenter for collection of ApprovalUsers that approve this compensation, assigned by PriceCenter.
        /// Only final compensations are covered by apporval.
        /// </summary>
        public async Task<CollectionPresenter<ApprovalUser>> GetApprovalUsersAsync()
        {
            // The list is filled inside the scheduled action and wrapped in a presenter
            // afterwards. When there are no approval users, an empty presenter is returned, not
            // null.
            List<ApprovalUser> approvalUsers = new List<ApprovalUser>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlCompensationApprovalUserCollection approvalUsersBl = _finalCompensation.ApprovalUsers;
                    if (approvalUsersBl != null)
                    {
                        // The collection is loaded explicitly before it is enumerated, so the loop
                        // sees the persisted approval users.
                        approvalUsersBl.LoadItems();
                        foreach (BusinessLayer.Documents.ApprovalUser u in approvalUsersBl)
                            approvalUsers.Add(new ApprovalUser(u));
                    }
                });

            return new CollectionPresenter<ApprovalUser>(approvalUsers);
        }

        /// <summary>
        /// Zobrazi typ a sales team dobropisu dle prirazeni k produktum.
        /// Muze vratit null, pokud je sales team nedefinovany - napr. pokud je dobropis ve stavu Rozpracovano nebo Na schvaleni.
        /// Muze vratit null.
        /// </summary>
        /// <returns></returns>
        public override async Task<CompensationTypeSTData> GetTypeAsync()
        {
            // Stays null only if the wrapped object is null. Otherwise a CompensationTypeSTData is
            // always returned, although its type and its sales team may each be null.
            CompensationTypeSTData typeSTData = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation != null)
                    {
                        // Type and SalesTeam are wrapped independently. For example, a document
                        // with a type but no sales team yields data holding a CodelistItem and a
                        // null SalesTeam.
                        CodelistItem type = (_finalCompensation.Type != null) ? new CodelistItem(_finalCompensation.Type) : null;
                        SalesTeam salesTeam = (_finalCompensation.SalesTeam != null) ? new SalesTeam(_finalCompensation.SalesTeam) : null;
                        typeSTData = new CompensationTypeSTData(type, salesTeam);
                    }
                });

            return typeSTData;
        }

        /// <summary>
        /// Obchodni zastupce vystavujici dobropisu, muze byt null
        /// </summary>
        /// <returns></returns>
        public override async Task<User> GetUserAsync()
        {
            // Null when the business layer has no user. The user wrapper is created inside the
            // scheduled action.
            User user = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.User != null)
                        user = new User(_finalCompensation.User);
                });

            return user;
        }

        /// <summary>
        /// Zakaznik v dobropisu, muze byt null
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetCustomerAsync()
        {
            // Reads the same Customer source as GetSoldToAsync, so both methods return equivalent
            // wrappers.
            Customer customer = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.Customer != null)
                        customer = new Customer(_finalCompensation.Customer);
                });

            return customer;
        }

        /// <summary>
        /// SalesTeam v dobropisu, muze byt null
        /// </summary>
        /// <returns></returns>
        public override async Task<SalesTeam> GetSalesTeamAsync()
        {
            // Returns the same sales team that GetTypeAsync places in its combined data, this time
            // on its own.
            SalesTeam salesTeam = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.SalesTeam != null)
                        salesTeam = new SalesTeam(_finalCompensation.SalesTeam);
                });

            return salesTeam;
        }

        /// <summary>
        /// Can be null
        /// </summary>
        /// <returns></returns>
        public async Task<PaymentTerm> GetPaymentTermAsync()
        {
            // The payment term and the party getters below share one pattern: a non-null
            // business-layer value is wrapped inside the scheduled action, and null is returned
            // otherwise.
            PaymentTerm paymentTerm = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.PaymentTerm != null)
                    {
                        paymentTerm = new PaymentTerm(_finalCompensation.PaymentTerm);
                    }
                });

            return paymentTerm;
        }

        /// <summary>
        /// Can be null
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetWholesalerAsync()
        {
            // The wholesaler is returned as a Customer wrapper. It is a separate party from the
            // sold-to customer.
            Customer customer = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.Wholesaler != null)
                    {
                        customer = new Customer(_finalCompensation.Wholesaler);
                    }
                });

            return customer;
        }

        /// <summary>
        /// Can be null
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetBillToAsync()
        {
            Customer customer = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.BillTo != null)
                    {
                        customer = new Customer(_finalCompensation.BillTo);
                    }
                });

            return customer;
        }

        /// <summary>
        /// Can be null
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetShipToAsync()
        {
            Customer customer = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.ShipTo != null)
                    {
                        customer = new Customer(_finalCompensation.ShipTo);
                    }
                });

            return customer;
        }

        /// <summary>
        /// Can be null
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetPayerAsync()
        {
            Customer customer = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.Payer != null)
                    {
                        customer = new Customer(_finalCompensation.Payer);
                    }
                });

            return customer;
        }

        /// <summary>
        /// Can be null
        /// </summary>
        /// <returns></returns>
        public async Task<Customer> GetSoldToAsync()
        {
            // Sold-to comes from the business-layer Customer property, not from a dedicated
            // sold-to field.
            Customer customer = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    if (_finalCompensation.Customer != null)
                    {
                        customer = new Customer(_finalCompensation.Customer);
                    }
                });

            return customer;
        }

        /// <summary>
        /// The six codelist label getters read through the internal BlFinalCompensation property.
        /// That property returns the same wrapped object, so the labels are passed through
        /// unchanged and may be null.
        /// </summary>
        public override async Task<string> GetCodelist1LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.Codelist1Label;
                });

            return label;
        }

        public override async Task<string> GetCodelist2LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.Codelist2Label;
                });

            return label;
        }

        public override async Task<string> GetCodelist3LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.Codelist3Label;
                });

            return label;
        }

        public override async Task<string> GetCodelist4LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.Codelist4Label;
                });

            return label;
        }

        public override async Task<string> GetCodelist5LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.Codelist5Label;
                });

            return label;
        }

        public override async Task<string> GetCodelist6LabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.Codelist6Label;
                });

            return label;
        }

        /// <summary>
        /// Each codelist value getter pairs with the label getter of the same number. It returns
        /// null when no value is set, and a new CodelistItem otherwise.
        /// </summary>
        public async Task<CodelistItem> GetCodelist1ValueAsync()
        {
            CodelistItem codelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelist = (_finalCompensation.Codelist1Value == null) ? null : new CodelistItem(_finalCompensation.Codelist1Value);
                });
            return codelist;
        }

        public async Task<CodelistItem> GetCodelist2ValueAsync()
        {
            CodelistItem codelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelist = (_finalCompensation.Codelist2Value == null) ? null : new CodelistItem(_finalCompensation.Codelist2Value);
                });
            return codelist;
        }

        public async Task<CodelistItem> GetCodelist3ValueAsync()
        {
            CodelistItem codelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelist = (_finalCompensation.Codelist3Value == null) ? null : new CodelistItem(_finalCompensation.Codelist3Value);
                });
            return codelist;
        }

        public async Task<CodelistItem> GetCodelist4ValueAsync()
        {
            CodelistItem codelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelist = (_finalCompensation.Codelist4Value == null) ? null : new CodelistItem(_finalCompensation.Codelist4Value);
                });
            return codelist;
        }

        public async Task<CodelistItem> GetCodelist5ValueAsync()
        {
            CodelistItem codelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelist = (_finalCompensation.Codelist5Value == null) ? null : new CodelistItem(_finalCompensation.Codelist5Value);
                });
            return codelist;
        }

        public async Task<CodelistItem> GetCodelist6ValueAsync()
        {
            CodelistItem codelist = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    codelist = (_finalCompensation.Codelist6Value == null) ? null : new CodelistItem(_finalCompensation.Codelist6Value);
                });
            return codelist;
        }

        /// <summary>
        /// The text, integer and decimal field labels pair with GetTextFieldValueAsync,
        /// GetIntegerFieldValueAsync and GetDecimalFieldValueAsync further down.
        /// </summary>
        public override async Task<string> GetTextFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.TextFieldLabel;
                });
            return label;
        }

        public override async Task<string> GetIntegerFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.IntegerFieldLabel;
                });
            return label;
        }

        public override async Task<string> GetDecimalFieldLabelAsync()
        {
            string label = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    label = BlFinalCompensation.DecimalFieldLabel;
                });
            return label;
        }

        /// <summary>
        /// Casts the application-layer export type to the business-layer enum by its numeric value.
        /// The members of the two enums must therefore keep matching underlying values.
        /// </summary>
        public async Task<PrintFile> PrintAsync(CompensationPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BlPrintFile printFile = null;
            Exception exception = null;
            // The print call runs inside the scheduled action. Any exception is caught there and
            // stored, so that it can surface to the caller after the await.
            await CustomTaskScheduler.Schedule
            (
                () =>
                {
                    try
                    {
                        printFile = _finalCompensation.Print(printTemplate.BlCompensationPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                }
            );

            // A failure in the business-layer Print is rethrown here, on the awaiting side, and no
            // PrintFile is returned.
            if (exception != null)
                throw exception;

            // A null business-layer result gives a null PrintFile instead of an empty wrapper.
            return (printFile != null) ? new PrintFile(printFile) : null;
        }

        /// <summary>
        /// Builds the filter on the calling side, then loads matching templates inside the
        /// scheduled action and wraps each one.
        /// </summary>
        public async Task<CollectionPresenter<CompensationPrintTemplate>> GetAvailablePrintTemplates()
        {
            List<CompensationPrintTemplate> printtemplates = new List<CompensationPrintTemplate>();
            BlPrintTemplateCollectionFilterBuilder filter = new BlPrintTemplateCollectionFilterBuilder();
            filter.FilterCompensationPrintTemplates();
            // Restricts the templates to the formats the current session supports, as read from
            // ApplicationSessionContext.
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlPrintTemplateCollection printTemplateCollection = new BlPrintTemplateCollection();
                    printTemplateCollection.LoadItems(filter);
                    // Each template is cast to the business-layer CompensationPrintTemplate. The
                    // cast relies on the compensation filter above, and an item of another type
                    // would throw InvalidCastException.
                    foreach (BlPrintTemplate p in printTemplateCollection)
                        printtemplates.Add(new CompensationPrintTemplate((BusinessLayer.PrintTemplates.CompensationPrintTemplate)p));
                });
            return new CollectionPresenter<CompensationPrintTemplate>(printtemplates);
        }

        /// <summary>
        /// The text field value comes from the business-layer TReserved member. Its label is
        /// supplied by GetTextFieldLabelAsync.
        /// </summary>
        public async Task<string> GetTextFieldValueAsync()
        {
            string value = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    value = _finalCompensation.TReserved;
                });
            return value;
        }

        /// <summary>
        /// The integer field value comes from LReserved, and null means no value is set. Its label
        /// is supplied by GetIntegerFieldLabelAsync.
        /// </summary>
        public async Task<int?> GetIntegerFieldValueAsync()
        {
            int? value = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    value = _finalCompensation.LReserved;
                });
            return value;
        }

        /// <summary>
        /// The decimal field value comes from NReserved, and null means no value is set. Its label
        /// is supplied by GetDecimalFieldLabelAsync.
        /// </summary>
        public async Task<decimal?> GetDecimalFieldValueAsync()
        {
            decimal? value = null;
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    value = _finalCompensation.NReserved;
                });
            return value;
        }

        /// <summary>
        /// Returns the compensation items with their own totals, computed only over items with a
        /// positive quantity.
        /// </summary>
        public async Task<ReadOnlyCompensationItemCollectionPresenter> GetCompensationItemsAsync()
        {
            // The sums are locals captured by the scheduled lambda. They are final only after the
            // await returns.
            decimal sumTotalValueWithoutVAT = 0;
            decimal sumTotalValue = 0;


            List<ReadOnlyCompensationItem> compensationItems = new List<ReadOnlyCompensationItem>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlCompensationItemCollection compItems = _finalCompensation.CompensationItems;
                    // Loads the item collection before enumerating it.
                    compItems.LoadItems();
                    foreach (BusinessLayer.Documents.Compensations.ReadOnlyCompensationItem i in compItems)
                    {
                        // Items with zero or negative quantity are left out both from the list and
                        // from both sums. The presenter totals can therefore differ from
                        // TotalValue and TotalValueWithoutVAT.
                        if (i.Quantity > 0)
                        {
                            sumTotalValueWithoutVAT += i.ValueWithoutVAT;
                            // A missing VAT counts as 0. For example, items with ValueWithoutVAT
                            // 100 and VAT 21, and 50 with no VAT, give sumTotalValueWithoutVAT 150
                            // and sumTotalValue 171.
                            sumTotalValue += i.ValueWithoutVAT + i.VAT.GetValueOrDefault(0);
                            compensationItems.Add(new ReadOnlyCompensationItem(i));
                        }
                    }
                });
            return new ReadOnlyCompensationItemCollectionPresenter(compensationItems, sumTotalValue, sumTotalValueWithoutVAT);
        }

        /// <summary>
        /// Mirrors GetCompensationItemsAsync for the compensated items, with the same
        /// positive-quantity filter and the same VAT handling.
        /// </summary>
        public async Task<ReadOnlyCompensatedItemCollectionPresenter> GetCompensatedItemsAsync()
        {
            decimal sumTotalValueWithoutVAT = 0;
            decimal sumTotalValue = 0;


            List<ReadOnlyCompensatedItem> compensatedItems = new List<ReadOnlyCompensatedItem>();
            await CustomTaskScheduler.Schedule(
                () =>
                {
                    BlCompensatedItemCollection compItems = _finalCompensation.CompensatedItems;
                    // Loads the collection before enumerating it, as the compensation items method
                    // does.
                    compItems.LoadItems();

                    foreach (BusinessLayer.Documents.Compensations.ReadOnlyCompensatedItem i in compItems)
                    {
                        // Zero and negative quantities are skipped here too. An item of
                        // ValueWithoutVAT 80 with null VAT adds 80 to both sums.
                        if (i.Quantity > 0)
                        {
                            sumTotalValueWithoutVAT += i.ValueWithoutVAT;
                            sumTotalValue += i.ValueWithoutVAT + i.VAT.GetValueOrDefault(0);
                            compensatedItems.Add(new ReadOnlyCompensatedItem(i));
                        }
                    }
                });
            return new ReadOnlyCompensatedItemCollectionPresenter(compensatedItems, sumTotalValue, sumTotalValueWithoutVAT);
        }

        /// <summary>
        /// Cancellation needs a current customer activity from the session. The business-layer
        /// Cancel receives that activity's business-layer object.
        /// </summary>
        public async Task CancelAsync()
        {
            // Without a current customer activity, the method throws InvalidOperationException
            // before anything is scheduled.
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity == null)
                throw new InvalidOperationException();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    _finalCompensation.Cancel(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                });
        }

        /// <summary>
        /// Returns false without touching the business layer when there is no current customer
        /// activity.
        /// </summary>
        public async Task<bool> CanCancelAsync()
        {
            var isCancelable = false;
            if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null)
            {
                await CustomTaskScheduler.Schedule(
                    () =>
                    {
                        // Validation and the default-configuration switch run only on the first
                        // call. After that the cached error is reused, and only the cancelability
                        // check repeats.
                        if (_configurationAndCustomizationError == null)
                        {
                            _configurationAndCustomizationError = GetCompensationConfigurationAndCustomizationError();
                            SwitchActualConfigurationToDefaultConfigurationIfNecessary();
                        }
                        // Asks the business layer whether the current customer activity may cancel
                        // this document. This runs after any configuration switch above.
                        isCancelable = _finalCompensation.CheckIfIsCancelable(ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl);
                    }
                );
            }
            return isCancelable;
        }

        /// <summary>
        /// Calls ValidateConfigurationAndCustomization at most once and caches the result cast to
        /// the application-layer enum. Later calls return the cached value.
        /// </summary>
        protected CompensationConfigurationAndCustomizationError GetCompensationConfigurationAndCustomizationError()
        {
            if (_configurationAndCustomizationError == null)
            {
                // The business-layer validation result is cast by value to the application-layer
                // enum, so the two enums must keep corresponding members.
                _configurationAndCustomizationError = (CompensationConfigurationAndCustomizationError)_finalCompensation.ValidateConfigurationAndCustomization();
            }
            return (CompensationConfigurationAndCustomizationError)_configurationAndCustomizationError;
        }

        /// <summary>
        /// Switches the wrapped document to its default configuration when validation reported
        /// corrupted data or missing configuration.
        /// </summary>
        protected void SwitchActualConfigurationToDefaultConfigurationIfNecessary()
        {
            CompensationConfigurationAndCustomizationError configurationAndCustomizationError = GetCompensationConfigurationAndCustomizationError();
            // Only the first call can trigger the switch. The flag below is set even when no
            // switch was needed.
            if (!_isCompensationConfigurationAndCustomizationChecked)
            {
                if (configurationAndCustomizationError == CompensationConfigurationAndCustomizationError.CorruptedConfigurationOrCustomization
                    || configurationAndCustomizationError == CompensationConfigurationAndCustomizationError.MissingConfiguration)
                {
                    _finalCompensation.SwitchActualConfigurationToDefaultConfiguration();
                }
            }
            // Setting the flag on every path keeps later calls from rechecking, whatever the
            // validation result was.
            _isCompensationConfigurationAndCustomizationChecked = true;
        }

        /// <summary>
        /// Used by Status only for Created documents. Any approval status not listed, including an
        /// unset one, leaves the result as Created.
        /// </summary>
        private CompensationStatus ConvertCreatedFinalCompensationToCompensationStatus()
        {
            CompensationStatus status = CompensationStatus.Created;
            // For example, a Created document with ApprovalStatus Rejected is reported as
            // Rejected, not as Created.
            if (_finalCompensation.ApprovalStatus == BlCompensationApprovalStatus.WaitingForApproval)
                status = CompensationStatus.WaitingForApproval;
            else if (_finalCompensation.ApprovalStatus == BlCompensationApprovalStatus.Approved)
                status = CompensationStatus.Approved;
            else if (_finalCompensation.ApprovalStatus == BlCompensationApprovalStatus.Rejected)
                status = CompensationStatus.Rejected;

            return status;
        }

        #endregion
    }
}
