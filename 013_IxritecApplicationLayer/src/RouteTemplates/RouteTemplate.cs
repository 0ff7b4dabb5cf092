/*
 * Wraps a business-layer route template for the application layer, exposing its fields, a cached
 * list of item wrappers, and save, copy, revert and remove operations that raise events for
 * whoever holds the template. Business-layer work runs inside CustomTaskScheduler.Schedule. The
 * cached list _items is set to null whenever it must be rebuilt and is rebuilt by
 * ReloadItemsCollectionAsync; adding, removing and reordering items keep 1-based sequence numbers
 * per day. Applying goes through ApplyRouteTemplateRepository for a start date, where item day N
 * maps to the start date plus N-1 days; helpers can first check for, or remove, the current user's
 * opened activities on those days. Removing, reverting and saving first check CanEditAsync and
 * throw InvalidOperationException when editing is not allowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using User = Ixritec.BusinessLayer.Users.User;
using Activity = Ixritec.BusinessLayer.Activities.Activity;
using ActivityStatus = Ixritec.BusinessLayer.Activities.ActivityStatus;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;
using CustomerActivity = Ixritec.BusinessLayer.Activities.CustomerActivity;
using NonCustomerActivity = Ixritec.BusinessLayer.Activities.NonCustomerActivity;
using RelatedEntity = Ixritec.BusinessLayer.Activities.RelatedEntity;

namespace Ixritec.ApplicationLayer.RouteTemplates
{
    /// <summary>
    /// Application-layer view of one route template; all field values live in the wrapped business
    /// object, so property setters change it directly until SaveAsync persists it.
    /// </summary>
    public class RouteTemplate
    {
        /// <summary>
        /// Replaced only through RouteTemplateBl, which also drops the cached items so they are
        /// rebuilt from the new object.
        /// </summary>
        private Ixritec.BusinessLayer.RouteTemplates.RouteTemplate _routeTemplate;
        /// <summary>
        /// Cached item wrappers; null means not loaded yet. AddRouteTemplateItem and the sequence
        /// helpers dereference it directly, so it must be loaded through GetRouteTemplateItemsAsync
        /// or ApplyAsync before they run.
        /// </summary>
        private List<RouteTemplateItem> _items;
        /// <summary>
        /// Holds a reference back to this template and carries out the apply step and the default
        /// activity type lookup.
        /// </summary>
        private readonly ApplyRouteTemplateRepository _applyRouteTemplateRepository;
        private readonly IOperationLog _operationLog;

        /// <summary>
        /// Creates its own OperationLog; the other constructor takes one from the caller.
        /// </summary>
        internal RouteTemplate(Ixritec.BusinessLayer.RouteTemplates.RouteTemplate routeTemplate)
        {
            _routeTemplate = routeTemplate;
            _applyRouteTemplateRepository = new ApplyRouteTemplateRepository(this);
            _operationLog = new OperationLog();
        }

        internal RouteTemplate(Ixritec.BusinessLayer.RouteTemplates.RouteTemplate routeTemplate, IOperationLog operationLog)
        {
            _routeTemplate = routeTemplate;
            _applyRouteTemplateRepository = new ApplyRouteTemplateRepository(this);
            _operationLog = operationLog;
        }

        public event EventHandler<CollectionItemAddEventArgs<RouteTemplateItem>> RouteTemplateItemAdded;
        public event EventHandler<CollectionItemRemoveEventArgs<RouteTemplateItem>> RouteTemplateItemRemoved;
        /// <summary>
        /// The internal events let an owning collection react to removal, saving, reverting and
        /// copying of this template.
        /// </summary>
        internal event EventHandler Removed;
        internal event EventHandler Saved;
        internal event EventHandler Reverted;
        /// <summary>
        /// Carries the new copy as its argument, raised before the copy's RefreshCollection
        /// delegate is invoked.
        /// </summary>
        internal event EventHandler<RouteTemplate> Copied;

        [StringLength(255)]
        public string Name
        {
            get => _routeTemplate.Name;
            set => _routeTemplate.Name = value;
        }

        [StringLength(128)]
        public string TextField
        {
            get => _routeTemplate.TextField;
            set => _routeTemplate.TextField = value;
        }

        [MaxCountOfDigits(14)]
        [MaxCountOfDecimalPlaces(4)]
        public decimal? DecimalField
        {
            get => _routeTemplate.DecimalField;
            set => _routeTemplate.DecimalField = value;
        }

        /// <summary>
        /// Read-only and possibly null; no setter is exposed, unlike Id.
        /// </summary>
        public int? RouteTemplateInternalId => _routeTemplate.RouteTemplateInternalId;

        public string Id
        {
            get => _routeTemplate.Id;
            set => _routeTemplate.Id = value;
        }

        public int? IntegerField
        {
            get => _routeTemplate.IntegerField;
            set => _routeTemplate.IntegerField = value;
        }

        /// <summary>
        /// Set on templates produced by CopyAsync and cleared by SaveAsync; RevertChangesAsync uses
        /// it to decide between deleting and reloading.
        /// </summary>
        internal bool IsCopy { get; set; }

        internal Ixritec.BusinessLayer.RouteTemplates.RouteTemplate RouteTemplateBl
        {
            get => _routeTemplate;
            // Swapping the business object sets _items to null, so the next read rebuilds the
            // wrappers from the new object.
            set
            {
                _routeTemplate = value;
                _items = null;
            }
        }

        /// <summary>
        /// Supplied from outside; RemoveAsync invokes it without a null check, so it must be
        /// assigned before removal.
        /// </summary>
        internal Func<Task> RemoveAction { get; set; }
        /// <summary>
        /// Invoked on a new copy right after the Copied event, so it must already be assigned by
        /// then.
        /// </summary>
        internal Func<Task> RefreshCollection { get; set; }

        private Ixritec.BusinessLayer.RouteTemplates.RouteTemplateItemCollection RouteTemplateItemCollection =>
            _routeTemplate.RouteTemplateItems;

        public async Task RemoveAsync()
        {
            // Throws InvalidOperationException before anything is removed if the current user may
            // not edit.
            await CheckIfEditIsAllowed();
            await RemoveAction();
            OnRouteTemplateRemoved();
        }

        /// <summary>
        /// The copy is not checked against CanEditAsync; only later edits of it are.
        /// </summary>
        public async Task<RouteTemplate> CopyAsync()
        {
            RouteTemplate copy = null;
            // The business object is copied on the scheduler, and the copy gets a fresh wrapper
            // with its own repository and OperationLog.
            await CustomTaskScheduler.Schedule(() =>
                copy = new RouteTemplate(_routeTemplate.Copy()));
            OnRouteTemplateCopied(copy);
            await copy.RefreshCollection();
            // Marking the copy and clearing its name happen after the refresh, so a later revert
            // deletes the unsaved copy rather than reloading it.
            copy.IsCopy = true;
            copy.Name = null;
            return copy;
        }

        public async Task RevertChangesAsync()
        {
            await CheckIfEditIsAllowed();
            // An unsaved copy has nothing to return to, so reverting removes it entirely through
            // RemoveAsync, which runs the edit check a second time.
            if (IsCopy) await RemoveAsync();
            else
            {
                // Dropping the cache makes the next item read rebuild the wrappers from the
                // business object.
                _items = null;
                OnReverted();
            }
        }

        public async Task SaveAsync()
        {
            await CheckIfEditIsAllowed();
            // Only after Save completes is the copy flag cleared and the Saved event raised; if
            // Save throws, neither happens.
            await CustomTaskScheduler.Schedule(_routeTemplate.Save);
            IsCopy = false;
            OnRouteTemplateSaved();
        }

        /// <summary>
        /// Applies the template, then clears the travel-time cache for each distinct item day. For
        /// day 3, the cleared date is the start date's calendar day plus 2 days.
        /// </summary>
        public async Task ApplyAsync(DateTime startDate)
        {
            await ApplyRouteTemplateAsync(startDate);
            // Reloads only when _items is null, so the day grouping below uses the cached items
            // when they are present.
            await ReloadItemsCollectionAsync();
            foreach (var group in _items.GroupBy(x => x.Day))
            {
                var date = startDate.Date.AddDays(group.Key - 1);
                await TravelTimeStorage.ClearCacheAsync(date);
            }
        }

        /// <summary>
        /// Returns true as soon as one matching opened activity of the current user is found on any
        /// item day. All covers customer activities and non-customer activities with no attending
        /// users; Customer and the remaining group cover one side each.
        /// </summary>
        public async Task<bool> ExistsAnyActivitiesInAppliedDaysAsync(DateTime startDate,
            ActivityTypeGroup activityTypeGroup = ActivityTypeGroup.All)
        {
            // Loads the items if they are not cached; the returned presenter is not needed here.
            if (_items == null) await GetRouteTemplateItemsAsync();
            var result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                // One collection is reused for every day; LoadItems runs again with that day's
                // filter on each pass.
                var activitiesCollection =
                    new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
                foreach (var day in _items.Select(x => x.Day).Distinct())
                {
                    activitiesCollection.LoadItems(GetActivitiesCollectionFilterBuilder(startDate
                        .AddDays(day - 1)));

                    if (activityTypeGroup == ActivityTypeGroup.All)
                    {
                        if (activitiesCollection.Any(x => x.RelatedEntity == RelatedEntity.Customer))
                        {
                            result = true;
                            return;
                        }

                        // The cast is valid because only activities with no related entity are
                        // taken, and CloseExistingActivities casts those to NonCustomerActivity in
                        // the same way.
                        foreach (var activity in
                            activitiesCollection.Where(x => x.RelatedEntity == RelatedEntity.None)
                                .Cast<NonCustomerActivity>())
                        {
                            if (GetIsSingleUserEvent(activity))
                            {
                                result = true;
                                break;
                            }
                        }

                        // The break above only leaves the inner loop; this return leaves the
                        // scheduled lambda and skips the remaining days.
                        if (result) return;
                    }
                    else if (activityTypeGroup == ActivityTypeGroup.Customer)
                    {
                        if (activitiesCollection.Any(x => x.RelatedEntity == RelatedEntity.Customer))
                        {
                            result = true;
                            return;
                        }
                    }
                    else
                    {
                        foreach (var activity in
                            activitiesCollection.Where(x => x.RelatedEntity == RelatedEntity.None)
                                .Cast<NonCustomerActivity>())
                        {
                            if (GetIsSingleUserEvent(activity))
                            {
                                result = true;
                                break;
                            }
                        }

                        if (result) return;
                    }
                }
            });
            return result;
        }

        /// <summary>
        /// Removes matching activities on every item day first, then applies the template, so the
        /// removal also covers days that the apply step is about to fill.
        /// </summary>
        public async Task ApplyAndRemoveActivitiesInAppliedDaysAsync(DateTime startDate,
            ActivityTypeGroup activityTypeGroup = ActivityTypeGroup.All)
        {
            if (_items == null) await GetRouteTemplateItemsAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                CloseExistingActivities(startDate, activityTypeGroup);
            });
            await ApplyRouteTemplateAsync(startDate);
        }

        /// <summary>
        /// Each call returns a new presenter over the same cached list, so items added or removed
        /// later are seen through it.
        /// </summary>
        public async Task<CollectionPresenter<RouteTemplateItem>> GetRouteTemplateItemsAsync()
        {
            await ReloadItemsCollectionAsync();
            return new CollectionPresenter<RouteTemplateItem>(_items);
        }

        public async Task<RouteTemplateItem> AddRouteTemplateItem(Customer customer, int day)
        {
            RouteTemplateItem item = null;
            // The lookup runs before the scheduled block; when it returns null, the item keeps
            // whatever activity type and duration AddRouteTemplateItem gives it.
            var activityType = await _applyRouteTemplateRepository.GetDefaultActivityTypeAsync(customer);
            await CustomTaskScheduler.Schedule(() =>
            {
                var itemBl = RouteTemplateItemCollection.AddRouteTemplateItem(customer.BlCustomer);
                if (activityType != null)
                {
                    itemBl.ActivityType = activityType.BlCodelistItem;
                    var customerActivityType = customer.BlCustomer.GetCustomerActivityType(activityType.BlCodelistItem);
                    // The duration comes from the customer's own settings for that activity type,
                    // read as minutes; for example, 45 gives a 45-minute item.
                    itemBl.Duration = TimeSpan.FromMinutes(customerActivityType.Duration);
                }

                item = RouteTemplateItem.Create(itemBl);
            });
            // Day must be set before the item joins the list, because GetSeqNo counts items on
            // that day including the new one. With two items already on day 1, the new item gets
            // Seqno 3.
            item.Day = day;
            _items.Add(item);
            item.Seqno = GetSeqNo(day);
            // The index sent to subscribers is the item's position at the end of the list, not its
            // sequence number.
            OnRouteTemplateItemAdded(item, _items.Count - 1);
            return item;
        }

        public async Task RemoveItemAsync(RouteTemplateItem item)
        {
            var index = -1;
            await CustomTaskScheduler.Schedule(() =>
            {
                // The index is read before removal so subscribers get the item's former position;
                // it stays -1 if the item was not in the list.
                index = _items.IndexOf(item);
                _items.Remove(item);
                // Runs after the list removal so that later items on the same day move down one
                // position and numbers stay continuous.
                RefreshSeqNoAfterRemove(item);
                RouteTemplateItemCollection.RemoveRouteTemplateItem(item.RouteTemplateItemBl);
            });
            OnRouteTemplateItemRemoved(item, index);
        }

        /// <summary>
        /// Shifts items only on the source's day. Moving Seqno 1 onto Seqno 3 turns 2 and 3 into 1
        /// and 2 and gives source 3; moving 3 onto 1 turns 1 and 2 into 2 and 3 and gives source 1.
        /// </summary>
        public void ReorderRouteTemplateItems(RouteTemplateItem source, RouteTemplateItem destination)
        {
            if (source.Seqno != destination.Seqno)
            {
                if (source.Seqno < destination.Seqno)
                {
                    // The destination's number is saved before the loop, because the loop changes
                    // the destination's own Seqno.
                    var newSeqNo = destination.Seqno;
                    foreach (var item in _items.Where(x => x.Day == source.Day && x.Seqno > source.Seqno &&
                                                           x.Seqno <= destination.Seqno))
                    {
                        item.Seqno--;
                    }

                    source.Seqno = newSeqNo;
                }
                else
                {
                    var newSeqNo = destination.Seqno;
                    foreach (var item in _items.Where(x => x.Day == source.Day && x.Seqno < source.Seqno &&
                                                           x.Seqno >= destination.Seqno))
                    {
                        item.Seqno++;
                    }

                    source.Seqno = newSeqNo;
                }
            }
        }

        /// <summary>
        /// Editing is allowed unless the configured mode is Restricted; in Restricted mode only the
        /// template's creator may edit.
        /// </summary>
        public async Task<bool> CanEditAsync()
        {
            var currentUser = ApplicationSessionContext.Instance.CurrentUser;
            var editMode = await currentUser.Configuration.GetEditRouteTemplatesModeAsync();
            var isUserCreator = await IsUserCreatorAsync(currentUser);
            return editMode != Ixritec.BusinessLayer.Configurations.EditRouteTemplatesMode.Restricted ||
                   isUserCreator;
        }

        protected virtual void OnReverted()
        {
            Reverted?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnRouteTemplateSaved()
        {
            Saved?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnRouteTemplateRemoved()
        {
            Removed?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnRouteTemplateCopied(RouteTemplate e)
        {
            Copied?.Invoke(this, e);
        }

        protected virtual void OnRouteTemplateItemRemoved(RouteTemplateItem item, int index)
        {
            RouteTemplateItemRemoved?.Invoke(this, new CollectionItemRemoveEventArgs<RouteTemplateItem>(item, index));
        }

        protected virtual void OnRouteTemplateItemAdded(RouteTemplateItem item, int index)
        {
            RouteTemplateItemAdded?.Invoke(this, new CollectionItemAddEventArgs<RouteTemplateItem>(item, index));
        }

        private async Task ApplyRouteTemplateAsync(DateTime startDate)
        {
            await _applyRouteTemplateRepository.ApplyAsync(startDate);
        }

        /// <summary>
        /// Rebuilds wrappers only when the cache is null. The list is filled inside the scheduled
        /// block and assigned to _items only afterwards, so a failed load leaves the cache null.
        /// </summary>
        private async Task ReloadItemsCollectionAsync()
        {
            if (_items == null)
            {
                var items = new List<RouteTemplateItem>();
                await CustomTaskScheduler.Schedule(() =>
                {
                    RouteTemplateItemCollection.LoadItems();
                    foreach (var item in RouteTemplateItemCollection)
                    {
                        var routeTemplateItem = RouteTemplateItem.Create(item);
                        items.Add(routeTemplateItem);
                    }
                });
                _items = items;
            }
        }

        private void RefreshSeqNoAfterRemove(RouteTemplateItem item)
        {
            // The matching items are copied to a list first and then decremented, so changing
            // Seqno cannot affect which items are selected.
            foreach (var i in _items.Where(x => x.Day == item.Day && x.Seqno > item.Seqno).ToList()) i.Seqno--;
        }

        /// <summary>
        /// Gives the next free 1-based number for the day when called after the new item has been
        /// added, as AddRouteTemplateItem does.
        /// </summary>
        private int GetSeqNo(int day)
        {
            return _items.Count(x => x.Day == day);
        }

        /// <summary>
        /// Selects the current user's opened activities in the 24 hours minus one millisecond
        /// starting at the given date value.
        /// </summary>
        private ActivityCollectionFilterBuilder GetActivitiesCollectionFilterBuilder(DateTime date)
        {
            var filterBuider = new ActivityCollectionFilterBuilder();
            filterBuider.FilterActivitiesWithStatuses(new List<ActivityStatus> { BusinessLayer.Activities.ActivityStatus.Opened });
            filterBuider.FilterActivitiesWitihinTimeSpan(date, date.AddDays(1).AddMilliseconds(-1));
            filterBuider.FilterActivitiesForUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            return filterBuider;
        }

        /// <summary>
        /// Customer activities are removed only while their status is Opened; non-customer
        /// activities are removed whatever their status.
        /// </summary>
        private void CloseActivity(Activity activity, ActivityCollection collection)
        {
            var user = ApplicationSessionContext.Instance.CurrentUser.BlUser;
            if (activity.RelatedEntity == RelatedEntity.Customer)
            {
                var customerActivity = (CustomerActivity)activity;

                if (customerActivity.Status.Equals(BusinessLayer.Activities.ActivityStatus.Opened))
                {
                    collection.RemoveActivity(customerActivity, user);
                }
            }
            else
            {
                var nonCustomerActivity = (NonCustomerActivity)activity;
                collection.RemoveActivity(nonCustomerActivity, user);
            }
        }

        /// <summary>
        /// Each day's list is copied before the loop because CloseActivity removes entries from the
        /// same collection during the pass.
        /// </summary>
        private void CloseExistingActivities(DateTime startDate, ActivityTypeGroup activityTypeGroup)
        {
            var activitiesCollection =
                new ActivityCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
            foreach (var day in _items.Select(x => x.Day).Distinct())
            {
                activitiesCollection.LoadItems(GetActivitiesCollectionFilterBuilder(startDate
                    .AddDays(day - 1)));

                if (activityTypeGroup == ActivityTypeGroup.All)
                {
                    foreach (var activity in activitiesCollection.ToList())
                    {
                        if (activity.RelatedEntity == RelatedEntity.None)
                        {
                            // Non-customer activities are removed only when they have no attending
                            // users; customer activities are always removed under All.
                            if (GetIsSingleUserEvent((NonCustomerActivity)activity))
                            {
                                CloseActivity(activity, activitiesCollection);
                            }
                        }
                        else
                        {
                            CloseActivity(activity, activitiesCollection);
                        }
                    }
                }
                else if (activityTypeGroup == ActivityTypeGroup.Customer)
                {
                    foreach (var activity in activitiesCollection.Where(x => x.RelatedEntity == RelatedEntity.Customer)
                        .ToList())
                    {
                        CloseActivity(activity, activitiesCollection);
                    }
                }
                else
                {
                    foreach (var activity in
                        activitiesCollection.Where(x => x.RelatedEntity == RelatedEntity.None).ToList())
                    {
                        if (GetIsSingleUserEvent((NonCustomerActivity)activity))
                        {
                            CloseActivity(activity, activitiesCollection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shared guard for the remove, revert and save paths; the exception stops the operation
        /// before any change is made.
        /// </summary>
        private async Task CheckIfEditIsAllowed()
        {
            if (!await CanEditAsync()) throw new InvalidOperationException("Edit route template is not allowed !");
        }

        private async Task<bool> IsUserCreatorAsync(Ixritec.ApplicationLayer.Users.User currentUser)
        {
            User creator = null;
            // The creator is read on the scheduler; with no creator the user is not the creator,
            // so Restricted mode refuses the edit.
            await CustomTaskScheduler.Schedule(() => creator = _routeTemplate.Creator);
            return creator != null && currentUser.UserInternalId == creator.UserInternalId;
        }

        /// <summary>
        /// Loads the attending users and returns true only when the list is empty.
        /// </summary>
        private bool GetIsSingleUserEvent(NonCustomerActivity nonCustomerActivity)
        {
            var attedingUsers = nonCustomerActivity.GetAttendingUsers();
            attedingUsers.LoadItems();
            return !attedingUsers.Any();
        }
    }
}
