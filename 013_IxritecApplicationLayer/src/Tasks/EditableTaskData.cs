/*
 * Holds the editable fields of a task and raises events so a UI can reload the choice lists that
 * depend on the current selection. Changing the customer raises AvailableSalesTeamsChanged, and
 * also AvailableAssignableObjectsChanged when a customer appears or disappears. Changing the sales
 * team raises AvailableUserGroupsChanged and AvailableAssignableObjectsChanged. The Get...Async
 * methods build their lists from the current SalesTeam and Customer, so each event signals that
 * the matching list may be stale. UserGroup and ToBeDoneBy can be set only when the instance was
 * built with checkIfUserGroupIsEditable true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Groups;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Tasks.Data;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Tasks
{
    public class EditableTaskData
    {
        /// <summary>
        /// Set once in the constructor; when false, both the UserGroup and ToBeDoneBy setters throw
        /// InvalidOperationException.
        /// </summary>
        private readonly bool _checkIfUserGroupIsEditable;

        /// <summary>
        /// Supplied by the caller and reloaded in place on every
        /// GetAvailableAssignableObjectsToTaskAsync call, so their contents reflect the last
        /// search.
        /// </summary>
        private readonly MonitoringDefinitionCollection _assignableMonitoringDefinitions;
        private readonly FormDefinitionCollection _assignableFormDefinitions;

        private Customer _customer;
        private SalesTeam _salesTeam;
        private UserGroup _userGroup;
        private UserGroupAssignmentType _toBeDoneBy;
        /// <summary>
        /// Created on the first GetAvailableSalesTeamsAsync call that has a customer, then reused.
        /// </summary>
        private SalesTeamPresenter _salesTeamPresenter;

        public event EventHandler AvailableUserGroupsChanged;

        public event EventHandler<UserGroupAssignmentType> ToBeDoneByChanged;

        public event EventHandler AvailableAssignableObjectsChanged;

        public event EventHandler AvailableSalesTeamsChanged;

        /// <summary>
        /// Writes straight into the backing fields, so no events fire during construction and the
        /// editability check does not apply to the initial user group and ToBeDoneBy.
        /// </summary>
        internal EditableTaskData(string subject, DateTime validFrom, DateTime? validTill, DateTime? deadline,
                                  TaskPriority priority, string note, CodelistItem type, Customer customer,
                                  SalesTeam salesTeam, UserGroup userGroup,
                                  UserGroupAssignmentType toBeDoneBy,
                                  AssignableObjectToTask assignableObject, bool checkIfUserGroupIsEditable,
                                  MonitoringDefinitionCollection assignableMonitoringDefinitions,
                                  FormDefinitionCollection assignableFormDefinitions)
        {
            Subject = subject;
            ValidFrom = validFrom;
            ValidTill = validTill;
            Deadline = deadline;
            Priority = priority;
            Note = note;
            Type = type;
            this._customer = customer;
            this._salesTeam = salesTeam;
            this._userGroup = userGroup;
            _toBeDoneBy = toBeDoneBy;
            AssignableObject = assignableObject;
            _checkIfUserGroupIsEditable = checkIfUserGroupIsEditable;
            _assignableMonitoringDefinitions = assignableMonitoringDefinitions;
            _assignableFormDefinitions = assignableFormDefinitions;
        }

        [StringLength(128)]
        public string Subject { get; set; }

        public DateTime ValidFrom { get; set; }

        public DateTime? ValidTill { get; set; }

        public DateTime? Deadline { get; set; }

        public TaskPriority Priority { get; set; }

        public string Note { get; set; }

        public CodelistItem Type { get; set; }

        public Customer Customer
        {
            get { return _customer; }
            set
            {
                // Customers are compared by CustomerInternalId, so assigning another instance of
                // the same customer raises nothing.
                if (!EqualsCustomer(_customer, value))
                {
                    // Monitorings are offered only when a customer is set, so only a switch
                    // between no customer and some customer changes the assignable objects. For
                    // example, null to A raises both events, while A to B raises only the sales
                    // team event.
                    var presenceChanged = _customer == null || value == null;

                    _customer = value;

                    if (presenceChanged)
                        OnAvailableAssignableObjectsChanged();

                    OnAvailableSalesTeamChanged();
                }
            }
        }

        public SalesTeam SalesTeam
        {
            get { return _salesTeam; }

            set
            {
                // A null sales team is rejected with System.IO.InvalidDataException.
                if (value == null)
                {
                    throw new System.IO.InvalidDataException();
                }

                // Compared by SalesTeamInternalId. User groups are loaded per sales team and
                // assignable objects are filtered by it, so a real change invalidates both lists.
                if (!EqualsSalesTeam(_salesTeam, value))
                {
                    _salesTeam = value;

                    OnAvailableUserGroupsChanged();
                    OnAvailableAssignableObjectsChanged();
                }
            }
        }

        public UserGroup UserGroup
        {
            get { return _userGroup; }
            set
            {
                if (!_checkIfUserGroupIsEditable)
                    throw new InvalidOperationException();

                // Set on every assignment, even of the same group or of null, and never cleared by
                // this class.
                IsUserGroupChanged = true;
                _userGroup = value;

                // Picking a group resets ToBeDoneBy to a default: Anyone when a customer is set,
                // Everyone when none is. Assigning null leaves ToBeDoneBy as it was.
                if (_userGroup != null)
                {
                    var oldValue = ToBeDoneBy;

                    if (_customer != null)
                    {
                        ToBeDoneBy = UserGroupAssignmentType.Anyone;
                    }
                    else
                    {
                        ToBeDoneBy = UserGroupAssignmentType.Everyone;
                    }

                    if (oldValue != ToBeDoneBy)
                    {
                        // Posted to the UI context instead of being raised inline. The lambda
                        // reads ToBeDoneBy when it runs, so a later change made before then is
                        // what gets reported.
                        ApplicationSessionContext.Instance.PostInUiContext(() => { OnToBeDoneByChanged(ToBeDoneBy); });
                    }
                }
            }
        }

        public UserGroupAssignmentType ToBeDoneBy
        {
            get { return _toBeDoneBy; }
            set
            {
                // Shares the UserGroup gate but raises no event; ToBeDoneByChanged comes only from
                // the UserGroup setter.
                if (!_checkIfUserGroupIsEditable)
                    throw new InvalidOperationException();

                _toBeDoneBy = value;
            }
        }

        public AssignableObjectToTask AssignableObject { get; set; }

        internal bool IsUserGroupChanged { get; private set; }

        /// <summary>
        /// Loads on CustomTaskScheduler and returns an empty presenter when no sales team is set. A
        /// blank or whitespace search adds no fulltext filter. Each group's users are loaded one
        /// group at a time, and only groups with at least one user are kept.
        /// </summary>
        public async Task<CollectionPresenter<UserGroup>> GetAvailableUserGroupsAsync(string searchText = null)
        {
            var userGroups = new List<UserGroup>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SalesTeam != null)
                {
                    var collection = new BusinessLayer.Groups.UserGroupCollection(SalesTeam.BlSalesTeam);
                    var filter = new BusinessLayer.Groups.GroupCollectionFilterBuilder();

                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filter.FilterGroupsUsingFulltext(searchText);
                    }

                    collection.LoadItems(filter);

                    foreach (var userGroup in collection)
                    {
                        if (userGroup.Users.LoadItems().Any())
                        {
                            userGroups.Add(new UserGroup(userGroup));
                        }
                    }
                }
            });

            return new CollectionPresenter<UserGroup>(userGroups);
        }

        /// <summary>
        /// Form definitions for the sales team are always included. Monitoring definitions are
        /// added only when a customer is set. The same search text narrows both.
        /// </summary>
        public async Task<CollectionPresenter<AssignableObjectToTask>> GetAvailableAssignableObjectsToTaskAsync(string searchText = null)
        {
            var assignableObjects = new List<AssignableObjectToTask>();
            await CustomTaskScheduler.Schedule(() =>
            {
                if (SalesTeam != null)
                {
                    var filterFormDefinitions = new FormDefinitionCollectionFilterBuilder();
                    filterFormDefinitions.FilterFormsForSalesTeam(SalesTeam.BlSalesTeam);
                    filterFormDefinitions.FilterFormsAssignableOnFe();
                    if (!string.IsNullOrWhiteSpace(searchText))
                    {
                        filterFormDefinitions.FilterFormsUsingFulltext(searchText);
                    }

                    _assignableFormDefinitions.LoadItems(filterFormDefinitions);
                    foreach (var formDefinition in _assignableFormDefinitions)
                    {
                        assignableObjects.Add(new AssignableFormToTask(formDefinition));
                    }

                    if (Customer != null)
                    {
                        var filterMonitoringDefinition = new MonitoringDefinitionCollectionFilterBuilder();
                        filterMonitoringDefinition.FilterMonitoringsForSalesTeam(SalesTeam.BlSalesTeam);
                        filterMonitoringDefinition.FilterMonitoringsAssignableOnFe();
                        if (!string.IsNullOrWhiteSpace(searchText))
                        {
                            filterMonitoringDefinition.FilterMonitoringsUsingFulltext(searchText);
                        }

                        _assignableMonitoringDefinitions.LoadItems(filterMonitoringDefinition);
                        foreach (var monitoringDefinition in _assignableMonitoringDefinitions)
                        {
                            assignableObjects.Add(new AssignableMonitoringToTask(monitoringDefinition));
                        }
                    }
                }
            });

            // Sorted by Name only when there are two or more items; an empty or single-item list
            // is returned as built.
            return new CollectionPresenter<AssignableObjectToTask>(assignableObjects.Count > 1 ? assignableObjects.OrderBy(x => x.Name).ToList() : assignableObjects);
        }

        /// <summary>
        /// With a customer, returns the teams shared by the current user and that customer; without
        /// one, returns all of the user's teams.
        /// </summary>
        public async Task<CollectionPresenter<SalesTeam>> GetAvailableSalesTeamsAsync()
        {
            CollectionPresenter<SalesTeam> availableSalesTeams;
            if (_customer != null)
            {
                if (_salesTeamPresenter == null)
                    _salesTeamPresenter = new SalesTeamPresenter();

                availableSalesTeams = await _salesTeamPresenter.GetSalesTeamsForUserAndCustomerAsync(ApplicationSessionContext.Instance.CurrentUser, _customer);
            }
            else
            {
                availableSalesTeams = await ApplicationSessionContext.Instance.CurrentUser.GetSalesTeamsForUserOnlyAsync();
            }

            return availableSalesTeams;
        }

        /// <summary>
        /// Null-safe comparison: two nulls are equal, one null is unequal, otherwise the internal
        /// ids decide. The two helpers below follow the same rule.
        /// </summary>
        internal bool EqualsCustomer(Customer c1, Customer c2)
        {
            return (c1 == null && c2 == null) || (c1 != null && c2 != null && c1.CustomerInternalId == c2.CustomerInternalId);
        }

        internal bool EqualsUserGroup(UserGroup ug1, UserGroup ug2)
        {
            return (ug1 == null && ug2 == null) || (ug1 != null && ug2 != null && ug1.BlUserGroup.GroupInternalId == ug2.BlUserGroup.GroupInternalId);
        }

        private bool EqualsSalesTeam(SalesTeam s1, SalesTeam s2)
        {
            return (s1 == null && s2 == null) || (s1 != null && s2 != null && s1.BlSalesTeam.SalesTeamInternalId == s2.BlSalesTeam.SalesTeamInternalId);
        }

        /// <summary>
        /// Raised synchronously on the calling thread, unlike ToBeDoneByChanged, which is posted to
        /// the UI context.
        /// </summary>
        private void OnAvailableUserGroupsChanged()
        {
            AvailableUserGroupsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnToBeDoneByChanged(UserGroupAssignmentType e)
        {
            ToBeDoneByChanged?.Invoke(this, e);
        }

        private void OnAvailableAssignableObjectsChanged()
        {
            AvailableAssignableObjectsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnAvailableSalesTeamChanged()
        {
            AvailableSalesTeamsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
