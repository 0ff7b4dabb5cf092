/*
 * Holds the attendees of one activity in two views: a dictionary of all attendees keyed by
 * customer contact id, and a filtered, case-insensitively sorted list. Init fills the dictionary
 * through the repository. One of the LoadItems overloads must run next to build the list, because
 * counting, indexing, adding and removing throw InvalidOperationException while the list is null.
 * When a filter has search text, matching goes through a fulltext search on customer contacts.
 * Only attendees whose contact appears in that result are kept.
 */
namespace Ixritec.BusinessLayer.Activities
{
   using System.Collections;
   using System.Collections.Generic;
   using System.Linq;

   using Ixritec.BusinessLayer.Activities.Repository;
   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Users;

   /// <summary>
   /// Collection for ActivityAttendingContact
   /// </summary>
   public class ActivityAttendingContactCollection : IEnumerable<ActivityAttendingContact>
   {
      private readonly CustomerActivity _activity;
      private readonly User _user;

      /// <summary>
      /// Filled only by Init. A contact id of 0 is used as the key for a contact with no id.
      /// </summary>
      private Dictionary<int, ActivityAttendingContact> _allActivityAttendingContactItems;
      /// <summary>
      /// Built only by LoadItems, then read by Count, GetAttendingContactAtIndex and the
      /// enumerator.
      /// </summary>
      private List<ActivityAttendingContact> _activityAttendingContactItems;
      private ActivityAttendingContactCollectionFilterBuilder _filter;

      internal ActivityAttendingContactCollection(CustomerActivity activity, User user)
      {
         _activity = activity;
         _user = user;
      }

      internal IEnumerable<ActivityAttendingContact> AllActivityAttendingContactItems
      {
         get
         {
            return _allActivityAttendingContactItems.Values;
         }
      }

      /// <summary>
      /// Searches all attendees, ignoring the filter. Returns null when none has the id, so unsaved
      /// attendees with a null id are never matched.
      /// </summary>
      public ActivityAttendingContact GetAttendingContact(int attendingContactInternalId)
      {
         if (_allActivityAttendingContactItems == null)
         {
            throw new System.InvalidOperationException();
         }

         return _allActivityAttendingContactItems.Values.SingleOrDefault(x => x.ActivityAttendingContactInternalId == attendingContactInternalId);
      }

      public ActivityAttendingContact GetAttendingContactAtIndex(int index)
      {
         if (_activityAttendingContactItems == null)
         {
            throw new System.InvalidOperationException();
         }

         // Indexes the filtered, sorted view that Count and the enumerator use.
         var contact = _activityAttendingContactItems.ElementAtOrDefault(index);
         // ElementAtOrDefault gives null for a negative or too-large index. That case is reported
         // as InvalidOperationException.
         if (contact == null)
         {
            throw new System.InvalidOperationException();
         }

         return contact;
      }

      /// <summary>
      /// A null filter falls through to the unfiltered overload. The result is a deferred
      /// projection of attendee ids in sorted order.
      /// </summary>
      public IEnumerable<int?> LoadItems(
         ActivityAttendingContactCollectionFilterBuilder filterBuilder)
      {
         this._filter = filterBuilder;

         if (this._filter != null)
         {
            this.OnlyItemsUsingFilter();
         }
         else
         {
            this.LoadItems();
         }

         this.SortCollection();
         return this._activityAttendingContactItems.Select(x => x.ActivityAttendingContactInternalId);
      }

      /// <summary>
      /// Clears any earlier filter, so later additions always enter the visible list.
      /// </summary>
      public IEnumerable<int?> LoadItems()
      {
         this._filter = null;

         this._activityAttendingContactItems = this._allActivityAttendingContactItems.Values.ToList();

         this.SortCollection();
         return this._activityAttendingContactItems.Select(x => x.ActivityAttendingContactInternalId);
      }

      /// <summary>
      /// Requires LoadItems to have run. Dictionary.Add throws ArgumentException if the contact
      /// already attends. While a filter is set, the new attendee joins the visible list only if it
      /// passes the filter check. It is appended without re-sorting.
      /// </summary>
      public ActivityAttendingContact AddNewAttendingContact(CustomerContact customerContact)
      {
         if (_activityAttendingContactItems == null)
         {
            throw new System.InvalidOperationException();
         }

         var attendingContact = new ActivityAttendingContact(_activity, customerContact);
         _allActivityAttendingContactItems.Add(customerContact.ContactInternalId.GetValueOrDefault(), attendingContact);

         if (_filter == null || IsExistNewItemInFilteredList(customerContact.ContactInternalId.GetValueOrDefault()))
         {
            _activityAttendingContactItems.Add(attendingContact);
         }

         return attendingContact;
      }

