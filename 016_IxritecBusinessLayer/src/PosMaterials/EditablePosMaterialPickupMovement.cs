/*
 * Builds an in-memory draft of a POS material movement for one customer and activity, holding a
 * proposed date, six codelist choices, free custom fields, a note and a collection of picked-up
 * items. The item collection, both repositories and the six codelist option lists are created
 * lazily on first use. Callers fill the draft and may call Validate to check the proposed date.
 * They then either call Save, which checks the user's permissions and the validation before
 * handing the draft to the movement repository, or Print, which stores the draft through the
 * printing repository and renders it by its generated internal id.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PosMaterials.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.PosMaterials
{
    public class EditablePosMaterialPickupMovement
    {
        private readonly Customer _customer;
        private readonly CustomerActivity _activity;
        /// <summary>
        /// The collection is given the movement type so every item it creates carries the same type
        /// as this draft.
        /// </summary>
        private readonly Lazy<EditablePosMaterialPickupMovementItemCollection> _pickupItems;
        private readonly Lazy<PosMaterialMovementRepository> _posMaterialMovementRepository;
        private readonly Lazy<PosMaterialPrintingRepository> _posMaterialPrintingRepository;
        /// <summary>
        /// A new GUID string per instance; it identifies the draft before it has a real movement
        /// number and is the key handed to the print engine.
        /// </summary>
        private readonly string _posMaterialMovementInternalId;
        private readonly PosMaterialMovementType _type;
        private readonly Lazy<CodelistItemCollection> _codelist1Collection;
        private readonly Lazy<CodelistItemCollection> _codelist2Collection;
        private readonly Lazy<CodelistItemCollection> _codelist3Collection;
        private readonly Lazy<CodelistItemCollection> _codelist4Collection;
        private readonly Lazy<CodelistItemCollection> _codelist5Collection;
        private readonly Lazy<CodelistItemCollection> _codelist6Collection;
        /// <summary>
        /// The only mutable field; it is set in the constructor and afterwards changed only through
        /// ProposedDate, which rejects changes for non-request types.
        /// </summary>
        private DateTime _proposedDate;

        internal EditablePosMaterialPickupMovement(Customer customer, CustomerActivity activity,
            PosMaterialMovementType type)
        {
            _customer = customer;
            _activity = activity;
            _type = type;
            _posMaterialMovementRepository =
                new Lazy<PosMaterialMovementRepository>(() => new PosMaterialMovementRepository());
            _pickupItems =
                new Lazy<EditablePosMaterialPickupMovementItemCollection>(
                    () => new EditablePosMaterialPickupMovementItemCollection(type));
            _posMaterialPrintingRepository =
                new Lazy<PosMaterialPrintingRepository>(() => new PosMaterialPrintingRepository());
            _posMaterialMovementInternalId = Guid.NewGuid().ToString();
            _codelist1Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist1));
            _codelist2Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist2));
            _codelist3Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist3));
            _codelist4Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist4));
            _codelist5Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist5));
            _codelist6Collection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementCodelist6));
            // Request types default to the next day and every other type to today, both at
            // midnight: a draft built on day D gets D+1 for a pickup or delivery request and D
            // otherwise.
            if (_type.Equals(PosMaterialMovementType.DeliveryRequest) ||
                _type.Equals(PosMaterialMovementType.PickupRequest))
            {
                _proposedDate = CurrentDateTime.Instance.Get().Date.AddDays(1);
            }
            else
            {
                _proposedDate = CurrentDateTime.Instance.Get().Date;
            }
        }

        internal string TemporaryPosMaterialInternalId
        {
            get { return _posMaterialMovementInternalId; }
        }

        internal static string StatusIdentifier
        {
            // A fixed value, the same for every instance and unaffected by whether Save has run.
            get { return "Draft"; }
        }

        public Customer Customer
        {
            get { return _customer; }
        }

        public CustomerActivity Activity
        {
            get { return _activity; }
        }

        public PosMaterialMovementType Type
        {
            get { return _type; }
        }

        public DateTime ProposedDate
        {
            get { return _proposedDate; }
            set
            {
                // Uses the same type test as the constructor, so only request types may move their
                // date; for other types the setter throws even when the new value equals the
                // current one.
                if (!CanEditProposedDate())
                {
                    throw new InvalidOperationException("Cannot edit ProposedDate");
                }
                _proposedDate = value;
            }
        }

        /// <summary>
        /// Each option list is loaded on the first read of its property, and the same collection is
        /// returned afterwards; a list that is never read is never loaded.
        /// </summary>
        public CodelistItemCollection Codelist1PossibleValues
        {
            get { return _codelist1Collection.Value; }
        }

        public CodelistItemCollection Codelist2PossibleValues
        {
            get { return _codelist2Collection.Value; }
        }

        public CodelistItemCollection Codelist3PossibleValues
        {
            get { return _codelist3Collection.Value; }
        }

        public CodelistItemCollection Codelist4PossibleValues
        {
            get { return _codelist4Collection.Value; }
        }

        public CodelistItemCollection Codelist5PossibleValues
        {
            get { return _codelist5Collection.Value; }
        }

        public CodelistItemCollection Codelist6PossibleValues
        {
            get { return _codelist6Collection.Value; }
        }

        /// <summary>
        /// The selected values are not checked against the matching PossibleValues list here, and
        /// Validate does not require any of them.
        /// </summary>
        public CodelistItem Codelist1Value { get; set; }

        public CodelistItem Codelist2Value { get; set; }

        public CodelistItem Codelist3Value { get; set; }

        public CodelistItem Codelist4Value { get; set; }

        public CodelistItem Codelist5Value { get; set; }

        public CodelistItem Codelist6Value { get; set; }

        public string TextField { get; set; }

        public int? IntegerField { get; set; }

        public decimal? DecimalField { get; set; }

        public string Note { get; set; }

        /// <summary>
        /// Static and uncached here: every read calls CustomLabelLoader again.
        /// </summary>
        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomText); }
        }

        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomInteger); }
        }

        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCustomDecimal); }
        }

        public static string Codelist1Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist1); }
        }

        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist2); }
        }

        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist3); }
        }

        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist4); }
        }

        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist5); }
        }

        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementCodelist6); }
        }

        /// <summary>
        /// Static and independent of any draft: it builds a DatabaseIdGenerator from the user's
        /// device and asks it for the next prefixed id of the ProductMoveId table; the number is
        /// not stored on any draft here.
        /// </summary>
        public static string GetFollowingPosMaterialMovementNumberForUser(User user)
        {
            return new DatabaseIdGenerator(user.Device).GetNextTabIdWithPrefix(DatabaseTable.ProductMoveId);
        }

        public EditablePosMaterialPickupMovementItemCollection PickupItems
        {
            get { return _pickupItems.Value; }
        }

        public bool CanEditProposedDate()
        {
            return Type.Equals(PosMaterialMovementType.PickupRequest) ||
                   Type.Equals(PosMaterialMovementType.DeliveryRequest);
        }

        public PosMaterialPickupMovementValidation Validate()
        {
            PosMaterialPickupMovementValidation posMaterialPickupMovementValidation =
                new PosMaterialPickupMovementValidation();
            // Compares calendar days only, so today passes and yesterday fails. A non-request
            // draft created before midnight fails once the day changes, and because its date
            // cannot be edited it cannot pass again.
            if (ProposedDate.Date < CurrentDateTime.Instance.Get().Date)
            {
                posMaterialPickupMovementValidation.AddFailedValidation(
                    new PosMaterialPickupMovementValidationResult(ValidationResultType.Error,
                        PosMaterialPickupMovementValidationFailure.ProposedDateInThePastIsNotAllowed));
            }
            // When the date passes, the result carries no failures; Save reads only its Result.
            return posMaterialPickupMovementValidation;
        }

        public PosMaterialMovement Save()
        {
            // The permission check runs before validation, so a user with no permission gets the
            // exception even for an invalid draft.
            CheckIfUserHasPermissionToPerformPickupMovement();
            if (!Validate().Result)
            {
                // Both failure paths throw InvalidOperationException without a message, so a
                // caller cannot tell them apart from the exception alone.
                throw new InvalidOperationException();
            }
            // Reached only after both checks pass; the repository receives the whole draft, so
            // items, codelist values and fields must be filled in before calling.
            return _posMaterialMovementRepository.Value.SavePosMaterialPickupMovement(this, false, true);
        }

        public PrintFile Print(PosMaterialMovementTakePrintTemplate printTemplate,
            PrintEngineExportType printEngineExportType)
        {
            // The draft is stored through the printing repository before printing, since the print
            // engine receives only the internal id as "ProdMoveID" and not this object.
            _posMaterialPrintingRepository.Value.Save(this, Activity);
            byte[] printEngineFile = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate,
                printEngineExportType,
                new PrintEngineParameter("ProdMoveID", _posMaterialMovementInternalId));
            // Print runs neither Validate nor the permission check, so a draft that Save would
            // reject can still be printed.
            return new PrintFile(printEngineFile, printTemplate, printEngineExportType, Customer);
        }

        private void CheckIfUserHasPermissionToPerformPickupMovement()
        {
            // Each flag counts as allowed whenever its value is anything other than Disabled.
            bool withSerialNumberCanBePerformed = !Activity.User.Configuration.IsCreatePosMaterialPickupMovementWithSerialNumberAllowed
                .Equals(PosMaterialMovementPermission.Disabled);
            bool withoutSerialNumberCanBePerformed = !Activity.User.Configuration.IsCreatePosMaterialPickupMovementWithoutSerialNumberAllowed
                .Equals(PosMaterialMovementPermission.Disabled);
            // Throws only when both kinds are disabled; one allowed kind is enough, and the
            // serial-number types of the actual items are not compared with the flags.
            if (!withSerialNumberCanBePerformed && !withoutSerialNumberCanBePerformed)
            {
                throw new InvalidOperationException();
            }
        }
    }
}
