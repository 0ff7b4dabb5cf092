/*
 * Holds an in-progress audit of a customer's point-of-sale materials and turns it into a saved
 * FinalPosAudit. The audit owns a lazily created item collection. Items are added there and each
 * item checks itself, while Validate combines their results with a check that every customer
 * material in scope has an item. Save runs the permission check, then Validate, then the
 * repository save, copies the new database id back and raises AfterSaved. Print instead stores the
 * current state for printing and renders it by a temporary GUID id. A null material type at
 * construction makes this a full audit, while a given type limits both the added items and the
 * completeness check to that type.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PosMaterials.PosAudits.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using EventHandler=System.EventHandler;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class EditablePosAudit : IPosAudit
    {
        private readonly CustomerActivity _customerActivity;
        private readonly Customer _customer;
        private readonly Lazy<EditablePosAuditItemCollection> _auditItems;
        private readonly Lazy<PosAuditRepository> _posAuditRepository;
        private readonly Lazy<PosAuditPrintingRepository> _posAuditPrintingRepository;
        private readonly string _posDetailInternalId;
        private readonly CodelistItem _posMaterialType;
        /// <summary>
        /// True when no material type was given. It decides which permission Save needs and whether
        /// the completeness check loads all of the customer's materials or only those of one type.
        /// </summary>
        private readonly bool _isFullAudit;

        /// <summary>
        /// Raised only after a successful save, with the FinalPosAudit as sender and null event
        /// args. It is not raised when Save throws.
        /// </summary>
        internal event EventHandler AfterSaved;

        internal EditablePosAudit(CustomerActivity customerActivity,
            Customer customer,
            CodelistItem posMaterialType = null)
        {
            _customerActivity = customerActivity;
            _customer = customer;
            // The collection receives this audit so it can read PosMaterialType when checking
            // added items. It is created on the first read of PosAuditItems.
            _auditItems = new Lazy<EditablePosAuditItemCollection>(() => new EditablePosAuditItemCollection(this));
            _posAuditRepository = new Lazy<PosAuditRepository>(() => new PosAuditRepository());
            _posAuditPrintingRepository = new Lazy<PosAuditPrintingRepository>(()=> new PosAuditPrintingRepository());
            // A fresh GUID per instance, used as the print parameter. Unlike PosDetailInternalId,
            // it exists before any save.
            _posDetailInternalId = Guid.NewGuid().ToString();
            _posMaterialType = posMaterialType;
            _isFullAudit = posMaterialType == null;
        }

        internal string TemporaryPosAuditInternalId
        {
            get { return _posDetailInternalId; }
        }

        public string TextField { get; set; }

        public int? IntegerField { get; set; }

        public decimal? DecimalField { get; set; }

        public CustomerActivity Activity
        {
            get { return _customerActivity; }
        }

        public Customer Customer
        {
            get { return _customer; }
        }

        public bool IsReadOnly
        {
            [DebuggerStepThrough]
            get { return false; }
        }

        /// <summary>
        /// Null until Save succeeds, then set from the FinalPosAudit returned by the repository.
        /// </summary>
        public int? PosDetailInternalId
        {
            get; internal set;
        }

        public EditablePosAuditItemCollection PosAuditItems
        {
            get { return _auditItems.Value; }
        }

        public CodelistItem PosMaterialType
        {
            get { return _posMaterialType; }
        }

        public bool IsFullAudit
        {
            get { return _isFullAudit; }
        }

        /// <summary>
        /// The audit is stored through the printing repository before the engine runs, and the
        /// engine gets the temporary GUID as POSAuditID. So printing works on an unsaved audit, and
        /// it skips both validation and the permission check.
        /// </summary>
        public PrintFile Print(PosAuditPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            _posAuditPrintingRepository.Value.Save(this, Activity);
            byte[] result = BusinessLayerStateInternal.Instance.PrintEngine.Print(printTemplate, printEngineExportType,
                new PrintEngineParameter("POSAuditID", _posDetailInternalId));
            return new PrintFile(result, printTemplate, printEngineExportType, Customer);
        }

        /// <summary>
        /// The order matters: permission first, then validation, and only then the repository, so
        /// nothing is written for a user lacking rights or for an invalid audit. Both of those
        /// failures throw InvalidOperationException.
        /// </summary>
        public FinalPosAudit Save()
        {
            CheckIfUserHasPermissionToPerformAudit();
            PosAuditValidation posAuditValidation = Validate();

            if (!posAuditValidation.Result)
            {
                throw new InvalidOperationException("EditablePosAudit is not valid !");
            }

            FinalPosAudit posAudit = _posAuditRepository.Value.SavePosAudit(this);
            PosDetailInternalId = posAudit.PosDetailInternalId;
            if (AfterSaved != null)
            {
                AfterSaved.Invoke(posAudit, null);
            }
            return posAudit;
        }

        /// <summary>
        /// Runs both checks without stopping at the first failure, so the returned object can
        /// report failing items and unaudited materials together.
        /// </summary>
        public PosAuditValidation Validate()
        {
            var posAuditValidation = new PosAuditValidation();

            if (PosAuditItems.Any(x => !IsItemValid(x)))
            {
                posAuditValidation.AddFailedValidation(new PosAuditValidationResult(
                    PosAuditValidationFailure.OneOrMorePosAuditItemValidationsFailed));
            }

            if (!AreAllPosMaterialsAudited())
            {
                posAuditValidation.AddFailedValidation(new PosAuditValidationResult(
                    PosAuditValidationFailure.OneOrMorePosMaterialsAreNotAudited));
            }

            return posAuditValidation;
        }

        /// <summary>
        /// Collects the PosMaterial ids covered by items, then loads the customer's materials in
        /// scope and returns false at the first one not covered. Example: the customer has
        /// materials 5 and 7, and the items cover 5 and a new product, so 7 is uncovered and the
        /// result is false. Items for materials outside the scope do not matter, and an empty scope
        /// gives true.
        /// </summary>
        private bool AreAllPosMaterialsAudited()
        {
            bool result = true;
            var auditedPosMaterials = new HashSet<int>();

            foreach (EditablePosAuditItem posAuditItem in PosAuditItems)
            {
                // Items made from a bare Product (new finds) have no PosMaterial and cannot cover
                // a customer material.
                if (posAuditItem.PosMaterial != null)
                {
                    auditedPosMaterials.Add(posAuditItem.PosMaterial.PosMaterialInternalId);
                }
            }

            var customerPosMaterials = _customer.PosMaterials;

            if (IsFullAudit)
            {
                customerPosMaterials.LoadItems();
            }
            else
            {
                var customerPosMaterialsFilterBuilder = new PosMaterialCollectionFilterBuilder();
                customerPosMaterialsFilterBuilder.FilterPosMaterialsWithPosMaterialType(PosMaterialType);
                customerPosMaterials.LoadItems(customerPosMaterialsFilterBuilder);
            }

            foreach (PosMaterial posMaterial in customerPosMaterials)
            {
                if (!auditedPosMaterials.Contains(posMaterial.PosMaterialInternalId))
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// The two Validate methods are not virtual, hence the branch and cast. Each shown subclass
        /// returns a fixed serial-number type that matches its own class, so the cast fits.
        /// </summary>
        private bool IsItemValid(EditablePosAuditItem editablePosAuditItem)
        {
            bool isAuditItemValid;
            if (editablePosAuditItem.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber)
            {
                var posAuditItemWithSerialNumber = (EditablePosAuditItemWithSerialNumber)editablePosAuditItem;
                
                isAuditItemValid = posAuditItemWithSerialNumber.Validate().Result;
            }
            else
            {
                var posAuditItemWithoutSerialNumber = (EditablePosAuditItemWithoutSerialNumber)editablePosAuditItem;

                isAuditItemValid = posAuditItemWithoutSerialNumber.Validate().Result;
            }
            return isAuditItemValid;
        }

        private void CheckIfUserHasPermissionToPerformAudit()
        {
            // A full audit needs only the create-audit flag. A partial audit needs that flag and
            // the partial-audit flag.
            if (!Activity.User.Configuration.IsCreatePosAuditAllowed ||
                (!IsFullAudit && !Activity.User.Configuration.IsCreatePartialPosAuditAllowed))
            {
                throw new InvalidOperationException();
            }
        }
    }
}
