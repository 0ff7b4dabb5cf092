/*
 * Manages which customer contacts attend a customer activity. It keeps one ActivityContact per
 * contact internal id in a lazily built dictionary, so every returned list reuses the same objects
 * and their AttendingContact links. InintAllcontactIfNeeded fills that dictionary on first use
 * from the activity user's contacts, the customer's related contacts and the current attendees.
 * Every public method except SaveAsync calls it inside CustomTaskScheduler.Schedule before
 * touching the dictionary. Adding and removing change the business-layer attendee collection,
 * update the ActivityContact and the count, and raise ActivityAttendingContactCountChanged;
 * SaveAsync then saves the business-layer customer activity for the current user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities.ActivityActionsValidations;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.OperationLogs;
using BlActivities = Ixritec.BusinessLayer.Activities;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityAttendingContactsPresenter
	{
		private readonly CustomerActivity _activity;
		private readonly BlActivities.ActivityAttendingContactCollection _loadedActivityAttendingContactCollection;
		
		/// <summary>
		/// Null until InintAllcontactIfNeeded runs; keys are contact internal ids, with a missing
		/// id mapped to 0 by GetValueOrDefault.
		/// </summary>
		private Dictionary<int, ActivityContact>? _activityContacts;

		internal ActivityAttendingContactsPresenter(BlActivities.ActivityAttendingContactCollection loadedActivityAttendingContactCollection, CustomerActivity activity)
		{
			_activity = activity;
			_loadedActivityAttendingContactCollection = loadedActivityAttendingContactCollection;
			// The count starts from the collection as passed in and is then kept by the add and
			// remove methods, each changing it by one, without recounting.
			ActivityAttendingContactCount = loadedActivityAttendingContactCollection.Count();
		}

		public event EventHandler? ActivityAttendingContactCountChanged;

		public int ActivityAttendingContactCount { get; private set; }


		public async Task AddNewAttendingContactAsync(ActivityContact item)
		{
			ActivityAttendingContact? activityAttendingContact = null;

			// Throws InvalidOperationException when the contact already attends, so through this
			// method a contact gets at most one attendee record.
			if (item.AttendingContact != null)
			{
				throw new InvalidOperationException();
			}

			await CustomTaskScheduler.Schedule(() =>
			{
				InintAllcontactIfNeeded();
				// The business-layer collection creates the attendee record for the contact's
				// business-layer contact, and Create wraps it on the scheduler as it requires.
				activityAttendingContact = ActivityAttendingContact.Create(_loadedActivityAttendingContactCollection.AddNewAttendingContact(item.BlCustomerContact));
			});

			item.AttendingContact = activityAttendingContact;
			// Sets the link on the dictionary entry for the new attendee's contact id as well as
			// on the passed item; the indexer throws KeyNotFoundException if that id was never
			// loaded into the dictionary.
			_activityContacts![activityAttendingContact!.CustomerContact.ContactInternalId].AttendingContact = activityAttendingContact;

			// The count and the event are updated only after the scheduled work has completed.
			ActivityAttendingContactCount++;
			RasieOnActivityAttendingContactCountChangedEvent();
		}

		public async Task<CollectionPresenter<ActivityContact>> GetAttendingContacts(string? searchText = null)
		{
			List<ActivityContact> contacts = new List<ActivityContact>();
			await CustomTaskScheduler.Schedule(() =>
			{
				InintAllcontactIfNeeded();

				BlActivities.ActivityAttendingContactCollectionFilterBuilder? filter = null;
				// Blank or whitespace search text loads all attendees with no filter.
				if (!string.IsNullOrWhiteSpace(searchText))
				{
					filter = new BlActivities.ActivityAttendingContactCollectionFilterBuilder();
					filter.FilterCustomerContactsUsingFulltext(searchText);
				}

				_loadedActivityAttendingContactCollection.LoadItems(filter);
				foreach (var blActivityAttendingContact in _loadedActivityAttendingContactCollection)
				{
					// Each attendee maps back to its dictionary entry, so returned items carry the
					// AttendingContact link; an attendee whose contact id is not in the dictionary
					// makes this throw KeyNotFoundException.
					contacts.Add(_activityContacts![blActivityAttendingContact.CustomerContact.ContactInternalId.GetValueOrDefault()]);
				}
			});

			return new CollectionPresenter<ActivityContact>(contacts);
		}

		public async Task<CollectionPresenter<ActivityContact>> GetAvailableContactsAsync(string? searchText = null)
		{
			List<ActivityContact> contacts = new List<ActivityContact>();
			await CustomTaskScheduler.Schedule(() =>
			{
				InintAllcontactIfNeeded();
				// Loads the activity user's contacts, sorted by surname and then by name, narrowed
				// by full-text search when text is given.
				var allAvailableContacts = ((BlActivities.CustomerActivity)_activity.ActivityBl!).User.GetAllContacts(true);

				BlCustomers.CustomerContactCollectionFilterBuilder allContactsFilter = new ();
				if (!string.IsNullOrWhiteSpace(searchText))
				{
					allContactsFilter.FilterCustomersUsingFulltext(searchText);
				}

				allAvailableContacts.LoadItems(allContactsFilter, new[] { BlCustomers.CustomerContactSorting.SurnameAscending, BlCustomers.CustomerContactSorting.NameAscending });
				foreach (var blCustomerContactt in allAvailableContacts)
				{
					// Contacts seen for the first time get a new entry; known ones keep their
					// existing entry and are refreshed from the freshly loaded business-layer
					// contact via UpdateAttendingContact.
					if (!_activityContacts!.ContainsKey(blCustomerContactt.ContactInternalId.GetValueOrDefault()))
					{
						_activityContacts.Add(blCustomerContactt.ContactInternalId.GetValueOrDefault(), new ActivityContact(blCustomerContactt));
					}
					else
					{
						_activityContacts![blCustomerContactt.ContactInternalId.GetValueOrDefault()].UpdateAttendingContact(blCustomerContactt);
					}

					contacts.Add(_activityContacts[blCustomerContactt.ContactInternalId.GetValueOrDefault()]);
				}
			});

			return new CollectionPresenter<ActivityContact>(contacts);
		}

		public async Task<CollectionPresenter<ActivityContact>> GetAvailableCustomerRelatedContactsAsync(string? searchText = null)
		{
			List<ActivityContact> contacts = new List<ActivityContact>();
			await CustomTaskScheduler.Schedule(() =>
			{
				InintAllcontactIfNeeded();
				// Takes the customer's relations for the current user, restricted to relations
				// that point to a contact.
				var allAvailableContacts = _activity.CustomerActivityBl!.Customer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);
				BlCustomers.RelationFromCustomerCollectionFilterBuilder allContactsFilter = new ();
				allContactsFilter.FilterRelationshipsToContact();
				if (!string.IsNullOrWhiteSpace(searchText))
				{
					allContactsFilter.FilterCustomersUsingFulltext(searchText);
				}

				allAvailableContacts.LoadItems(allContactsFilter);
				// Applies the same add-or-refresh step as GetAvailableContactsAsync to each
				// relation's contact.
				foreach (BlCustomers.CustomerToContactRelation relation in allAvailableContacts)
				{
					if (!_activityContacts!.ContainsKey(relation.Contact.ContactInternalId.GetValueOrDefault()))
					{
						_activityContacts.Add(relation.Contact.ContactInternalId.GetValueOrDefault(), new ActivityContact(relation.Contact));
					}
					else
					{
						_activityContacts![relation.Contact.ContactInternalId.GetValueOrDefault()].UpdateAttendingContact(relation.Contact);
					}

					contacts.Add(_activityContacts[relation.Contact.ContactInternalId.GetValueOrDefault()]);
				}
			});

			return new CollectionPresenter<ActivityContact>(contacts);
		}
		public async Task RemoveAttendingContactAsync(ActivityContact item)
		{
			// Only a contact that currently attends can be removed; otherwise
			// InvalidOperationException is thrown.
			if (item.AttendingContact == null)
			{
				throw new InvalidOperationException();
			}

			await CustomTaskScheduler.Schedule(() =>
			{
				InintAllcontactIfNeeded();
				_loadedActivityAttendingContactCollection.RemoveAttendingContact(item.AttendingContact.BlActivityAttendingContact);
			});
	
			item.AttendingContact = null;

			ActivityAttendingContactCount--;
			RasieOnActivityAttendingContactCountChangedEvent();
		}

		public async Task SaveAsync()
		{
			await CustomTaskScheduler.Schedule(() =>
			{
				// Persists through the business-layer customer activity rather than through the
				// attendee collection.
				_activity.CustomerActivityBl!.Save(ApplicationSessionContext.Instance.CurrentUser.BlUser);
			});
		}

		private void InintAllcontactIfNeeded()
		{
			// Runs only once per presenter; after that, contacts that appear later enter the
			// dictionary only through the two GetAvailable methods.
			if (_activityContacts == null)
			{
				_activityContacts = new Dictionary<int, ActivityContact>();
				var allAvailableContacts = ((BlActivities.CustomerActivity)_activity.ActivityBl!).User.GetAllContacts(true);

				allAvailableContacts.LoadItems(new BlCustomers.CustomerContactCollectionFilterBuilder(), new[] { BlCustomers.CustomerContactSorting.SurnameAscending, BlCustomers.CustomerContactSorting.NameAscending });
				foreach (var blCustomerContactt in allAvailableContacts)
				{
					// Dictionary.Add throws ArgumentException if two user contacts share an id,
					// including two without an id, since both map to 0.
					_activityContacts.Add(blCustomerContactt.ContactInternalId.GetValueOrDefault(), new ActivityContact(blCustomerContactt));
				}

				var availableCustomerRelatedContacts = _activity.CustomerActivityBl!.Customer.GetRelationsFromCustomer(ApplicationSessionContext.Instance.CurrentUser.BlUser, true);
				BlCustomers.RelationFromCustomerCollectionFilterBuilder allContactsFilter = new ();
				allContactsFilter.FilterRelationshipsToContact();
				availableCustomerRelatedContacts.LoadItems(allContactsFilter);

				foreach (BlCustomers.CustomerToContactRelation relation in availableCustomerRelatedContacts)
				{
					// Customer-related contacts may already be present from the user's contacts,
					// so those are refreshed instead of added.
					if (!_activityContacts!.ContainsKey(relation.Contact.ContactInternalId.GetValueOrDefault()))
					{
						_activityContacts.Add(relation.Contact.ContactInternalId.GetValueOrDefault(), new ActivityContact(relation.Contact));
					}
					else
					{
						_activityContacts![relation.Contact.ContactInternalId.GetValueOrDefault()].UpdateAttendingContact(relation.Contact);
					}
				}

				// The attendee collection is loaded unfiltered and last, so every attendee whose
				// contact was loaded above receives its AttendingContact link.
				_loadedActivityAttendingContactCollection.LoadItems();
				foreach (var blActivityAttendingContact in _loadedActivityAttendingContactCollection)
				{
					_activityContacts[blActivityAttendingContact.CustomerContact.ContactInternalId.GetValueOrDefault()].AttendingContact = ActivityAttendingContact.Create(blActivityAttendingContact);
				}
			}
		}

		private void RasieOnActivityAttendingContactCountChangedEvent()
		{
			ActivityAttendingContactCountChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
