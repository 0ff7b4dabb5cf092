/*
 * Wraps one customer visit held by a remote planning service and converts it between that
 * service's XML and the ICustomerActivity interface. An instance is built from a service
 * Appointment element, from a start, end, customer and subordinate, or from edited data plus an
 * existing activity. GetXmlString turns it back into an Appointment document, either from its own
 * state or from an EditableCustomerActivityData. Each codelist-valued property keeps an integer
 * key next to an optional resolved item, and on read it looks the item up in the matching
 * possible-values collection when only the key is known. Customer, User and Source load whole
 * collections on first access and cache what they find, while Copy, Save, GetAttendingContacts and
 * the two duration-related properties throw.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml.Linq;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService
{
    using ActivityPriority = Ixritec.BusinessLayer.Activities.ActivityPriority;
    using RelatedEntity = Ixritec.BusinessLayer.Activities.RelatedEntity;
    /// <summary>
    /// Service-backed visit: IsFromLocalDatabase is false, RelatedEntity is Customer and SourceType
    /// is Subordinate. State lives in plain fields and auto-properties, filled by one of the three
    /// constructors and changed later through setters or TransferDataFromEditableActivityData.
    /// </summary>
    internal class CustomerActivityFromService : Activities.ExternalActivitySupport.ICustomerActivity
    {
        /// <summary>
        /// Local names of the Appointment's child elements, combined with a namespace before each
        /// lookup or creation. The mapping is not by name: the Id element carries
        /// ActivityInternalId, RealId carries the string Id, and CancelReason carries
        /// NoVisitReason.
        /// </summary>
        private const string ActivityInternalIdNodeIdentifier = "Id";
        private const string CancelReasonNodeIdentifier = "CancelReason";
        private const string Codelist1NodeIdentifier = "Codelist1";
        private const string Codelist2NodeIdentifier = "Codelist2";
        private const string Codelist3NodeIdentifier = "Codelist3";
        private const string Codelist4NodeIdentifier = "Codelist4";
        private const string Codelist5NodeIdentifier = "Codelist5";
        private const string Codelist6NodeIdentifier = "Codelist6";
        private const string CustomerIdNodeIdentifier = "CustomerId";
        private const string CustomerInfoNodeIdentifier = "CustomerInfo";
        private const string DateTimeNodeIdentifier = "DateTime";
        private const string DescriptionNodeIdentifier = "Description";
        private const string EndNodeIdentifier = "End";
        private const string FlagsNodeIdentifier = "Flags";
        /// <summary>
        /// ChangedByUser is only written, always from the session's current user; the reading
        /// constructor never looks at it.
        /// </summary>
        private const string ChangedByUserNodeIdentifier = "ChangedByUser";
        private const string NoOrderReasonNodeIdentifier = "NoOrderReason";
        private const string OutOfPositionStartReasonNodeIdentifier = "OutOfPositionStartReason";
        private const string OutOfPositionEndReasonNodeIdentifier = "OutOfPositionEndReason";
        private const string NoteNodeIdentifier = "Note";
        /// <summary>
        /// OffsetMinutes is only written, next to each UTC DateTime; reading takes the DateTime
        /// child of Start and End alone.
        /// </summary>
        private const string OffsetMinutesNodeIdentifier = "OffsetMinutes";
        private const string PriorityNodeIdentifier = "Priority";
        private const string PurposeNodeIdentifier = "Purpose";
        private const string RealIdNodeIdentifier = "RealId";
        private const string ReservedDecimalNodeIdentifier = "ReservedDecimal";
        private const string ReservedIntegerNodeIdentifier = "ReservedInteger";
        private const string ReservedTextNodeIdentifier = "ReservedText";
        /// <summary>
        /// Root element name, used only when building XML; the reading constructor receives the
        /// Appointment element already selected.
        /// </summary>
        private const string RootNodeName = "Appointment";
        private const string StartNodeIdentifier = "Start";
        private const string StatusNodeIdentifier = "Status";
        private const string TypeNameNodeIdentifier = "TypeName";
        private const string TypeNodeIdentifier = "Type";
        private const string UserNodeIdentifier = "UserId";

        /// <summary>
        /// Key of the NoVisitReason item, named after the CancelReason element it is read from and
        /// written to.
        /// </summary>
        private int? _cancelReasonId;
        /// <summary>
        /// Each codelist-valued property is backed by a key and an item field. The key comes from
        /// XML or from the setter; the item is set only through the setter, and the getter prefers
        /// it to a lookup by key.
        /// </summary>
        private int? _codelist1key;
        private CodelistItem _codelist1Value;
        private int? _codelist2key;
        private CodelistItem _codelist2Value;
        private int? _codelist3key;
        private CodelistItem _codelist3Value;
        private int? _codelist4key;
        private CodelistItem _codelist4Value;
        private int? _codelist5key;
        private CodelistItem _codelist5Value;
        private int? _codelist6key;
        private CodelistItem _codelist6Value;
        private Customer _customer;
        private int? _customerInternalId;
        /// <summary>
        /// Set only by the XML constructor and written back unchanged by both XML builders;
        /// instances from the other two constructors keep 0 and write Flags as 0.
        /// </summary>
        private readonly int _flags;
        private CodelistItem _noOderReason;
        private CodelistItem _outOfPositionStartReason;
        private CodelistItem _outOfPositionEndReason;
        private int? _noOrderReasonKey;
        private int? _outOfPositionStartReasonKey;
        private int? _outOfPositionEndReasonKey;
        private CodelistItem _noVisitReason;
        private CodelistItem _purpose;
        private int? _purposeKey;
        /// <summary>
        /// Cached value for Source; set by the start/end constructor or built on the first read of
        /// Source.
        /// </summary>
        private ActivitySubordinateSource _subordinate;
        private CodelistItem _type;
        private int? _typeInternalId;
        private string _typeName;
        private User _user;
        /// <summary>
        /// Not nullable: the XML constructor requires a UserId element, and the other constructors
        /// take the id from a user object.
        /// </summary>
        private int _userInternalId;


        private Activities.ExternalActivitySupport.ICustomerActivity _customerActivityImplementation;

        /// <summary>
        /// Reads one Appointment element. defaultNamespace qualifies the direct children, while
        /// Start and End each hold a DateTime child in a second, fixed namespace. Every element
        /// read through .Value must exist, otherwise a NullReferenceException is thrown; only the
        /// two OutOfPosition reason elements may be absent. Nullable integers become null on empty
        /// text, while the required ones throw a FormatException on it.
        /// </summary>
        internal CustomerActivityFromService(XElement xmlActivity, XNamespace defaultNamespace)
        {
            XNamespace xnamespaceDate = XNamespace.Get("http://schemas.datacontract.org/2004/07/System");

            // Pattern for every optional integer: an empty element gives null, text 42 gives 42,
            // and non-numeric text throws from Convert.ToInt32.
            IntegerField = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + ReservedIntegerNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + ReservedIntegerNodeIdentifier).Value);
            // Required: ActivityInternalId, UserId, Status, Priority and Flags have no empty-text
            // check, so an empty element throws here instead of giving null.
            ActivityInternalId = Convert.ToInt32(xmlActivity.Element(defaultNamespace + ActivityInternalIdNodeIdentifier).Value);
            _typeInternalId = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + TypeNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + TypeNodeIdentifier).Value);
            _userInternalId = Convert.ToInt32(xmlActivity.Element(defaultNamespace + UserNodeIdentifier).Value);
            _customerInternalId = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + CustomerIdNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + CustomerIdNodeIdentifier).Value);
            _cancelReasonId = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + CancelReasonNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + CancelReasonNodeIdentifier).Value);
            _codelist1key = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + Codelist1NodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + Codelist1NodeIdentifier).Value);
            _codelist2key = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + Codelist2NodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + Codelist2NodeIdentifier).Value);
            _codelist3key = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + Codelist3NodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + Codelist3NodeIdentifier).Value);
            _codelist4key = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + Codelist4NodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + Codelist4NodeIdentifier).Value);
            _codelist5key = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + Codelist5NodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + Codelist5NodeIdentifier).Value);
            _codelist6key = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + Codelist6NodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + Codelist6NodeIdentifier).Value);
            _noOrderReasonKey = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + NoOrderReasonNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + NoOrderReasonNodeIdentifier).Value);
            // These two elements are checked for absence before .Value is read, so a payload
            // lacking them still parses with a null key; the element is looked up as many as three
            // times in the expression.
            _outOfPositionStartReasonKey = xmlActivity.Element(defaultNamespace + OutOfPositionStartReasonNodeIdentifier) == null || string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + OutOfPositionStartReasonNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + OutOfPositionStartReasonNodeIdentifier).Value);
            _outOfPositionEndReasonKey = xmlActivity.Element(defaultNamespace + OutOfPositionEndReasonNodeIdentifier) == null || string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + OutOfPositionEndReasonNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + OutOfPositionEndReasonNodeIdentifier).Value);
            _purposeKey = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + PurposeNodeIdentifier).Value) ? (int?)null : Convert.ToInt32(xmlActivity.Element(defaultNamespace + PurposeNodeIdentifier).Value);

            var status = Convert.ToInt32(xmlActivity.Element(defaultNamespace + StatusNodeIdentifier).Value);
            // The number is cast straight to the enum with no range check, so an unknown value is
            // kept as that number. Status and OriginalStatus start from the same value.
            Status = (Ixritec.BusinessLayer.Activities.ActivityStatus)status;
            OriginalStatus = (Ixritec.BusinessLayer.Activities.ActivityStatus)status;

            // Cast the same way; GetXmlString writes (int)Priority back, so the number round-trips
            // unchanged.
            var priority = Convert.ToInt32(xmlActivity.Element(defaultNamespace + PriorityNodeIdentifier).Value);
            Priority = (ActivityPriority)priority;

            _flags = Convert.ToInt32(xmlActivity.Element(defaultNamespace + FlagsNodeIdentifier).Value);
            _typeName = xmlActivity.Element(defaultNamespace + TypeNameNodeIdentifier).Value;
            // XElement.Value returns an empty string, never null, for an empty element. The XML
            // builders skip empty strings, so CustomerInfo-like text fields read as empty are
            // omitted when written back.
            CustomerInfo = xmlActivity.Element(defaultNamespace + CustomerInfoNodeIdentifier).Value;
            Description = xmlActivity.Element(defaultNamespace + DescriptionNodeIdentifier).Value;

            // Start holds a child DateTime element in the second namespace; a missing Start or
            // DateTime element throws a NullReferenceException.
            var startXml = xmlActivity.Element(defaultNamespace + StartNodeIdentifier);
            XElement startXmlDateTime = startXml.Element(xnamespaceDate + DateTimeNodeIdentifier);
            // DateTime.Parse uses the current culture. If the text carries a UTC designator such
            // as a trailing Z, the result is converted to local time with Kind Local; the
            // OffsetMinutes sibling is not consulted.
            Start = DateTime.Parse(startXmlDateTime.Value);

            var endXml = xmlActivity.Element(defaultNamespace + EndNodeIdentifier);
            XElement endXmlDateTime = endXml.Element(xnamespaceDate + DateTimeNodeIdentifier);
            End = DateTime.Parse(endXmlDateTime.Value);

            // Note, Id and TextField are copied as text and become empty strings when their
            // elements are empty.
            Note = xmlActivity.Element(defaultNamespace + NoteNodeIdentifier).Value;
            // The string Id comes from the RealId element, not from the element named Id.
            Id = xmlActivity.Element(defaultNamespace + RealIdNodeIdentifier).Value;
            TextField = xmlActivity.Element(defaultNamespace + ReservedTextNodeIdentifier).Value;
            // Convert.ToDecimal reads the text with the invariant culture, which is the format the
            // service XML uses for decimals.
            DecimalField = string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + ReservedDecimalNodeIdentifier).Value) ? (decimal?)null : Convert.ToDecimal(xmlActivity.Element(defaultNamespace + ReservedDecimalNodeIdentifier).Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Creates a new visit for a customer and subordinate. The customer and subordinate must
        /// not be null. The status starts as Scheduled in both Status and OriginalStatus, and the
        /// priority starts as High. ActivityInternalId and Id stay null.
        /// </summary>
        internal CustomerActivityFromService(DateTime start, DateTime end, Ixritec.ApplicationLayer.Customers.Customer customer, ActivitySubordinateSource subordinate, Ixritec.ApplicationLayer.Codelists.CodelistItem defaultType)
        {
            // The subordinate and the customer supply both business objects and ids up front, so
            // Customer, User and Source can answer without a collection load for this instance.
            _subordinate = subordinate;
            Start = start;
            End = end;
            _customer = customer.BlCustomer;
            // The id is stored too, so GetXmlString can write CustomerId from the field without
            // touching the business customer.
            _customerInternalId = customer.CustomerInternalId;
            _user = subordinate.BlUser;
            _userInternalId = subordinate.UserInternalId;
            // Going through the Type setter also sets _typeInternalId; a null defaultType leaves
            // both unset and the Type element is then omitted.
            Type = defaultType == null ? null : defaultType.BlCodelistItem;
            // _flags stays 0 and ActivityInternalId stays null here, so GetXmlString writes Flags
            // as 0 and leaves out the Id element.
            Status = OriginalStatus = Ixritec.BusinessLayer.Activities.ActivityStatus.Scheduled;
            Priority = ActivityPriority.High;
        }

        /// <summary>
        /// Rebuilds a visit from edited values for an existing activity: the customer and the
        /// string Id come from the activity's wrapper, everything else from the editable data. Each
        /// codelist item is unwrapped to its business item through the setter, which also fills the
        /// key. OutOfPosition reasons, _flags and ActivityInternalId are not copied, so they stay
        /// null or 0.
        /// </summary>
        internal CustomerActivityFromService(EditableCustomerActivityData editableActivityData, CustomerActivity customerActivity)
        {
            Start = editableActivityData.Start;
            End = editableActivityData.End;
            // The wrapper's Customer must not be null, because its CustomerInternalId is read on
            // the next line.
            _customer = customerActivity.CustomerActivityWrapper.Customer;
            _customerInternalId = _customer.CustomerInternalId;
            // editableActivityData.User must not be null; its business user also supplies
            // _userInternalId.
            _user = editableActivityData.User.BlUser;
            _userInternalId = _user.UserInternalId;
            // Same null-safe unwrap for every codelist value: a null editable item leaves both the
            // business item and its key empty.
            Type = editableActivityData.Type == null ? null : editableActivityData.Type.BlCodelistItem;
            Codelist1Value = editableActivityData.Codelist1Value == null ? null : editableActivityData.Codelist1Value.BlCodelistItem;
            Codelist2Value = editableActivityData.Codelist2Value == null ? null : editableActivityData.Codelist2Value.BlCodelistItem;
            Codelist3Value = editableActivityData.Codelist3Value == null ? null : editableActivityData.Codelist3Value.BlCodelistItem;
            Codelist4Value = editableActivityData.Codelist4Value == null ? null : editableActivityData.Codelist4Value.BlCodelistItem;
            Codelist5Value = editableActivityData.Codelist5Value == null ? null : editableActivityData.Codelist5Value.BlCodelistItem;
            Codelist6Value = editableActivityData.Codelist6Value == null ? null : editableActivityData.Codelist6Value.BlCodelistItem;
            Purpose = editableActivityData.Purpose == null ? null : editableActivityData.Purpose.BlCodelistItem;
            NoOrderReason = editableActivityData.NoOrderReason == null ? null : editableActivityData.NoOrderReason.BlCodelistItem;
            NoVisitReason = editableActivityData.NoVisitReason == null ? null : editableActivityData.NoVisitReason.BlCodelistItem;
            // An edited visit is always reset to Scheduled, whatever status it had before.
            OriginalStatus = Status = Ixritec.BusinessLayer.Activities.ActivityStatus.Scheduled;
            IntegerField = editableActivityData.IntegerField;
            TextField = editableActivityData.TextField;
            DecimalField = editableActivityData.DecimalField;
            // Id keeps the existing activity's string id, so GetXmlString writes RealId for the
            // edited visit.
            Id = customerActivity.CustomerActivityWrapper.Id;
            Note = editableActivityData.Note;
            Description = editableActivityData.Description;
            // A plain cast converts the editable priority, so both sides must use the same
            // numbering.
            Priority = (ActivityPriority)editableActivityData.Priority;
        }

        /// <summary>
        /// Throws on read, as does StartOfInProgressActivity; Copy and Save throw
        /// NotSupportedException too, and GetAttendingContacts throws InvalidOperationException.
        /// </summary>
        public TimeSpan ActualDuration => throw new NotSupportedException();

        public Customer Customer
        {
            get
            {
                // Loads the full customer collection on first read when only the id is known, then
                // keeps the found customer. With neither a customer nor an id it returns null
                // without loading.
                if (_customer == null && _customerInternalId.HasValue)
                {
                    CustomerCollection customerCollection = new CustomerCollection();
                    customerCollection.LoadItems();
                    _customer = customerCollection.GetCustomerByInternalId(_customerInternalId.Value);
                }

                return _customer;
            }
        }

        public bool IsFromLocalDatabase => false;

        public RelatedEntity RelatedEntity => RelatedEntity.Customer;

        public IActivitySource Source
        {
            get
            {
                // Builds a subordinate source from the user with _userInternalId on first read. It
                // loads its own user collection and does not reuse _user, so reading both Source
                // and User can cost two loads.
                if (_subordinate == null)
                {
                    UserCollection userCollection = new UserCollection();
                    userCollection.LoadItems();
                    _subordinate = new ActivitySubordinateSource(userCollection.GetUser(_userInternalId));
                }

                return _subordinate;
            }
        }

        public ActivitySourceType SourceType => ActivitySourceType.Subordinate;

        public DateTime StartOfInProgressActivity => throw new NotSupportedException();

        /// <summary>
        /// Decimal text of ActivityInternalId, for example 4711 gives "4711"; null for visits
        /// without one, such as those from the start/end constructor.
        /// </summary>
        public string UniqueIdentifier
        {
            get
            {
                string uniqueId = null;

                if (ActivityInternalId.HasValue)
                {
                    uniqueId = ActivityInternalId.Value.ToString();
                }

                return uniqueId;
            }
        }

        public int? ActivityInternalId { get; internal set; }

        /// <summary>
        /// Neither of these two properties is assigned anywhere in the class, so ActivityStepGroups
        /// reads as null and HasLockedSequenceOfActivitySteps as false.
        /// </summary>
        public ActivityStepGroupCollection ActivityStepGroups { get; }

        public bool HasLockedSequenceOfActivitySteps { get; }

        /// <summary>
        /// Returns the stored item if there is one, else looks it up by key, else null. A looked-up
        /// item is not stored back in _codelist1Value, so each read that has only a key repeats
        /// LoadCodelist1 and its collection load. Codelist2Value to Codelist6Value, NoOrderReason,
        /// both OutOfPosition reasons, NoVisitReason, Purpose and Type follow the same pattern.
        /// </summary>
        public CodelistItem Codelist1Value
        {
            get
            {
                CodelistItem codelist = null;

                if (_codelist1Value == null && _codelist1key.HasValue)
                {
                    codelist = LoadCodelist1(_codelist1key.Value);
                }
                else if (_codelist1Value != null)
                {
                    codelist = _codelist1Value;
                }

                return codelist;
            }

            // Setting null clears both the item and the key, so a later read returns null and
            // GetXmlString omits the element.
            set
            {
                _codelist1Value = value;
                _codelist1key = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Same pattern as Codelist1Value, resolved through LoadCodelist2 and
        /// Activity.Codelist2PossibleValues.
        /// </summary>
        public CodelistItem Codelist2Value
        {
            get
            {
                CodelistItem codelist = null;

                if (_codelist2Value == null && _codelist2key.HasValue)
                {
                    codelist = LoadCodelist2(_codelist2key.Value);
                }
                else if (_codelist2Value != null)
                {
                    codelist = _codelist2Value;
                }

                return codelist;
            }

            set
            {
                _codelist2Value = value;
                _codelist2key = value?.CodelistItemInternalId;
            }
        }

        public CodelistItem Codelist3Value
        {
            get
            {
                CodelistItem codelist = null;

                if (_codelist3Value == null && _codelist3key.HasValue)
                {
                    codelist = LoadCodelist3(_codelist3key.Value);
                }
                else if (_codelist3Value != null)
                {
                    codelist = _codelist3Value;
                }

                return codelist;
            }

            set
            {
                _codelist3Value = value;
                _codelist3key = value?.CodelistItemInternalId;
            }
        }

        public CodelistItem Codelist4Value
        {
            get
            {
                CodelistItem codelist = null;

                if (_codelist4Value == null && _codelist4key.HasValue)
                {
                    codelist = LoadCodelist4(_codelist4key.Value);
                }
                else if (_codelist4Value != null)
                {
                    codelist = _codelist4Value;
                }

                return codelist;
            }

            set
            {
                _codelist4Value = value;
                _codelist4key = value?.CodelistItemInternalId;
            }
        }

        public CodelistItem Codelist5Value
        {
            get
            {
                CodelistItem codelist = null;

                if (_codelist5Value == null && _codelist5key.HasValue)
                {
                    codelist = LoadCodelist5(_codelist5key.Value);
                }
                else if (_codelist5Value != null)
                {
                    codelist = _codelist5Value;
                }

                return codelist;
            }

            set
            {
                _codelist5Value = value;
                _codelist5key = value?.CodelistItemInternalId;
            }
        }

        public CodelistItem Codelist6Value
        {
            get
            {
                CodelistItem codelist = null;

                if (_codelist6Value == null && _codelist6key.HasValue)
                {
                    codelist = LoadCodelist6(_codelist6key.Value);
                }
                else if (_codelist6Value != null)
                {
                    codelist = _codelist6Value;
                }

                return codelist;
            }

            set
            {
                _codelist6Value = value;
                _codelist6key = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Read from the XML but never written by either XML builder.
        /// </summary>
        public string CustomerInfo { get; set; }

        public decimal? DecimalField { get; set; }

        public string Description { get; set; }

        public DateTime? End { get; private set; }

        /// <summary>
        /// Get-only: set by the XML constructor from RealId or by the edited-data constructor from
        /// the wrapper; TransferDataFromEditableActivityData leaves it unchanged.
        /// </summary>
        public string Id { get; }

        public int? IntegerField { get; set; }

        /// <summary>
        /// Backed by _noOderReason and _noOrderReasonKey and resolved from
        /// CustomerActivity.NoOrderReasonPossibleValues.
        /// </summary>
        public CodelistItem NoOrderReason
        {
            get
            {
                CodelistItem codelist = null;

                if (_noOderReason == null && _noOrderReasonKey.HasValue)
                {
                    codelist = LoadNoOrderReason(_noOrderReasonKey.Value);
                }
                else if (_noOderReason != null)
                {
                    codelist = _noOderReason;
                }

                return codelist;
            }

            set
            {
                _noOderReason = value;
                _noOrderReasonKey = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Key may be null when the XML had no OutOfPositionStartReason element; the edited-data
        /// constructor never sets it.
        /// </summary>
        public CodelistItem OutOfPositionStartReason
        {
            get
            {
                CodelistItem codelist = null;

                if (_outOfPositionStartReason == null && _outOfPositionStartReasonKey.HasValue)
                {
                    codelist = LoadOutOfPositionStartReason(_outOfPositionStartReasonKey.Value);
                }
                else if (_outOfPositionStartReason != null)
                {
                    codelist = _outOfPositionStartReason;
                }

                return codelist;
            }

            set
            {
                _outOfPositionStartReason = value;
                _outOfPositionStartReasonKey = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Not part of the service XML; kept on this object only.
        /// </summary>
        public string CancelReasonProof { get; set; }

        /// <summary>
        /// Same pattern as OutOfPositionStartReason, resolved from
        /// CustomerActivity.OutOfPositionEndReasonPossibleValues.
        /// </summary>
        public CodelistItem OutOfPositionEndReason
        {
            get
            {
                CodelistItem codelist = null;

                if (_outOfPositionEndReason == null && _outOfPositionEndReasonKey.HasValue)
                {
                    codelist = LoadOutOfPositionEndReason(_outOfPositionEndReasonKey.Value);
                }
                else if (_outOfPositionEndReason != null)
                {
                    codelist = _outOfPositionEndReason;
                }

                return codelist;
            }

            set
            {
                _outOfPositionEndReason = value;
                _outOfPositionEndReasonKey = value?.CodelistItemInternalId;
            }
        }

        public string Note { get; set; }
        /// <summary>
        /// Backed by _noVisitReason and _cancelReasonId; this is the value read from and written to
        /// the CancelReason element.
        /// </summary>
        public CodelistItem NoVisitReason
        {
            get
            {
                CodelistItem codelist = null;

                if (_noVisitReason == null && _cancelReasonId.HasValue)
                {
                    codelist = LoadNoVisitReason(_cancelReasonId.Value);
                }
                else if (_noVisitReason != null)
                {
                    codelist = _noVisitReason;
                }

                return codelist;
            }

            set
            {
                _noVisitReason = value;
                _cancelReasonId = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Settable on its own; every constructor starts it equal to Status, and neither XML
        /// builder writes it.
        /// </summary>
        public Ixritec.BusinessLayer.Activities.ActivityStatus OriginalStatus { get; set; }

        public ActivityPriority Priority { get; set; }

        /// <summary>
        /// Resolved from CustomerActivity.PurposePossibleValues via LoadPurpose.
        /// </summary>
        public CodelistItem Purpose
        {
            get
            {
                CodelistItem codelist = null;

                if (_purpose == null && _purposeKey.HasValue)
                {
                    codelist = LoadPurpose(_purposeKey.Value);
                }
                else if (_purpose != null)
                {
                    codelist = _purpose;
                }

                return codelist;
            }

            set
            {
                _purpose = value;
                _purposeKey = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Nullable, yet GetXmlString() calls Start.Value and End.Value, so both must be set before
        /// serializing. They change only through the constructors, SetStartDateAsync,
        /// SetEndDateAsync or TransferDataFromEditableActivityData.
        /// </summary>
        public DateTime? Start { get; private set; }

        public Ixritec.BusinessLayer.Activities.ActivityStatus Status { get; set; }

        public string TextField { get; set; }

        /// <summary>
        /// Resolved from CustomerActivity.AllAvailableTypes via LoadType.
        /// </summary>
        public CodelistItem Type
        {
            get
            {
                CodelistItem codelist = null;

                if (_type == null && _typeInternalId.HasValue)
                {
                    codelist = LoadType(_typeInternalId.Value);
                }
                else if (_type != null)
                {
                    codelist = _type;
                }

                return codelist;
            }

            set
            {
                _type = value;
                _typeInternalId = value?.CodelistItemInternalId;
            }
        }

        /// <summary>
        /// Assigns synchronously and returns an already completed task; Task.FromResult(true) only
        /// serves as that completed Task.
        /// </summary>
        public Task SetStartDateAsync(DateTime? startDate)
        {
            Start = startDate;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Same as SetStartDateAsync; passing null makes the next GetXmlString() call throw at
        /// End.Value.
        /// </summary>
        public Task SetEndDateAsync(DateTime? endDate)
        {
            End = endDate;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Loads all users on first read when _user is null and keeps the found user. Unlike
        /// Customer it always attempts the load, because _userInternalId has no null state.
        /// </summary>
        public User User
        {
            get
            {
                if (_user == null)
                {
                    UserCollection userCollection = new UserCollection();
                    userCollection.LoadItems();
                    _user = userCollection.GetUser(_userInternalId);
                }

                return _user;
            }

            // value must not be null, because its UserInternalId is read to keep the id field in
            // step with the object.
            private set
            {
                _user = value;
                _userInternalId = value.UserInternalId;
            }
        }

        public Ixritec.BusinessLayer.Activities.CustomerActivity Copy()
        {
            throw new NotSupportedException();
        }

        public ActivityAttendingContactCollection GetAttendingContacts(User user)
        {
            throw new InvalidOperationException();
        }

        public void Save(User user, GeographicCoordinates currentPosition = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Loads the possible no-visit reasons filtered to those without a mandatory photo and
        /// returns a validation object built from this visit, the requested status and an editable
        /// flag.
        /// </summary>
        [SchedulerInvocationRequired]
        public Activities.ExternalActivitySupport.ICustomerActivityValidation Validate(Ixritec.BusinessLayer.Activities.ActivityStatus validateStatus, GeographicCoordinates currentPosition = null)
        {
            NoVisitReasonCodelistItemCollection noVisitReasonCodelistItems = Ixritec.BusinessLayer.Activities.Activity.NoVisitReasonPossibleValues;

            var noVisitReasonCollectionFilterBuilder = new NoVisitReasonCodelistItemCollectionFilterBuilder();
            noVisitReasonCollectionFilterBuilder.FilterCodelistsWithoutMandatoryPhotoOnly();
            noVisitReasonCodelistItems.LoadItems(noVisitReasonCollectionFilterBuilder);

            // Editable only when more than one reason survives the filter: zero or one item gives
            // false, two or more give true.
            bool isEditable = noVisitReasonCodelistItems.Count > 1;
            return new CustomerActivityFromServiceValidation(this, validateStatus, isEditable);
        }

        /// <summary>
        /// Serializes this object's current state into an Appointment document. It reads
        /// properties, so lazy lookups of codelists and the user happen here. The body runs as a
        /// delegate passed to CustomTaskScheduler.Schedule; xdoc is captured by that delegate and
        /// turned into text only after the awaited task completes. Optional values are omitted when
        /// null or empty, while ChangedByUser, End, Flags, Priority, Start, Status and UserId are
        /// always written.
        /// </summary>
        internal async Task<string> GetXmlString()
        {
            XNamespace xnamespace = XNamespace.Get("http://schemas.ixritec.com/ActivityPlanning/v42");
            XNamespace xnamespaceDate = XNamespace.Get("http://schemas.datacontract.org/2004/07/System");
            // Taken once and used for both the End and the Start offsets.
            TimeZoneInfo localZone = TimeZoneInfo.Local;
            XDocument xdoc = new XDocument(new object[] { new XElement(xnamespace + RootNodeName) });

            // Elements are appended in a fixed order that
            // GetXmlString(EditableCustomerActivityData) repeats element for element; a new field
            // should be added at the same place in both.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (NoVisitReason != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + CancelReasonNodeIdentifier, NoVisitReason.CodelistItemInternalId));
                }

                // ChangedByUser is the session's current user, not this visit's User; the session
                // must have a current user or this line throws.
                xdoc.Root.Add(new XElement(xnamespace + ChangedByUserNodeIdentifier, ApplicationSessionContext.Instance.CurrentUser.UserInternalId));

                if (Codelist1Value != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + Codelist1NodeIdentifier, Codelist1Value.CodelistItemInternalId));
                }

                if (Codelist2Value != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + Codelist2NodeIdentifier, Codelist2Value.CodelistItemInternalId));
                }

                if (Codelist3Value != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + Codelist3NodeIdentifier, Codelist3Value.CodelistItemInternalId));
                }

                if (Codelist4Value != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + Codelist4NodeIdentifier, Codelist4Value.CodelistItemInternalId));
                }

                if (Codelist5Value != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + Codelist5NodeIdentifier, Codelist5Value.CodelistItemInternalId));
                }

                if (Codelist6Value != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + Codelist6NodeIdentifier, Codelist6Value.CodelistItemInternalId));
                }

                // Uses the id field directly, so no customer load happens.
                if (_customerInternalId.HasValue)
                {
                    xdoc.Root.Add(new XElement(xnamespace + CustomerIdNodeIdentifier, _customerInternalId.Value));
                }

                // Empty strings are treated like null and produce no element.
                if (!string.IsNullOrEmpty(Description))
                {
                    xdoc.Root.Add(new XElement(xnamespace + DescriptionNodeIdentifier, Description));
                }

                // End.Value throws when End is null. Worked example: End at 10:00 local in a zone
                // at UTC+2 gives DateTime 08:00 with Kind Utc and OffsetMinutes 120. An End
                // already of Kind Utc is not shifted by ConvertTime. LINQ to XML writes the UTC
                // DateTime in ISO 8601 form with a trailing Z.
                TimeSpan endActivityOffset = localZone.GetUtcOffset(End.Value);
                DateTime endDateTimeUtc = TimeZoneInfo.ConvertTime(End.Value, TimeZoneInfo.Utc);
                XElement endDateTimeUtcXml = new XElement(xnamespaceDate + DateTimeNodeIdentifier, endDateTimeUtc);
                XElement endOffsetMinutesUtcXml = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, endActivityOffset.TotalMinutes);
                // The xmlns:a attribute binds the date namespace to prefix a on this element, so
                // its children serialize as a:DateTime and a:OffsetMinutes.
                XElement endXml = new XElement(xnamespace + EndNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), endDateTimeUtcXml, endOffsetMinutesUtcXml);

                xdoc.Root.Add(endXml);
                // Written even when 0, which is the case for visits not read from XML.
                xdoc.Root.Add(new XElement(xnamespace + FlagsNodeIdentifier, _flags));

                // Visits without an internal id, such as new ones from the start/end constructor,
                // get no Id element.
                if (ActivityInternalId.HasValue)
                {
                    xdoc.Root.Add(new XElement(xnamespace + ActivityInternalIdNodeIdentifier, ActivityInternalId));
                }

                if (NoOrderReason != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + NoOrderReasonNodeIdentifier, NoOrderReason.CodelistItemInternalId));
                }

                if (OutOfPositionStartReason != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + OutOfPositionStartReasonNodeIdentifier, OutOfPositionStartReason.CodelistItemInternalId));
                }

                if (OutOfPositionEndReason != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + OutOfPositionEndReasonNodeIdentifier, OutOfPositionEndReason.CodelistItemInternalId));
                }

                if (!string.IsNullOrEmpty(Note))
                {
                    xdoc.Root.Add(new XElement(xnamespace + NoteNodeIdentifier, Note));
                }

                // Priority and Status are written as their enum numbers, matching the casts in the
                // reading constructor.
                xdoc.Root.Add(new XElement(xnamespace + PriorityNodeIdentifier, (int)Priority));

                if (Purpose != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + PurposeNodeIdentifier, Purpose.CodelistItemInternalId));
                }

                if (!string.IsNullOrEmpty(Id))
                {
                    xdoc.Root.Add(new XElement(xnamespace + RealIdNodeIdentifier, Id));
                }

                // LINQ to XML writes decimals through XmlConvert in invariant form, such as 12.5,
                // which matches the invariant parse on reading.
                if (DecimalField.HasValue)
                {
                    xdoc.Root.Add(new XElement(xnamespace + ReservedDecimalNodeIdentifier, DecimalField));
                }

                if (IntegerField.HasValue)
                {
                    xdoc.Root.Add(new XElement(xnamespace + ReservedIntegerNodeIdentifier, IntegerField));
                }

                if (!string.IsNullOrEmpty(TextField))
                {
                    xdoc.Root.Add(new XElement(xnamespace + ReservedTextNodeIdentifier, TextField));
                }

                // Start gets its own offset, so across a daylight-saving change the two
                // OffsetMinutes values differ, for example 120 for End and 60 for Start.
                TimeSpan startActivityOffset = localZone.GetUtcOffset(Start.Value);
                DateTime startDateTimeUtc = TimeZoneInfo.ConvertTime(Start.Value, TimeZoneInfo.Utc);
                XElement startDateTimeUtcXml = new XElement(xnamespaceDate + DateTimeNodeIdentifier, startDateTimeUtc);
                XElement startOffsetMinutesUtcXml = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, startActivityOffset.TotalMinutes);
                XElement startXml = new XElement(xnamespace + StartNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), startDateTimeUtcXml, startOffsetMinutesUtcXml);

                xdoc.Root.Add(startXml);
                xdoc.Root.Add(new XElement(xnamespace + StatusNodeIdentifier, (int)Status));

                if (Type != null)
                {
                    xdoc.Root.Add(new XElement(xnamespace + TypeNodeIdentifier, Type.CodelistItemInternalId));
                }

                // Reading User may load the whole user collection if _user is still null.
                xdoc.Root.Add(new XElement(xnamespace + UserNodeIdentifier, User.UserInternalId));
            });

            // Runs after the scheduled delegate has finished, so the document is complete here.
            return xdoc.ToString();
        }

        /// <summary>
        /// Builds the same Appointment layout as GetXmlString(), in the same element order, but
        /// takes most values from the edited data. CustomerId, Flags, the internal id, RealId and
        /// Status still come from this object. It runs synchronously without the scheduler, and the
        /// edited Start and End are used directly rather than through .Value.
        /// </summary>
        internal string GetXmlString(EditableCustomerActivityData editableActivityData)
        {
            XNamespace xnamespaceDate = XNamespace.Get("http://schemas.datacontract.org/2004/07/System");
            XNamespace xnamespace = XNamespace.Get("http://schemas.ixritec.com/ActivityPlanning/v42");
            XDocument xdoc = new XDocument(new object[] { new XElement(xnamespace + RootNodeName) });

            if (editableActivityData.NoVisitReason != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + CancelReasonNodeIdentifier, editableActivityData.NoVisitReason.CodelistItemInternalId));
            }

            xdoc.Root.Add(new XElement(xnamespace + ChangedByUserNodeIdentifier, ApplicationSessionContext.Instance.CurrentUser.UserInternalId));

            if (editableActivityData.Codelist1Value != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + Codelist1NodeIdentifier, editableActivityData.Codelist1Value.CodelistItemInternalId));
            }

            if (editableActivityData.Codelist2Value != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + Codelist2NodeIdentifier, editableActivityData.Codelist2Value.CodelistItemInternalId));
            }

            if (editableActivityData.Codelist3Value != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + Codelist3NodeIdentifier, editableActivityData.Codelist3Value.CodelistItemInternalId));
            }

            if (editableActivityData.Codelist4Value != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + Codelist4NodeIdentifier, editableActivityData.Codelist4Value.CodelistItemInternalId));
            }

            if (editableActivityData.Codelist5Value != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + Codelist5NodeIdentifier, editableActivityData.Codelist5Value.CodelistItemInternalId));
            }

            if (editableActivityData.Codelist6Value != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + Codelist6NodeIdentifier, editableActivityData.Codelist6Value.CodelistItemInternalId));
            }

            // Customer id comes from this object, not from the edited data.
            if (_customerInternalId.HasValue)
            {
                xdoc.Root.Add(new XElement(xnamespace + CustomerIdNodeIdentifier, _customerInternalId.Value));
            }

            if (!string.IsNullOrEmpty(editableActivityData.Description))
            {
                xdoc.Root.Add(new XElement(xnamespace + DescriptionNodeIdentifier, editableActivityData.Description));
            }

            TimeZoneInfo localZone = TimeZoneInfo.Local;
            // Same UTC-plus-offset encoding as in GetXmlString(), computed from the edited End
            // with the local zone.
            TimeSpan endActivityOffset = localZone.GetUtcOffset(editableActivityData.End);
            DateTime endDateTimeUtc = TimeZoneInfo.ConvertTime(editableActivityData.End, TimeZoneInfo.Utc);
            XElement endDateTimeUtcXml = new XElement(xnamespaceDate + DateTimeNodeIdentifier, endDateTimeUtc);
            XElement endOffsetMinutesUtcXml = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, endActivityOffset.TotalMinutes);
            XElement endXml = new XElement(xnamespace + EndNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), endDateTimeUtcXml, endOffsetMinutesUtcXml);

            xdoc.Root.Add(endXml);
            xdoc.Root.Add(new XElement(xnamespace + FlagsNodeIdentifier, _flags));
            xdoc.Root.Add(new XElement(xnamespace + ActivityInternalIdNodeIdentifier, ActivityInternalId));

            if (editableActivityData.NoOrderReason != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + NoOrderReasonNodeIdentifier, editableActivityData.NoOrderReason.CodelistItemInternalId));
            }

            if (editableActivityData.OutOfPositionStartReason != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + OutOfPositionStartReasonNodeIdentifier, editableActivityData.OutOfPositionStartReason.CodelistItemInternalId));
            }

            if (editableActivityData.OutOfPositionEndReason != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + OutOfPositionEndReasonNodeIdentifier, editableActivityData.OutOfPositionEndReason.CodelistItemInternalId));
            }

            if (!string.IsNullOrEmpty(editableActivityData.Note))
            {
                xdoc.Root.Add(new XElement(xnamespace + NoteNodeIdentifier, editableActivityData.Note));
            }

            // Priority is written from the edited data by its number.
            xdoc.Root.Add(new XElement(xnamespace + PriorityNodeIdentifier, (int)editableActivityData.Priority));

            if (editableActivityData.Purpose != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + PurposeNodeIdentifier, editableActivityData.Purpose.CodelistItemInternalId));
            }

            // Id is this object's, not the edited one's.
            if (!string.IsNullOrEmpty(Id))
            {
                xdoc.Root.Add(new XElement(xnamespace + RealIdNodeIdentifier, Id));
            }

            if (editableActivityData.DecimalField.HasValue)
            {
                xdoc.Root.Add(new XElement(xnamespace + ReservedDecimalNodeIdentifier, editableActivityData.DecimalField));
            }

            if (editableActivityData.IntegerField.HasValue)
            {
                xdoc.Root.Add(new XElement(xnamespace + ReservedIntegerNodeIdentifier, editableActivityData.IntegerField));
            }

            if (!string.IsNullOrEmpty(editableActivityData.TextField))
            {
                xdoc.Root.Add(new XElement(xnamespace + ReservedTextNodeIdentifier, editableActivityData.TextField));
            }

            TimeSpan startActivityOffset = localZone.GetUtcOffset(editableActivityData.Start);
            DateTime startDateTimeUtc = TimeZoneInfo.ConvertTime(editableActivityData.Start, TimeZoneInfo.Utc);
            XElement startDateTimeUtcXml = new XElement(xnamespaceDate + DateTimeNodeIdentifier, startDateTimeUtc);
            XElement startOffsetMinutesUtcXml = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, startActivityOffset.TotalMinutes);
            XElement startXml = new XElement(xnamespace + StartNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), startDateTimeUtcXml, startOffsetMinutesUtcXml);

            xdoc.Root.Add(startXml);
            // Status comes from this object, not from the edited data.
            xdoc.Root.Add(new XElement(xnamespace + StatusNodeIdentifier, (int)Status));

            if (editableActivityData.Type != null)
            {
                xdoc.Root.Add(new XElement(xnamespace + TypeNodeIdentifier, editableActivityData.Type.CodelistItemInternalId));
            }

            // editableActivityData.User must not be null here.
            xdoc.Root.Add(new XElement(xnamespace + UserNodeIdentifier, editableActivityData.User.UserInternalId));

            return xdoc.ToString();
        }

        /// <summary>
        /// Copies edited values onto this object in place, leaving Id, ActivityInternalId, Status,
        /// OriginalStatus, _flags and the customer unchanged.
        /// </summary>
        internal void TransferDataFromEditableActivityData(EditableCustomerActivityData editableActivityData)
        {
            Codelist1Value = editableActivityData.Codelist1Value == null ? null : editableActivityData.Codelist1Value.BlCodelistItem;
            // The setter on the previous line already set the key from the business item; this
            // second assignment wins, so the key ends as the editable item's own
            // CodelistItemInternalId. The same two-step assignment repeats for every codelist
            // below.
            _codelist1key = editableActivityData.Codelist1Value == null ? (int?)null : editableActivityData.Codelist1Value.CodelistItemInternalId;

            Codelist2Value = editableActivityData.Codelist2Value == null ? null : editableActivityData.Codelist2Value.BlCodelistItem;
            _codelist2key = editableActivityData.Codelist2Value == null ? (int?)null : editableActivityData.Codelist2Value.CodelistItemInternalId;

            Codelist3Value = editableActivityData.Codelist3Value == null ? null : editableActivityData.Codelist3Value.BlCodelistItem;
            _codelist3key = editableActivityData.Codelist3Value == null ? (int?)null : editableActivityData.Codelist3Value.CodelistItemInternalId;

            Codelist4Value = editableActivityData.Codelist4Value == null ? null : editableActivityData.Codelist4Value.BlCodelistItem;
            _codelist4key = editableActivityData.Codelist4Value == null ? (int?)null : editableActivityData.Codelist4Value.CodelistItemInternalId;

            Codelist5Value = editableActivityData.Codelist5Value == null ? null : editableActivityData.Codelist5Value.BlCodelistItem;
            _codelist5key = editableActivityData.Codelist5Value == null ? (int?)null : editableActivityData.Codelist5Value.CodelistItemInternalId;

            Codelist6Value = editableActivityData.Codelist6Value == null ? null : editableActivityData.Codelist6Value.BlCodelistItem;
            _codelist6key = editableActivityData.Codelist6Value == null ? (int?)null : editableActivityData.Codelist6Value.CodelistItemInternalId;

            DecimalField = editableActivityData.DecimalField;
            IntegerField = editableActivityData.IntegerField;
            TextField = editableActivityData.TextField;
            Description = editableActivityData.Description;
            // Start and End are replaced together, so the next GetXmlString() has values for both.
            Start = editableActivityData.Start;
            End = editableActivityData.End;
            Priority = (ActivityPriority)editableActivityData.Priority;

            NoOrderReason = editableActivityData.NoOrderReason == null ? null : editableActivityData.NoOrderReason.BlCodelistItem;
            _noOrderReasonKey = editableActivityData.NoOrderReason == null ? (int?)null : editableActivityData.NoOrderReason.CodelistItemInternalId;
            OutOfPositionStartReason = editableActivityData.OutOfPositionStartReason == null ? null : editableActivityData.OutOfPositionStartReason.BlCodelistItem;
            _outOfPositionStartReasonKey = editableActivityData.OutOfPositionStartReason == null ? (int?)null : editableActivityData.OutOfPositionStartReason.CodelistItemInternalId;
            OutOfPositionEndReason = editableActivityData.OutOfPositionEndReason == null ? null : editableActivityData.OutOfPositionEndReason.BlCodelistItem;
            _outOfPositionEndReasonKey = editableActivityData.OutOfPositionEndReason == null ? (int?)null : editableActivityData.OutOfPositionEndReason.CodelistItemInternalId;
            // NoVisitReason pairs with _cancelReasonId, which is what the CancelReason element is
            // written from.
            NoVisitReason = editableActivityData.NoVisitReason == null ? null : editableActivityData.NoVisitReason.BlCodelistItem;
            _cancelReasonId = editableActivityData.NoVisitReason == null ? (int?)null : editableActivityData.NoVisitReason.CodelistItemInternalId;
            Purpose = editableActivityData.Purpose == null ? null : editableActivityData.Purpose.BlCodelistItem;
            _purposeKey = editableActivityData.Purpose == null ? (int?)null : editableActivityData.Purpose.CodelistItemInternalId;

            // Type and _typeInternalId are both replaced, so later lookups use the edited type's
            // key.
            Type = editableActivityData.Type == null ? null : editableActivityData.Type.BlCodelistItem;
            _typeInternalId = editableActivityData.Type == null ? (int?)null : editableActivityData.Type.CodelistItemInternalId;
            Note = editableActivityData.Note;
            // editableActivityData.User must not be null: the User setter reads the business
            // user's id, and the next line reads the editable user's id.
            User = editableActivityData.User == null ? null : editableActivityData.User.BlUser;
            _userInternalId = editableActivityData.User.UserInternalId;
        }

        /// <summary>
        /// Loads the whole Codelist1 possible-value collection on each call and returns the item
        /// with the given key; LoadCodelist2 to LoadCodelist6 follow the same pattern with their
        /// own collections.
        /// </summary>
        private CodelistItem LoadCodelist1(int codelist1itemKey)
        {
            CodelistItemCollection codelist1collection = Ixritec.BusinessLayer.Activities.Activity.Codelist1PossibleValues;
            codelist1collection.LoadItems();
            return codelist1collection.GetCodelistItem(codelist1itemKey);
        }

        private CodelistItem LoadCodelist2(int codelist2itemKey)
        {
            CodelistItemCollection codelist2collection = Ixritec.BusinessLayer.Activities.Activity.Codelist2PossibleValues;
            codelist2collection.LoadItems();
            return codelist2collection.GetCodelistItem(codelist2itemKey);
        }

        private CodelistItem LoadCodelist3(int codelist3itemKey)
        {
            CodelistItemCollection codelist3collection = Ixritec.BusinessLayer.Activities.Activity.Codelist3PossibleValues;
            codelist3collection.LoadItems();
            return codelist3collection.GetCodelistItem(codelist3itemKey);
        }

        private CodelistItem LoadCodelist4(int codelist4itemKey)
        {
            CodelistItemCollection codelist4collection = Ixritec.BusinessLayer.Activities.Activity.Codelist4PossibleValues;
            codelist4collection.LoadItems();
            return codelist4collection.GetCodelistItem(codelist4itemKey);
        }

        private CodelistItem LoadCodelist5(int codelist5ItemKey)
        {
            CodelistItemCollection codelist5collection = Ixritec.BusinessLayer.Activities.Activity.Codelist5PossibleValues;
            codelist5collection.LoadItems();
            return codelist5collection.GetCodelistItem(codelist5ItemKey);
        }

        private CodelistItem LoadCodelist6(int codelist6ItemKey)
        {
            CodelistItemCollection codelist6collection = Ixritec.BusinessLayer.Activities.Activity.Codelist6PossibleValues;
            codelist6collection.LoadItems();
            return codelist6collection.GetCodelistItem(codelist6ItemKey);
        }

        /// <summary>
        /// NoOrderReason, both OutOfPosition reasons, Purpose and Type look in collections on
        /// CustomerActivity, while Codelist1 to Codelist6 and NoVisitReason use collections on
        /// Activity.
        /// </summary>
        private CodelistItem LoadNoOrderReason(int noOrderReasonKey)
        {
            CodelistItemCollection noOrderReasonCodelistItems = Ixritec.BusinessLayer.Activities.CustomerActivity.NoOrderReasonPossibleValues;
            noOrderReasonCodelistItems.LoadItems();
            return noOrderReasonCodelistItems.GetCodelistItem(noOrderReasonKey);
        }

        /// <summary>
        /// Loaded without the photo filter that Validate applies.
        /// </summary>
        private CodelistItem LoadNoVisitReason(int noVisitReasonKey)
        {
            NoVisitReasonCodelistItemCollection noVisitReasonCodelistItems = Ixritec.BusinessLayer.Activities.Activity.NoVisitReasonPossibleValues;
            noVisitReasonCodelistItems.LoadItems();
            return noVisitReasonCodelistItems.GetCodelistItem(noVisitReasonKey);
        }

        private CodelistItem LoadOutOfPositionStartReason(int outOfPositionReasonKey)
        {
            CodelistItemCollection outOfPositionReasonCodelistItems = Ixritec.BusinessLayer.Activities.CustomerActivity.OutOfPositionStartReasonPossibleValues;
            outOfPositionReasonCodelistItems.LoadItems();
            return outOfPositionReasonCodelistItems.GetCodelistItem(outOfPositionReasonKey);
        }

        private CodelistItem LoadOutOfPositionEndReason(int outOfPositionReasonKey)
        {
            CodelistItemCollection outOfPositionReasonCodelistItems = Ixritec.BusinessLayer.Activities.CustomerActivity.OutOfPositionEndReasonPossibleValues;
            outOfPositionReasonCodelistItems.LoadItems();
            return outOfPositionReasonCodelistItems.GetCodelistItem(outOfPositionReasonKey);
        }

        private CodelistItem LoadPurpose(int purposeKey)
        {
            CodelistItemCollection purposeCodelistItems = Ixritec.BusinessLayer.Activities.CustomerActivity.PurposePossibleValues;
            purposeCodelistItems.LoadItems();
            return purposeCodelistItems.GetCodelistItem(purposeKey);
        }

        /// <summary>
        /// Looks the key up in AllAvailableTypes, loading that collection first.
        /// </summary>
        private CodelistItem LoadType(int typeKey)
        {
            CodelistItemCollection usedActivityTypeCodelistItems = Ixritec.BusinessLayer.Activities.CustomerActivity.AllAvailableTypes;
            usedActivityTypeCodelistItems.LoadItems();
            return usedActivityTypeCodelistItems.GetCodelistItem(typeKey);
        }
    }
}