      /// <summary>
      /// Removes the attendee by its contact id from all attendees, and by reference from the
      /// visible list. Reading the contact id may trigger the lazy load of the customer contact.
      /// </summary>
      public void RemoveAttendingContact(ActivityAttendingContact item)
      {
         if (_activityAttendingContactItems == null)
         {
            throw new System.InvalidOperationException();
         }

         if (this._allActivityAttendingContactItems.ContainsKey(item.CustomerContact.ContactInternalId.GetValueOrDefault()))
         {
            this._allActivityAttendingContactItems.Remove(item.CustomerContact.ContactInternalId.GetValueOrDefault());
         }

         if (this._activityAttendingContactItems.Contains(item))
         {
            this._activityAttendingContactItems.Remove(item);
         }
      }

      public int Count()
      {
         if (_activityAttendingContactItems == null)
         {
            throw new System.InvalidOperationException();
         }

         return _activityAttendingContactItems.Count;
      }

      public IEnumerator<ActivityAttendingContact> GetEnumerator()
      {
         return _activityAttendingContactItems.GetEnumerator();
      }

      IEnumerator IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }

      internal void Init()
      {
         var repository = new ActivityAttendingContactCollectionRepository();
         _allActivityAttendingContactItems = repository.FillActivityAttendingContactCollection(this._activity, this._user);
      }

      /// <summary>
      /// With search text, the order of the fulltext result decides the order of matches, before
      /// SortCollection re-sorts them. Attendees not in the result are dropped. Without search
      /// text, every attendee is copied.
      /// </summary>
      private void OnlyItemsUsingFilter()
      {
         _activityAttendingContactItems = new List<ActivityAttendingContact>();

         if (_filter != null && !string.IsNullOrWhiteSpace(_filter.SearchText))
         {
            var customerContactCollectionFilterBuilder = new CustomerContactCollectionFilterBuilder();
            customerContactCollectionFilterBuilder.FilterCustomersUsingFulltext(_filter.SearchText);

            var customerContactCollection = new CustomerContactCollection(_user, true);
            customerContactCollection.LoadItems(customerContactCollectionFilterBuilder, CustomerContactSorting.SurnameAscending, CustomerContactSorting.NameAscending, CustomerContactSorting.TitleAscending);

            for (var i = 0; i < customerContactCollection.Count(); i++)
            {
               if (_allActivityAttendingContactItems.ContainsKey(customerContactCollection.GetPrimaryKeyOfIndex(i)))
               {
                  _activityAttendingContactItems.Add(_allActivityAttendingContactItems[customerContactCollection.GetPrimaryKeyOfIndex(i)]);
               }
            }
         }
         else
         {
            _activityAttendingContactItems.AddRange(_allActivityAttendingContactItems.Values);
         }
      }

      /// <summary>
      /// Sort key is the surname, or the name when the surname is null, then the name, then the
      /// title. For example, surname "adams" sorts before "Baker". A contact with null surname and
      /// name "Carter" sorts between them.
      /// </summary>
      private void SortCollection()
      {
         if (_activityAttendingContactItems == null)
         {
            throw new System.InvalidOperationException();
         }

         //// must be case insensitive
         _activityAttendingContactItems = _activityAttendingContactItems.OrderBy(x => x.CustomerContact.Surname == null ? x.CustomerContact.Name : x.CustomerContact.Surname, new CaseInsensitiveComparer())
                                                                        .ThenBy(x => x.CustomerContact.Name, new CaseInsensitiveComparer())
                                                                        .ThenBy(x => x.CustomerContact.Title, new CaseInsensitiveComparer()).ToList();
      }

      /// <summary>
      /// Runs a new customer contact query on every call. The fulltext condition is applied only
      /// when the filter has search text.
      /// </summary>
      private bool IsExistNewItemInFilteredList(int contactInternalId)
      {
         var customerContactCollection = new CustomerContactCollection(_user, true);
         var customerContactCollectionFilterBuilder = new CustomerContactCollectionFilterBuilder();
         if (_filter != null && !string.IsNullOrWhiteSpace(_filter.SearchText))
         {
            customerContactCollectionFilterBuilder.FilterCustomersUsingFulltext(_filter.SearchText);
         }

         customerContactCollection.LoadItems(customerContactCollectionFilterBuilder, CustomerContactSorting.SurnameAscending, CustomerContactSorting.NameAscending, CustomerContactSorting.TitleAscending);

         return customerContactCollection.GetContactByInternalId(contactInternalId) != null;
      }

      /// <summary>
      /// Ordinal comparison that ignores case.
      /// </summary>
      private class CaseInsensitiveComparer : IComparer<string>
      {
         public int Compare(string x, string y)
         {
            return string.Compare(x, y, System.StringComparison.OrdinalIgnoreCase);
         }
      }
   }
}
