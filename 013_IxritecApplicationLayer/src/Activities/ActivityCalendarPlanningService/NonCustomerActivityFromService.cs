/*
 * Represents a subordinate's appointment from the calendar planning service, either read from the
 * service's XML or built new for the current session user, and writes it back as XML for the
 * service. Attendees, organizer, purpose and type are held as internal ids and are turned into
 * user or codelist objects only when read, through the business-layer collections. Edits arrive
 * through TransferDataFromEditableActivityData, or the second GetXmlString overload serializes
 * editable data directly. Interface members the service doesn't provide, such as the codelist and
 * custom fields, throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Users;

using BlRelatedEntity = Ixritec.BusinessLayer.Activities.RelatedEntity;
using BlUser = Ixritec.BusinessLayer.Users.User;
using BlUserCollection = Ixritec.BusinessLayer.Users.UserCollection;
using BlCodelistItem = Ixritec.BusinessLayer.Codelists.CodelistItem;
using BlCodelistItemCollection = Ixritec.BusinessLayer.Codelists.CodelistItemCollection;
using BlNonCustomerActivity = Ixritec.BusinessLayer.Activities.NonCustomerActivity;
using BlNonCustomerActivityValidation = Ixritec.BusinessLayer.Activities.NonCustomerActivityValidation;
using BlActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
using BlActivityPriority = Ixritec.BusinessLayer.Activities.ActivityPriority;

namespace Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService {
	internal class NonCustomerActivityFromService : ExternalActivitySupport.INonCustomerActivity, ExternalActivitySupport.IActivity {
		#region Constants

		/// <summary>
		/// Root element of the document that both GetXmlString overloads write.
		/// </summary>
		private const string RootNodeName = "Appointment";

		/// <summary>
		/// Element names shared by the parsing constructor and both writers, so a rename affects
		/// reading and writing alike.
		/// </summary>
		private const string ActivityInternalIdNodeIdentifier = "Id";
		private const string TypeNodeIdentifier = "Type";
		private const string OrganizedByNodeIdentifier = "OrganizedBy";
		private const string PurposeNodeIdentifier = "Purpose";

		private const string StatusNodeIdentifier = "Status";
		private const string PriorityNodeIdentifier = "Priority";
		private const string TypeNameNodeIdentifier = "TypeName";
		private const string DescriptionNodeIdentifier = "Description";
		private const string ChangedByUserNodeIdentifier = "ChangedByUser";

		private const string StartNodeIdentifier = "Start";
		private const string EndNodeIdentifier = "End";
		private const string DateTimeNodeIdentifier = "DateTime";
		private const string OffsetMinutesNodeIdentifier = "OffsetMinutes";

		private const string NoteNodeIdentifier = "Note";
		private const string RealIdNodeIdentifier = "RealId";

		private const string AttendeesNodeIdentifier = "Attendees";
		private const string AttendeeNodeIdentifier = "Attendee";
		private const string AttendeeIdNodeIdentifier = "AttendeeId";
		private const string UserNodeIdentifier = "UserId";
		private const string FlagsNodeIdentifier = "Flags";

		#endregion Constants

		#region Fields

		/// <summary>
		/// Returned unchanged as Source, so callers can tell which subordinate the appointment
		/// belongs to.
		/// </summary>
		private readonly ActivitySubordinateSource _subordinate;

		/// <summary>
		/// Cache built from _attendeesIds on the first read of Attendees; set back to null whenever
		/// the ids are replaced.
		/// </summary>
		private UserCollectionFromService _attendees;
		/// <summary>
		/// Raw attendee ids as parsed or supplied, before filtering against known users.
		/// </summary>
		private List<int> _attendeesIds;

		private ExternalActivitySupport.IUser _organizedBy;
		/// <summary>
		/// Written as OrganizedBy in both XML outputs, even when no user with this id is loaded.
		/// </summary>
		private readonly int _organizedByInternalId;

		private BlCodelistItem _purpose;
		/// <summary>
		/// Key used to load Purpose on demand while _purpose is still null.
		/// </summary>
		private int? _purposeKey;

		private BlCodelistItem _type;
		private int? _typeInternalId;
		/// <summary>
		/// Set only by the parsing constructor; written back as TypeName by the parameterless
		/// GetXmlString.
		/// </summary>
		private string _typeName;

		#endregion Fields

		#region Constructors

		/// <summary>
		/// Every element read here must exist, because Element returns null for a missing node and
		/// reading Value then throws. Type and Purpose may be empty and become null; the other
		/// numeric nodes must parse as integers.
		/// </summary>
		internal NonCustomerActivityFromService(XElement xmlActivity, XNamespace defaultNamespace, ActivitySubordinateSource subordinate) {
			XNamespace xnamespace = XNamespace.Get("http://schemas.datacontract.org/2004/07/System");
			XNamespace arrayXnamespace = XNamespace.Get("http://schemas.datacontract.org/2004/07/ActivityCalendarPlanning.Web.Dtos");

			_subordinate = subordinate;

			this.ActivityInternalId = Convert.ToInt32(xmlActivity.Element(defaultNamespace + ActivityInternalIdNodeIdentifier).Value);

			// An empty Type node means no type, so Type returns null until one is set.
			this._typeInternalId = (string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + TypeNodeIdentifier).Value)) ? null : (int?)Convert.ToInt32(xmlActivity.Element(defaultNamespace + TypeNodeIdentifier).Value);
			this._organizedByInternalId = Convert.ToInt32(xmlActivity.Element(defaultNamespace + OrganizedByNodeIdentifier).Value);
			this._purposeKey = (string.IsNullOrEmpty(xmlActivity.Element(defaultNamespace + PurposeNodeIdentifier).Value)) ? null : (int?)Convert.ToInt32(xmlActivity.Element(defaultNamespace + PurposeNodeIdentifier).Value);

			// The cast accepts any integer, so an unknown status code gives an unnamed enum value
			// instead of an error.
			BlActivityStatus blActivityStatus = (BlActivityStatus)Convert.ToInt32(xmlActivity.Element(defaultNamespace + StatusNodeIdentifier).Value);
			this.Status = blActivityStatus;

			BlActivityPriority blActivityPriority = (BlActivityPriority)Convert.ToInt32(xmlActivity.Element(defaultNamespace + PriorityNodeIdentifier).Value);
			this.Priority = blActivityPriority;

			this._typeName = xmlActivity.Element(defaultNamespace + TypeNameNodeIdentifier).Value;
			this.Description = xmlActivity.Element(defaultNamespace + DescriptionNodeIdentifier).Value;

			// Only the DateTime child of Start and End is read; the OffsetMinutes child that the
			// writers emit is not used here.
			XElement xmlStart = xmlActivity.Element(defaultNamespace + StartNodeIdentifier).Element(xnamespace + DateTimeNodeIdentifier);
			this.Start = DateTime.Parse(xmlStart.Value);
			XElement xmlEnd = xmlActivity.Element(defaultNamespace + EndNodeIdentifier).Element(xnamespace + DateTimeNodeIdentifier);
			this.End = DateTime.Parse(xmlEnd.Value);

			this.Note = xmlActivity.Element(defaultNamespace + NoteNodeIdentifier).Value;

			this.Id = xmlActivity.Element(defaultNamespace + RealIdNodeIdentifier).Value;

			this._attendeesIds = new List<int>();
			// Attendee nodes use the array namespace, not the default one, so both namespaces must
			// match the service's document.
			foreach (XElement element in xmlActivity.Element(defaultNamespace + AttendeesNodeIdentifier).Elements(arrayXnamespace + AttendeeNodeIdentifier)) {
				this._attendeesIds.Add(Convert.ToInt32(element.Element(arrayXnamespace + AttendeeIdNodeIdentifier).Value));
			}
		}

		/// <summary>
		/// Builds a new appointment owned by the current session user, always starting as Scheduled.
		/// </summary>
		internal NonCustomerActivityFromService(int? activityInternalId, DateTime startActivity, DateTime endActivity, string description, CodelistItem activityType, IEnumerable<User> attendees, ActivitySubordinateSource subordinate) {
			// The attendees argument must not be null; activityType may be null, leaving the type
			// unset. Purpose and RealId start empty, so neither is written until set.
			this.Status = BlActivityStatus.Scheduled;

			this.ActivityInternalId = activityInternalId;

			this._subordinate = subordinate;

			this.Start = startActivity;
			this.End = endActivity;
			// The organizer is the session's current user, stored both as a wrapped user and as
			// the id written to XML.
			this._organizedBy = new ExternalActivitySupport.BlWrapperUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
			this._organizedByInternalId = ApplicationSessionContext.Instance.CurrentUser.UserInternalId;
			this.Description = description;
			this._typeInternalId = activityType?.CodelistItemInternalId;
			this._attendeesIds = attendees.Select(x => x.UserInternalId).ToList();
		}

		#endregion Constructors

		#region Properties

		public bool IsFromLocalDatabase => false;

		public string UniqueIdentifier {
			get {
				// Null for an appointment with no internal id; an id of 42 gives "42".
				string returnValue = null;

				if (this.ActivityInternalId.HasValue) {
					returnValue = this.ActivityInternalId.Value.ToString();
				}

				return returnValue;
			}
		}

		/// <summary>
		/// Duration and the start of an in-progress activity aren't available for service
		/// appointments; reading them throws.
		/// </summary>
		public TimeSpan ActualDuration => throw new NotSupportedException();
		public ExternalActivitySupport.IUserCollection Attendees {
			get {
				// Only ids that appear among the ids returned by LoadItems are kept, and Intersect
				// also removes duplicates: ids [3, 5, 5, 9] with known ids [3, 5] give attendees 3
				// and 5.
				if (this._attendees == null) {
					BlUserCollection blUsers = new BlUserCollection();
					IEnumerable<int> availableIds = blUsers.LoadItems();

					this._attendees = new UserCollectionFromService(this._attendeesIds.Intersect(availableIds));
				}

				return this._attendees;
			}
		}
		public string Location => null;
		public ExternalActivitySupport.IUser OrganizedBy {
			get {
				// If the organizer's id is not among the loaded users, the property stays null and
				// the lookup is repeated on the next read.
				if (this._organizedBy == null) {
					BlUserCollection blUsers = new BlUserCollection();
					if (blUsers.LoadItems().Contains(_organizedByInternalId)) {
						_organizedBy = new ExternalActivitySupport.BlWrapperUser(blUsers.GetUser(_organizedByInternalId));
					}
				}
				return this._organizedBy;
			}
		}
		public BlRelatedEntity RelatedEntity => BlRelatedEntity.None;
		public IActivitySource Source => _subordinate;
		public ActivitySourceType SourceType => ActivitySourceType.Subordinate;
		public DateTime StartOfInProgressActivity => throw new NotSupportedException();

		public int? ActivityInternalId { get; }

		/// <summary>
		/// The codelist, number, text and no-visit-reason fields don't exist on service
		/// appointments, so both reading and writing throw.
		/// </summary>
		public BlCodelistItem Codelist1Value {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlCodelistItem Codelist2Value {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlCodelistItem Codelist3Value {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlCodelistItem Codelist4Value {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlCodelistItem Codelist5Value {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlCodelistItem Codelist6Value {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public decimal? DecimalField {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public string Description { get; set; }

		public DateTime? End { get; private set; }

		public string Id { get; }

		public int? IntegerField {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public string Note { get; set; }

		public BlCodelistItem NoVisitReason {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlActivityPriority Priority { get; set; }

		public BlCodelistItem Purpose {
			get {
				BlCodelistItem returnValue = null;

				// A loaded purpose is returned but not stored, so each read with only a key calls
				// LoadPurpose again; a purpose set through the setter is returned directly.
				if (_purpose == null && _purposeKey != null) {
					returnValue = this.LoadPurpose(_purposeKey.Value);
				} else if (_purpose != null) {
					returnValue = _purpose;
				}

				return returnValue;
			}
			set {
				this._purpose = value;
				// Keeps the key in step with the item, so assigning null also clears the key and
				// the Purpose element is left out of the XML.
				this._purposeKey = value?.CodelistItemInternalId;
			}
		}

		public DateTime? Start { get; private set; }

		public BlActivityStatus Status { get; set; }

		public string TextField {
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public BlCodelistItem Type {
			get {
				BlCodelistItem returnValue = null;

				// Works like Purpose: a key without a loaded item triggers LoadType on every read.
				if (_type == null && _typeInternalId != null) {
					returnValue = this.LoadType(_typeInternalId.Value);
				} else if (_type != null) {
					returnValue = _type;
				}

				return returnValue;
			}
			set {
				this._type = value;
				this._typeInternalId = value?.CodelistItemInternalId;
			}
		}

		/// <summary>
		/// Assigns at once and returns a task that is already complete; nothing runs
		/// asynchronously.
		/// </summary>
		public Task SetStartDateAsync(DateTime? startDate) {
			this.Start = startDate;
			return Task.FromResult(true);
		}
		public Task SetEndDateAsync(DateTime? endDate) {
			this.End = endDate;
			return Task.FromResult(true);
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Copying, saving and local validation belong to database-backed activities; here they
		/// throw, and changes go back through the XML methods.
		/// </summary>
		public BlNonCustomerActivity Copy() {
			throw new NotSupportedException();
		}

		public void Save(BlUser user) {
			throw new NotSupportedException();
		}

		public BlNonCustomerActivityValidation Validate(BlActivityStatus validateStatus) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Serializes the current state of this object; Start and End must both have values,
		/// because reading .Value on an empty nullable throws InvalidOperationException.
		/// </summary>
		internal async Task<string> GetXmlString() {
			XNamespace xnamespace = XNamespace.Get("http://schemas.ixritec.com/ActivityPlanning/v42");
			XNamespace xnamespaceDate = XNamespace.Get("http://schemas.datacontract.org/2004/07/System");
			XNamespace xnamespaceArray = XNamespace.Get("http://schemas.datacontract.org/2004/07/ActivityCalendarPlanning.Web.Dtos");

			TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;

			XDocument document = new XDocument(new XElement(xnamespace + RootNodeName));

			// Reading Attendees, Purpose and Type can load users and codelists, so this part runs
			// through CustomTaskScheduler.Schedule and is awaited before the document is converted
			// to a string.
			await CustomTaskScheduler.Schedule(() => {
				ExternalActivitySupport.IUserCollection attendees = this.Attendees;
				//Metoda sa nevola medzi if Any a foreach, protoze s nenalazenymi ID by bol zoznam attendee prazdny.

				attendees.LoadItems();

				// The Attendees element is left out when no attendee remains after filtering
				// against known users.
				if (attendees.Any()) {
					List<XElement> attendeesList = new List<XElement>();
					foreach (ExternalActivitySupport.IUser attendee in attendees) {
						XElement attendeeUserXElement = new XElement(xnamespaceArray + AttendeeIdNodeIdentifier, attendee.UserInternalId);
						XElement attendeeXElement = new XElement(xnamespaceArray + AttendeeNodeIdentifier, attendeeUserXElement);
						attendeesList.Add(attendeeXElement);
					}

					XElement attendeesXElement = new XElement(xnamespace + AttendeesNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceArray), attendeesList);
					document.Root.Add(attendeesXElement);
				}

				// ChangedByUser and the final UserId element both carry the session user's id, not
				// the organizer's.
				XElement changedByUserXElement = new XElement(xnamespace + ChangedByUserNodeIdentifier, ApplicationSessionContext.Instance.CurrentUser.UserInternalId);
				document.Root.Add(changedByUserXElement);

				// Child elements are appended in alphabetical order of their names, from Attendees
				// to UserId; keep that order when adding one.
				if (!string.IsNullOrEmpty(this.Description)) {
					XElement descrXElement = new XElement(xnamespace + DescriptionNodeIdentifier, this.Description);
					document.Root.Add(descrXElement);
				}

				// The offset comes from the local zone at that moment, and the time is sent as
				// UTC. With a local offset of +60 minutes, an End of 10:00 is written as 09:00
				// with OffsetMinutes 60. A DateTime of Unspecified kind is treated as local by
				// ConvertTime.
				TimeSpan endUtcOffset = timeZoneInfo.GetUtcOffset(this.End.Value);
				DateTime endUtcTime = TimeZoneInfo.ConvertTime(End.Value, TimeZoneInfo.Utc);
				XElement endDateTimeXElement = new XElement(xnamespaceDate + DateTimeNodeIdentifier, endUtcTime);
				XElement endOffsetMinutesXElement = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, endUtcOffset.TotalMinutes);
				XElement endXElement = new XElement(xnamespace + EndNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), endDateTimeXElement, endOffsetMinutesXElement);
				document.Root.Add(endXElement);

				// Flags is always written as 0.
				XElement flagsXElement = new XElement(xnamespace + FlagsNodeIdentifier, 0);
				document.Root.Add(flagsXElement);

				// New appointments have no internal id and are sent without an Id element.
				if (this.ActivityInternalId.HasValue) {
					XElement internalIdXElement = new XElement(xnamespace + ActivityInternalIdNodeIdentifier, this.ActivityInternalId);
					document.Root.Add(internalIdXElement);
				}

				if (!string.IsNullOrEmpty(Note)) {
					XElement noteXElement = new XElement(xnamespace + NoteNodeIdentifier, Note);
					document.Root.Add(noteXElement);
				}

				XElement organizedByXElement = new XElement(xnamespace + OrganizedByNodeIdentifier, _organizedByInternalId);
				document.Root.Add(organizedByXElement);

				XElement priorityXElement = new XElement(xnamespace + PriorityNodeIdentifier, (int)this.Priority);
				document.Root.Add(priorityXElement);

				// Reading Purpose here can trigger LoadPurpose when only the key is known.
				if (this.Purpose != null) {
					XElement purposeXElement = new XElement(xnamespace + PurposeNodeIdentifier, Purpose.CodelistItemInternalId);
					document.Root.Add(purposeXElement);
				}

				if (!string.IsNullOrEmpty(this.Id)) {
					XElement realIdXElement = new XElement(xnamespace + RealIdNodeIdentifier, this.Id);
					document.Root.Add(realIdXElement);
				}

				TimeSpan startUtcOffset = timeZoneInfo.GetUtcOffset(Start.Value);
				DateTime startUtcTime = TimeZoneInfo.ConvertTime(Start.Value, TimeZoneInfo.Utc);
				XElement startDateTimeXElement = new XElement(xnamespaceDate + DateTimeNodeIdentifier, startUtcTime);
				XElement startOffsetMinutesXElement = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, startUtcOffset.TotalMinutes);
				XElement startXElement = new XElement(xnamespace + StartNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), startDateTimeXElement, startOffsetMinutesXElement);
				document.Root.Add(startXElement);

				XElement statusXElement = new XElement(xnamespace + StatusNodeIdentifier, (int)this.Status);
				document.Root.Add(statusXElement);

				if (this.Type != null) {
					XElement typeXElement = new XElement(xnamespace + TypeNodeIdentifier, Type.CodelistItemInternalId);
					document.Root.Add(typeXElement);
				}

				// TypeName is echoed back only when it came from parsed XML.
				if (!string.IsNullOrEmpty(_typeName)) {
					XElement typeNameXElement = new XElement(xnamespace + TypeNameNodeIdentifier, _typeName);
					document.Root.Add(typeNameXElement);
				}

				XElement userXElement = new XElement(xnamespace + UserNodeIdentifier, ApplicationSessionContext.Instance.CurrentUser.UserInternalId);
				document.Root.Add(userXElement);
			});

			return document.ToString();
		}

		/// <summary>
		/// Builds the same document as the parameterless overload from editable values without
		/// changing this object. Attendees are written exactly as given, with no filtering against
		/// known users. Status, priority, organizer, internal id and RealId still come from this
		/// object, and no TypeName is written.
		/// </summary>
		internal string GetXmlString(EditableNonCustomerActivityData editableNonCustomerActivityData) {
			XNamespace xnamespace = XNamespace.Get("http://schemas.ixritec.com/ActivityPlanning/v42");
			XNamespace xnamespaceDate = XNamespace.Get("http://schemas.datacontract.org/2004/07/System");
			XNamespace xnamespaceArray = XNamespace.Get("http://schemas.datacontract.org/2004/07/ActivityCalendarPlanning.Web.Dtos");

			TimeZoneInfo timeZoneInfo = TimeZoneInfo.Local;

			XDocument document = new XDocument(new XElement(xnamespace + RootNodeName));

			List<User> attendees = editableNonCustomerActivityData.Attendees;

			if (attendees.Any()) {
				List<XElement> attendeesList = new List<XElement>();
				foreach (User attendee in attendees) {
					XElement attendeeUserXElement = new XElement(xnamespaceArray + AttendeeIdNodeIdentifier, attendee.UserInternalId);
					XElement attendeeXElement = new XElement(xnamespaceArray + AttendeeNodeIdentifier, attendeeUserXElement);
					attendeesList.Add(attendeeXElement);
				}

				XElement attendeesXElement = new XElement(xnamespace + AttendeesNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceArray), attendeesList);
				document.Root.Add(attendeesXElement);
			}

			XElement changedByUserXElement = new XElement(xnamespace + ChangedByUserNodeIdentifier, ApplicationSessionContext.Instance.CurrentUser.UserInternalId);
			document.Root.Add(changedByUserXElement);

			if (!string.IsNullOrEmpty(editableNonCustomerActivityData.Description)) {
				XElement descrXElement = new XElement(xnamespace + DescriptionNodeIdentifier, editableNonCustomerActivityData.Description);
				document.Root.Add(descrXElement);
			}

			// Same UTC conversion and local offset as in the parameterless overload.
			TimeSpan endUtcOffset = timeZoneInfo.GetUtcOffset(editableNonCustomerActivityData.End);
			DateTime endUtcTime = TimeZoneInfo.ConvertTime(editableNonCustomerActivityData.End, TimeZoneInfo.Utc);
			XElement endDateTimeXElement = new XElement(xnamespaceDate + DateTimeNodeIdentifier, endUtcTime);
			XElement endOffsetMinutesXElement = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, endUtcOffset.TotalMinutes);
			XElement endXElement = new XElement(xnamespace + EndNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), endDateTimeXElement, endOffsetMinutesXElement);
			document.Root.Add(endXElement);

			XElement flagsXElement = new XElement(xnamespace + FlagsNodeIdentifier, 0);
			document.Root.Add(flagsXElement);

			if (this.ActivityInternalId.HasValue) {
				XElement internalIdXElement = new XElement(xnamespace + ActivityInternalIdNodeIdentifier, this.ActivityInternalId);
				document.Root.Add(internalIdXElement);
			}

			if (!string.IsNullOrEmpty(editableNonCustomerActivityData.Note)) {
				XElement noteXElement = new XElement(xnamespace + NoteNodeIdentifier, editableNonCustomerActivityData.Note);
				document.Root.Add(noteXElement);
			}

			XElement organizedByXElement = new XElement(xnamespace + OrganizedByNodeIdentifier, _organizedByInternalId);
			document.Root.Add(organizedByXElement);

			XElement priorityXElement = new XElement(xnamespace + PriorityNodeIdentifier, (int)this.Priority);
			document.Root.Add(priorityXElement);

			if (editableNonCustomerActivityData.Purpose != null) {
				XElement purposeXElement = new XElement(xnamespace + PurposeNodeIdentifier, editableNonCustomerActivityData.Purpose.CodelistItemInternalId);
				document.Root.Add(purposeXElement);
			}

			if (!string.IsNullOrEmpty(this.Id)) {
				XElement realIdXElement = new XElement(xnamespace + RealIdNodeIdentifier, this.Id);
				document.Root.Add(realIdXElement);
			}

			TimeSpan startUtcOffset = timeZoneInfo.GetUtcOffset(editableNonCustomerActivityData.Start);
			DateTime startUtcTime = TimeZoneInfo.ConvertTime(editableNonCustomerActivityData.Start, TimeZoneInfo.Utc);
			XElement startDateTimeXElement = new XElement(xnamespaceDate + DateTimeNodeIdentifier, startUtcTime);
			XElement startOffsetMinutesXElement = new XElement(xnamespaceDate + OffsetMinutesNodeIdentifier, startUtcOffset.TotalMinutes);
			XElement startXElement = new XElement(xnamespace + StartNodeIdentifier, new XAttribute(XNamespace.Xmlns + "a", xnamespaceDate), startDateTimeXElement, startOffsetMinutesXElement);
			document.Root.Add(startXElement);

			XElement statusXElement = new XElement(xnamespace + StatusNodeIdentifier, (int)this.Status);
			document.Root.Add(statusXElement);

			if (editableNonCustomerActivityData.Type != null) {
				XElement typeXElement = new XElement(xnamespace + TypeNodeIdentifier, editableNonCustomerActivityData.Type.CodelistItemInternalId);
				document.Root.Add(typeXElement);
			}

			XElement userXElement = new XElement(xnamespace + UserNodeIdentifier, ApplicationSessionContext.Instance.CurrentUser.UserInternalId);
			document.Root.Add(userXElement);

			return document.ToString();
		}

		/// <summary>
		/// Copies edited values into this object before it is serialized with the parameterless
		/// GetXmlString.
		/// </summary>
		internal void TransferDataFromEditableActivityData(EditableNonCustomerActivityData editableActivityData) {
			this.Description = editableActivityData.Description;
			this.Start = editableActivityData.Start;
			this.End = editableActivityData.End;
			this.Purpose = editableActivityData.Purpose?.BlCodelistItem;
			this.Type = editableActivityData.Type?.BlCodelistItem;
			// Replaces the id that the Type setter just derived from the business-layer item with
			// the id on the editable codelist item.
			this._typeInternalId = editableActivityData.Type?.CodelistItemInternalId;
			this.Note = editableActivityData.Note;

			this._attendeesIds = editableActivityData.Attendees.Select(x => x.UserInternalId).ToList();
			// Clears the cached collection so the next read of Attendees rebuilds it from the new
			// ids.
			this._attendees = null;
		}

		#endregion Methods

		#region Helpers

		/// <summary>
		/// Loads the purpose codelist collection from BlNonCustomerActivity and picks the item
		/// whose key matches.
		/// </summary>
		private BlCodelistItem LoadPurpose(int purposeKey) {
			BlCodelistItemCollection purposesCollection = BlNonCustomerActivity.PurposePossibleValues;
			purposesCollection.LoadItems();

			return purposesCollection.GetCodelistItem(purposeKey);
		}

		/// <summary>
		/// Uses the collection of all available types, not a reduced list, so a type stored on an
		/// existing appointment can still be resolved.
		/// </summary>
		private BlCodelistItem LoadType(int typeKey) {
			BlCodelistItemCollection allAvailableTypesCollection = BlNonCustomerActivity.AllAvailableTypes;
			allAvailableTypesCollection.LoadItems();

			return allAvailableTypesCollection.GetCodelistItem(typeKey);
		}
		#endregion Helpers
	}
}
