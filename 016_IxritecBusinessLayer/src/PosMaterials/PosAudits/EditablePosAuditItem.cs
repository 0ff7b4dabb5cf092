/*
 * Base class for one line of a POS audit, shared by the serial-number and non-serial item types.
 * It records an expected quantity fixed at creation and a counted Quantity, and from the two it
 * classifies the item as new, missing or found. That state picks which system form an attached
 * FormAnswer must belong to. Form definitions are fetched lazily per item through the system form
 * repository for the audit's user and activity. Codelist value collections are static and loaded
 * once for all items, while labels are read again on each access. Subclasses supply the
 * serial-number type and their own Validate, built on IsItemMissing and IsFormAnswerValid.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Forms.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public abstract class EditablePosAuditItem
    {
        private readonly int _posAuditItemInternalId;
        private readonly EditablePosAudit _editablePosAudit;
        private readonly Product _product;
        /// <summary>
        /// Each static codelist collection is loaded on the first read of its PossibleValues
        /// property and then shared by every item for the lifetime of the type.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> Codelist1Collection =
            new Lazy<CodelistItemCollection>(()=> new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist1));

        private static readonly Lazy<CodelistItemCollection> Codelist2Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist2));

        private static readonly Lazy<CodelistItemCollection> Codelist3Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist3));

        private static readonly Lazy<CodelistItemCollection> Codelist4Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist4));

        private static readonly Lazy<CodelistItemCollection> Codelist5Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist5));

        private static readonly Lazy<CodelistItemCollection> Codelist6Collection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosMaterialMovementItemCodelist6));

        /// <summary>
        /// Null for items created from a bare Product. The collection and the audit's completeness
        /// check use this to tell existing materials from new finds.
        /// </summary>
        private readonly PosMaterial _posMaterial;

        private readonly Lazy<FormDefinition> _formDefinitionForFoundPosMaterial;
        private readonly Lazy<FormDefinition> _formDefinitionForNewMaterial;
        private readonly Lazy<FormDefinition> _formDefinitionForMissingPosMaterial;
        private static readonly Lazy<CodelistItemCollection> ReasonCollection =
            new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.PosAuditItemReason));

        private readonly Lazy<SystemFormRepository> _systemFormRepository;

        /// <summary>
        /// The three form definitions are wrapped in Lazy, so the repository is queried only when a
        /// property is read or IsFormAnswerValid needs one, and at most once per definition per
        /// item.
        /// </summary>
        protected EditablePosAuditItem(
            int posAuditItemInternalId,
            EditablePosAudit editablePosAudit,
            Product product,
            decimal expectedQuantity)
        {
            _posAuditItemInternalId = posAuditItemInternalId;
            _editablePosAudit = editablePosAudit;
            _product = product;
            _systemFormRepository = new Lazy<SystemFormRepository>(()=> new SystemFormRepository());
            _formDefinitionForFoundPosMaterial =
                new Lazy<FormDefinition>(
                    () => GetSystemForm(FormAvailableAt.POSAuditProductMatch));
            _formDefinitionForNewMaterial =
                new Lazy<FormDefinition>(
                    () => GetSystemForm(FormAvailableAt.POSAuditProductNewFound));
            _formDefinitionForMissingPosMaterial =
                new Lazy<FormDefinition>(
                    () => GetSystemForm(FormAvailableAt.POSAuditProductMissing));
            ExpectedQuantity = expectedQuantity;
        }

        /// <summary>
        /// The Product overload runs first and _posMaterial is assigned afterwards, so Product and
        /// PosMaterial both come from the same argument.
        /// </summary>
        protected EditablePosAuditItem(
            int posAuditItemInternalId,
            EditablePosAudit editablePosAudit,
            PosMaterial posMaterial,
            decimal expectedQuantity)
            : this(posAuditItemInternalId, editablePosAudit, (Product)posMaterial, expectedQuantity)
        {
            _posMaterial = posMaterial;
        }

        internal PosMaterial PosMaterial
        {
            get { return _posMaterial; }
        }

        public int PosAuditItemInternalId
        {
            get { return _posAuditItemInternalId; }
        }

        public Product Product
        {
            get { return _product; }
        }

        public CodelistItem Codelist1Value { get; set; }

        public CodelistItem Codelist2Value { get; set; }

        public CodelistItem Codelist3Value { get; set; }

        public CodelistItem Codelist4Value { get; set; }

        public CodelistItem Codelist5Value { get; set; }

        public CodelistItem Codelist6Value { get; set; }

        /// <summary>
        /// The labels are not cached: each read calls CustomLabelLoader again.
        /// </summary>
        public static string Codelist1Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist1); }
        }

        public static string Codelist2Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist2); }
        }

        public static string Codelist3Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist3); }
        }

        public static string Codelist4Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist4); }
        }

        public static string Codelist5Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist5); }
        }

        public static string Codelist6Label
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCodelist6); }
        }

        public static string TextFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomText); }
        }

        public static string IntegerFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomInteger); }
        }

        public static string DecimalFieldLabel
        {
            get { return CustomLabelLoader.GetLabel(CustomLabel.PosMaterialMovementItemCustomDecimal); }
        }

        public string TextField { get; set; }

        public int? IntegerField { get; set; }

        public decimal? DecimalField { get; set; }

        public FormAnswer FormAnswer { get; set; }

        public CodelistItem Reason { get; set; }

        /// <summary>
        /// Starts at zero, so an existing material counts as missing until a positive count is
        /// entered.
        /// </summary>
        public decimal Quantity { get; set; }

        /// <summary>
        /// Fixed at construction: 1 for a serial-number material, the material's stored quantity
        /// for a non-serial one, and 0 for a new product.
        /// </summary>
        public decimal ExpectedQuantity { get; private set; }

        public string Note { get; set; }

        public FormDefinition FormDefinitionForFoundPosMaterial
        {
            get { return _formDefinitionForFoundPosMaterial.Value; }
        }

        public FormDefinition FormDefinitionForNewMaterial
        {
            get { return _formDefinitionForNewMaterial.Value; }
        }

        public FormDefinition FormDefinitionForMissingPosMaterial
        {
            get { return _formDefinitionForMissingPosMaterial.Value; }
        }

        public static CodelistItemCollection Codelist1PossibleValues
        {
            get { return Codelist1Collection.Value; }
        }

        public static CodelistItemCollection Codelist2PossibleValues
        {
            get { return Codelist2Collection.Value; }
        }

        public static CodelistItemCollection Codelist3PossibleValues
        {
            get { return Codelist3Collection.Value; }
        }

        public static CodelistItemCollection Codelist4PossibleValues
        {
            get { return Codelist4Collection.Value; }
        }

        public static CodelistItemCollection Codelist5PossibleValues
        {
            get { return Codelist5Collection.Value; }
        }

        public static CodelistItemCollection Codelist6PossibleValues
        {
            get { return Codelist6Collection.Value; }
        }

        public static CodelistItemCollection ReasonPossibleValues
        {
            get { return ReasonCollection.Value; }
        }

        public abstract PosMaterialSerialNumberType PosMaterialSerialNumberType { get; }

        /// <summary>
        /// New means nothing was expected but something was counted. Expected 0 with quantity 2
        /// gives true, while expected 0 with quantity 0 gives false.
        /// </summary>
        internal bool IsItemNew()
        {
            return ExpectedQuantity == decimal.Zero && Quantity > decimal.Zero;
        }

        /// <summary>
        /// The mirror case: expected 3 with quantity 0 gives true. Expected 3 with quantity 1, or
        /// expected 0 with quantity 0, is neither new nor missing and falls to the found form.
        /// </summary>
        protected bool IsItemMissing()
        {
            return Quantity == decimal.Zero && ExpectedQuantity > decimal.Zero;
        }

        /// <summary>
        /// No answer counts as valid. With an answer, its definition id must equal that of the form
        /// for the current state, and if no system form exists for that state, any answer fails.
        /// Because the state follows Quantity, changing Quantity after answering can turn a valid
        /// answer invalid.
        /// </summary>
        protected bool IsFormAnswerValid()
        {
            bool formAnswerIsValid = true;
            if (FormAnswer != null)
            {
                FormDefinition correctFormDefinition = GetCorrectFormDefinition();
                formAnswerIsValid = correctFormDefinition != null &&
                    FormAnswer.FormDefinition.FormDefinitionInternalId == correctFormDefinition.FormDefinitionInternalId;
            }
            return formAnswerIsValid;
        }

        private FormDefinition GetCorrectFormDefinition()
        {
            FormDefinition formDefinition;
            if (IsItemNew())
            {
                formDefinition = FormDefinitionForNewMaterial;
            }
            else
            {
                if (IsItemMissing())
                {
                    formDefinition = FormDefinitionForMissingPosMaterial;
                }
                else
                {
                    formDefinition = FormDefinitionForFoundPosMaterial;
                }
            }
            return formDefinition;
        }

        /// <summary>
        /// Looks up the system form for the audit's user and activity and the user's default sales
        /// team at the given point. A found definition has answer saving and deleting switched off
        /// before it is returned, and a null result passes through unchanged.
        /// </summary>
        private FormDefinition GetSystemForm(FormAvailableAt formAvailableAt)
        {
            var user = _editablePosAudit.Activity.User;
            FormDefinition formDefinition = _systemFormRepository.Value.GetSystemForm(user,
                _editablePosAudit.Activity, user.DefaultSalesTeam, formAvailableAt);
            if (formDefinition != null)
            {
                formDefinition.AllowedAnswersSave = false;
                formDefinition.AllowedAnswersDelete = false;
            }
            return formDefinition;
        }
    }
}
