/*
 * Wraps one user record for the application layer, giving read-only profile data and building
 * presenters and collections from that user's data. Each instance holds an IUser for reading data
 * and, when available, the business-layer user it was built from, which the sales-team,
 * activity-summary and privacy-policy methods need. Feature getters first check a permission on
 * the session's current user and throw InvalidOperationException if it is missing. Collection
 * loading runs inside CustomTaskScheduler.Schedule and is awaited. The business-layer items are
 * then wrapped in application-layer types and returned in a CollectionPresenter.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.DistributionLists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.PrivacyPolicy;
using Ixritec.BusinessLayer.ReceivablePayments;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Targets;
using Ixritec.BusinessLayer.WorkingDay;
using Ixritec.NetworkStorageHashing;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Activities.ExternalActivitySupport;
using Ixritec.ApplicationLayer.Absences;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Core.RegexFilters;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Expenses;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.ApplicationLayer.Infrastructure.Blobs;
using Ixritec.ApplicationLayer.Journeys;
using Ixritec.ApplicationLayer.Messages;
using Ixritec.ApplicationLayer.RouteTemplates;
using Ixritec.ApplicationLayer.SalesFolder;
using Ixritec.ApplicationLayer.SalesTeams;
using Ixritec.ApplicationLayer.Statistics;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.ApplicationLayer.Targets;
using Ixritec.ApplicationLayer.Warehouses;
using ActivityEndSummarySection = Ixritec.ApplicationLayer.Activities.ActivityEndSummarySection;
using ActivityEndSummarySectionType = Ixritec.BusinessLayer.Activities.ActivityEndSummarySectionType;
using DistributionListType = Ixritec.BusinessLayer.DistributionLists.DistributionListType;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;
using FormDefinition = Ixritec.ApplicationLayer.Forms.FormDefinition;
using GlobalDistributionList = Ixritec.ApplicationLayer.Messages.GlobalDistributionList;
using SalesTeam = Ixritec.ApplicationLayer.SalesTeams.SalesTeam;
using Target = Ixritec.ApplicationLayer.Targets.Target;
using Task = System.Threading.Tasks.Task;

namespace Ixritec.ApplicationLayer.Users
{
    /// <summary>
    /// Also implements IRegexSearchable, so a RegexFilter can match users by first and last name.
    /// </summary>
    public class User : IRegexSearchable
    {
        /// <summary>
        /// Source of every profile property and collection read; set by both constructors, so it is
        /// never null after construction.
        /// </summary>
        private readonly IUser _user;

        /// <summary>
        /// Business-layer user; null when the IUser constructor receives something other than a
        /// BlWrapperUser, in which case IsSynchronizedUser is false and
        /// GetSalesTeamsForUserOnlyAsync throws.
        /// </summary>
        private readonly BusinessLayer.Users.User _userBl;

        /// <summary>
        /// Created on first access to Permissions and reused afterwards.
        /// </summary>
        private UserPermissionsPresenter _userPermissionsPresenter;

        /// <summary>
        /// Starts as a Configuration built over this user and can be replaced through
        /// SetConfiguration.
        /// </summary>
        private IConfiguration _configuration;

            /// <summary>
            /// Cached after the first successful GetStatisticsPresenterAsync call, so its customer
            /// list is loaded only once per User instance.
            /// </summary>
            private StatisticsPresenter _statisticsPresenter;

        #region Constructors and factory methods

        /// <summary>
        /// Wraps the business-layer user in a BlWrapperUser so both fields point at the same
        /// underlying user.
        /// </summary>
        internal User(BusinessLayer.Users.User user) 
        {
            this._userBl = user;
            this._user = new BlWrapperUser(user);

            _configuration = new Configuration(this);
            BlobUploader = new BlobUploader();          
        }

        internal User(IUser user)
        {
            // Recovers the business-layer user from a wrapper so _userBl is set whichever
            // constructor built it; other IUser implementations leave _userBl null.
            if (user is BlWrapperUser blWrapper)
            {
                _userBl = blWrapper.User;
            }
            this._user = user;
            _configuration = new Configuration(this);
            BlobUploader = new BlobUploader();
        }

        #endregion

        #region PublicProperties

        public bool IsFromLocalDatabase => _user.IsFromLocalDatabase;

        /// <summary>
        /// Checks for null first because _userBl is absent when the user came from a non-wrapper
        /// IUser.
        /// </summary>
        public bool IsSynchronizedUser => _userBl != null && _userBl.IsSynchronizedUser;
        /// <summary>
        /// Presenter getters like this one build a new presenter on every access, and the lambdas
        /// read the user's collection only when the presenter calls them.
        /// </summary>
        public PersonalDistributionListPresenter PersonalDistributionListPresenter =>
            new PersonalDistributionListPresenter(() => _user.DistributionLists);
        public TaskPresenter TaskPresenter => 
            new TaskPresenter(() => _user.Tasks, null, null);

        public AbsencesPresenter AbsencePresenter => 
            new AbsencesPresenter(() => _user.Absences);

        public RouteTemplatePresenter RouteTemplatePresenter =>
            new RouteTemplatePresenter(this);

        public SalesFolderPresenter SalesFolderPresenter => new SalesFolderPresenter(this);

        public OcbSalesFolderPresenter OcbSalesFolderPresenter => new OcbSalesFolderPresenter(this);

        /// <summary>
        /// Unlike the presenters above, this returns one shared instance created lazily by
        /// InitUserPermissionsPresenterIfNeeded.
        /// </summary>
        public UserPermissionsPresenter Permissions
        {
            get
            {
                InitUserPermissionsPresenterIfNeeded();
                return _userPermissionsPresenter;
            }
        }

        public MessageConversationPresenter MessageConversation => 
            new MessageConversationPresenter(this);

        public string LastName => _user.LastName;

        public string FirstName => _user.FirstName;

        public string LoginName => _user.LoginName;

        public string Id => _user.Id;

        public string Email => _user.Email;

        public string Phone => _user.Phone;

        public string Mobile => _user.Mobile;

        public string Fax => _user.Fax;

        public string SynchronizationId => _user.SynchronizationId;

        public int UserInternalId => _user.UserInternalId;

        internal CashDeskCollection CashDesks => _user.CashDesks;

        internal BusinessLayer.Users.User BlUser => _userBl;

        internal IConfiguration Configuration => _configuration;

        /// <summary>
        /// Replaces the configuration read by Configuration, including the one
        /// GetJourneysPresenterAsync queries.
        /// </summary>
        internal void SetConfiguration(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        internal TripCollection Trips => _user.Trips;

        internal BlobUploader BlobUploader { get; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Two users are equal only by UserInternalId, so two instances built from different
        /// sources for internal id 7 compare equal even if their other data differ; any non-User
        /// object is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            User userObj = obj as User;
            if (userObj == null) return false;
            return this._user.UserInternalId == userObj.UserInternalId;
        }
        public async Task<ExpenseListPresenter> GetExpenseListPresenterAsync()
        {
            // The permission is read from the session's current user, not from this instance, so
            // the check depends on who is logged in.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewExpensesAsync())
            {
                throw new InvalidOperationException();
            }

            return new ExpenseListPresenter(() => _user.Expenses);
        }

        public async Task<CampaignPresenter> GetCampaignsPresenterAsync()
        {
            // Same current-user permission pattern as the expense presenter; the returned
            // CampaignPresenter takes no reference to this user.
            if(!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewCampaignsAsync())
            {
                throw new InvalidOperationException();
            }
            return new CampaignPresenter();
        }

        public async Task<JourneysPresenter> GetJourneysPresenterAsync()
        {
            bool hasPermissionToViewJourneys =  await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewJourneysAsync();
            // The await binds tighter than ==, so the awaited management type is what gets
            // compared with StartFromDriversLogModule.
            bool isDriversLogInProgressFromPv = await this.Configuration.GetDriversLogManagementTypeAsync()
                                                == DriversLogManagementType.StartFromDriversLogModule;
            // Access is refused only when both conditions fail: either the view permission or a
            // drivers-log type of StartFromDriversLogModule is enough.
            if (!hasPermissionToViewJourneys && !isDriversLogInProgressFromPv)
            {
                throw new InvalidOperationException();
            }
            
            return new JourneysPresenter(this);
        }

        /// <summary>
        /// Returns statistics presenter if user can view statistics.
        /// </summary>
        /// <returns>Statistics presenter if user has permission, otherwise throws exception.</returns>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task<StatisticsPresenter> GetStatisticsPresenterAsync()
        {
            // The permission is checked on every call, even when a cached presenter already
            // exists.
            if(!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewStatisticsAsync())
            {
                throw new InvalidOperationException();
            }
            if (_statisticsPresenter == null)
            {
                // On Windows and Android tablet platforms the presenter gets an empty customer
                // list; on any other platform every customer is loaded, sorted by name.
                IEnumerable<Customer> customers =
                    (ApplicationSessionContext.Instance.PlatformType == Core.PlatformType.Windows
                     || ApplicationSessionContext.Instance.PlatformType == Core.PlatformType.AndroidTablet)
                        ? new List<Customer>()
                        : await GetAvailableCustomersAsync();

                _statisticsPresenter = new StatisticsPresenter(this, customers);
            }

            return this._statisticsPresenter;
        }
        /// <summary>
        /// Gets the user's form definitions, optionally filtered by fulltext.
        /// </summary>
        /// <param name="fulltextSearch">If not null or empty, form definitions are filtered using this string.</param>
        /// <returns>Collection of <see cref="FormDefinition" />.</returns>
        public async Task<CollectionPresenter<FormDefinition>> GetFormDefinitionCollectionAsync(string fulltextSearch = null)
        {
            // Filled inside the scheduled delegate and only read after the await completes.
            List<FormDefinition> formDefinitions = new List<FormDefinition>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var formDefinitionCollection = _user.FormDefinitions;

                FormDefinitionCollectionFilterBuilder filter = new FormDefinitionCollectionFilterBuilder();
                // Without a search string the filter builder is passed with no conditions, so
                // every form definition is loaded.
                if (!string.IsNullOrEmpty(fulltextSearch))
                {
                    filter.FilterFormsUsingFulltext(fulltextSearch);
                }

                // Items come back sorted by priority first, then by name within equal priority,
                // and that order is kept in the result.
                formDefinitionCollection.LoadItems(filter, new[] { FormDefinitionSorting.Priority, FormDefinitionSorting.Name, });

                foreach (var formDefinition in formDefinitionCollection)
                {
                    formDefinitions.Add(new FormDefinition(formDefinition));
                }
            });

            return new CollectionPresenter<FormDefinition>(formDefinitions);
        }

        public async Task<CollectionPresenter<SalesTeam>> GetSalesTeamsForUserOnlyAsync()
        {
            // This filter needs the business-layer user, so a user built from a non-wrapper IUser
            // cannot list its sales teams.
            if(this._userBl == null)
            {
                throw new InvalidOperationException();
            }

            List<SalesTeam> salesTeams = new List<SalesTeam>();

            SalesTeamCollectionFilterBuilder filter = new SalesTeamCollectionFilterBuilder();
            // The filter is built before scheduling; only the collection load and wrapping run
            // inside the scheduled delegate.
            filter.FilterSalesTeamForUserOnly(this._userBl);

            await CustomTaskScheduler.Schedule(() =>
            {
                // A new collection is created and filtered, rather than one read from the user.
                SalesTeamCollection salesTeamCollection = new SalesTeamCollection();            
                salesTeamCollection.LoadItems(filter);

                foreach (var salesTeam in salesTeamCollection)
                {
                    salesTeams.Add(new SalesTeam(salesTeam));
                }
            });

            return new CollectionPresenter<SalesTeam>(salesTeams);
        }

        public async Task<SalesTeam> GetDefaultSalesTeamAsync()
        {
            SalesTeam result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // DefaultSalesTeam is wrapped without a null check, so the result is always a
                // SalesTeam wrapper around whatever the user returns.
                result = new SalesTeam(this._user.DefaultSalesTeam);
            });

            return result;
        }     
        /// <summary>
        /// Returns List of budgets for currently logged in user
        /// </summary>
        /// <returns>List of budget for currently logged in user</returns>
        /// <exception cref="InvalidOperationException">Throws exception if user don't have permission for viewing budgets</exception>
        public async Task<CollectionPresenter<Budget>> GetBudgetsAsync()
        {
            // Requires the current user's budget permission; HasAnyBudgetsAsync below loads the
            // same collection without this check.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewBudgetsAsync())
            {
                throw new InvalidOperationException();
            }

            List<Budget> budgets = new List<Budget>();
            
            await CustomTaskScheduler.Schedule(() =>
            {
                var budgetCollection = this._user.Budgets;
                budgetCollection.LoadItems();
                foreach (var budget in budgetCollection)
                {
                    budgets.Add(Budget.Create(budget));
                }
            });

            return new CollectionPresenter<Budget>(budgets);
        }
        /// <summary>
        /// Returns warehouse that is assigned to current user.
        /// </summary>
        /// <returns>Warehouse or null if user doesn't have warehouse assigned.</returns>
        public async Task<Warehouses.Warehouse> GetWarehouseAsync()
        {
            Warehouses.Warehouse result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A user with no warehouse returns null instead of a wrapper.
                if (this._user.Warehouse != null)
                {
                    // The second argument to Create is passed as null.
                    result = Warehouses.Warehouse.Create(this._user.Warehouse, null);
                }
            });

            return result;
        }
        public async Task<CollectionPresenter<Target>> GetTargetsAsync()
        {
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewTargetsAsync())
            {
                throw new InvalidOperationException();
            }

            List<Target> targets = new List<Target>();

            await CustomTaskScheduler.Schedule(() =>
            {
                TargetCollection targetCollection = this._user.Targets;
                // Targets are sorted by creation time and wrapped with Target.Create in that
                // order.
                targetCollection.LoadItems(new[] {TargetSorting.CreatedOn});
                targets.AddRange(targetCollection.Select(Target.Create));
            });

            return new CollectionPresenter<Target>(targets);
        }

        public async Task<CollectionPresenter<TargetGroup>> GetTargetGroupsAsync()
        {
            // Uses the same permission as GetTargetsAsync, since the groups hold the same targets.
            if (!await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToViewTargetsAsync())
            {
                throw new InvalidOperationException();
            }

            List<TargetGroup> groups = new List<TargetGroup>();

            // int.MinValue is the key for targets with no group, set apart from the internal ids
            // of real groups.
            const int emptyGroupId = int.MinValue;
            Dictionary<int, Tuple<BusinessLayer.Codelists.CodelistItem, List<Target>>> groupedTargets = await GetGruppedTargets(emptyGroupId);
            List<Target> emptyGroupTargets = null;
            // The ungrouped bucket is removed before sorting because its Item1 is null and cannot
            // be ordered by Value.
            if (groupedTargets.ContainsKey(emptyGroupId))
            {
                emptyGroupTargets = groupedTargets[emptyGroupId].Item2;
                groupedTargets.Remove(emptyGroupId);
            }

            // Named groups are ordered by their codelist value. For example, targets A in group 5
            // "North", B with no group and C in group 2 "East" give East[C], North[A], then the
            // ungrouped group [B] last.
            foreach (var targetGroup in groupedTargets.Values.OrderBy(x => x.Item1.Value))
            {
                groups.Add(new TargetGroup(targetGroup.Item1,
                    new CollectionPresenter<Target>(targetGroup.Item2)));
            }

            // Ungrouped targets form one final group with a null codelist item, and only if at
            // least one such target exists.
            if(emptyGroupTargets != null)
            {
                groups.Add(new TargetGroup(null, new CollectionPresenter<Target>(emptyGroupTargets)));
            }

            return new CollectionPresenter<TargetGroup>(groups);
        }

        /// <summary>
        /// Gets all user's global distribution lists.
        /// </summary>
        /// <param name="fulltext">If not null or empty, results will be filtered using this string</param>
        /// <returns>Task with collection of distribution lists</returns>
        public async Task<CollectionPresenter<GlobalDistributionList>> GetGlobalDistributionLists(string fulltext = null)
        {
            List<GlobalDistributionList> distributionLists = new List<GlobalDistributionList>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var distributionListCollection = this._user.DistributionLists;

                DistributionListCollectionFilterBuilder filter =
                    new DistributionListCollectionFilterBuilder();
                // Only global lists are loaded, and the foreach below casts each item to the
                // business-layer GlobalDistributionList type.
                filter.FilterDistributionListsWithType(DistributionListType.Global);
                distributionListCollection.LoadItems(filter);

                foreach (BusinessLayer.DistributionLists.GlobalDistributionList globalDistributionList in distributionListCollection)
                {
                    distributionLists.Add(new GlobalDistributionList(globalDistributionList));
                }
            });

            RegexFilter<GlobalDistributionList> regexFilter = new RegexFilter<GlobalDistributionList>();
            // Lists are sorted by name before the regex filter runs, so any matches keep
            // alphabetical order.
            return new CollectionPresenter<GlobalDistributionList>(regexFilter.FilterCollection(fulltext, distributionLists.OrderBy(x => x.Name)));
        }

        /// <summary>
        /// Gets current user's profile picture if any.
        /// </summary>
        /// <returns></returns>
        public async Task<BlobFile> GetProfilePictureDataAsync()
        {
            // Loads by the file name stored on the user; the second argument is passed as true.
            return await BlobFile.LoadExistingFileAsync(_user.ProfilePictureFileName, true);
            }

        /// <summary>
        /// Clears or sets user's profile picture.
        /// IMPORTANT - function performs Blob related tasks (upload) get BlobUploader using BackgroundSynchronizationAsync().
        /// </summary>
        /// <param name="photo">Data or null to clear picture.</param>
        public async Task<BlobFile> SetProfilePictureDataAsync(StandardizedPhoto photo)
        {
            BlobFile blobFile = null;
            // The existing picture is loaded first so an identical new photo can be detected and
            // skipped.
            BlobFile oldPhotoBlobFile = await GetProfilePictureDataAsync();
            StandardizedPhoto oldPhoto = oldPhotoBlobFile != null ? new StandardizedPhoto(oldPhotoBlobFile.Data) : null;
            // Uploads only a non-empty photo that differs from the current one; an identical photo
            // falls through both branches, changes nothing and returns null.
            if (photo != null && photo.HasData() && !photo.Equals(oldPhoto))
            {
                // Creates the photo blob at high-definition resizing as jpeg, tagged with the User
                // object type, through this user's BlobUploader.
                blobFile = await BlobFile.CreateNewPhotoAsync(BlobUploader, photo, StandardizedPhotoResizingType.HighDefinition, "jpeg",
                    NetworkStorageHash.ObjectType.User, true);
                // The user's stored file name is updated before the upload runs.
                await _user.SetProfilePhotoNameAsync(blobFile.Name);

                // Performs Blob related tasks - Upload.
                await this.BlobUploader.BackgroundSynchronizationAsync();
            }
            else if(photo == null || !photo.HasData())
            {
                await _user.SetProfilePhotoNameAsync(null);
            }

            return blobFile;
        }

        /// <summary>
        /// List of all sections and its settings that can be shown in activity summary
        /// </summary>
        /// <returns>Sorted list of section in order they are going to appear in summary</returns>
        public async Task<IEnumerable<ActivityEndSummarySection>> GetActivityEndSummarySectionsAsync()
        {
            List<ActivityEndSummarySection> result = new List<ActivityEndSummarySection>();
            // Both permissions are awaited before scheduling because the scheduled delegate is
            // synchronous.
            var canShowStatistics = await Permissions.HasPermissionToViewStatisticsAsync();
            var canShowMyGames = await Permissions.HasPermissionToViewGamificationAsync();
            await CustomTaskScheduler.Schedule(() =>
            {
                // Needs the business-layer user, and keeps the order returned by the
                // configuration.
                foreach (var activityEndSummarySection in _userBl.ActivitySummaryConfiguration.GetActivityEndSummarySections())
                {
                    // Statistics and MyGames sections are kept only with their permission; every
                    // other section type is always kept. For example, without the gamification
                    // permission, sections [Statistics, MyGames, Notes] become [Statistics,
                    // Notes].
                    if (activityEndSummarySection.Type == ActivityEndSummarySectionType.Statistics && canShowStatistics)
                    {
                        result.Add(new ActivityEndSummarySection(activityEndSummarySection));
                    }
                    else if (activityEndSummarySection.Type == ActivityEndSummarySectionType.MyGames && canShowMyGames)
                    {
                        result.Add(new ActivityEndSummarySection(activityEndSummarySection));
                    }
                    else if (activityEndSummarySection.Type != ActivityEndSummarySectionType.Statistics
                             && activityEndSummarySection.Type != ActivityEndSummarySectionType.MyGames)
                    {
                        result.Add(new ActivityEndSummarySection(activityEndSummarySection));
                    }
                }
            });

            return result;
        }
        /// <summary>
        /// Saves user preferences for activity summary
        /// </summary>
        /// <param name="sections">List of sections that should be stored</param>
        public async Task SaveActivityEndSummarySectionsAsync(IEnumerable<ActivityEndSummarySection> sections)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Each application-layer section is unwrapped to its business-layer section before
                // saving through the same configuration the getter reads.
                List<BusinessLayer.Activities.ActivityEndSummarySection> list = sections.Select(s => s.BlActivityEndSummarySection).ToList();
                this._userBl.ActivitySummaryConfiguration.SaveActivityEndSummarySections(list);
            });
        }

        public async Task<CodelistItem> GetOccupationAsync()
        {
            CodelistItem result = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A user with no occupation returns null.
                if (this._user.Occupation != null)
                {
                    result = new CodelistItem(this._user.Occupation);
                }
            });

            return result;
        }

        #endregion

        #region RegexSearchable

        string IRegexSearchable.GetSearchableString()
        {
            // Searches run on the first name, a space, then the last name.
            return $"{FirstName} {LastName}";
        }

        #endregion

        /// <summary>
        /// Returns true only when consent display is on, a start date is set, a URL is set, and the
        /// user has no confirmation from that date on; any failed condition returns false.
        /// </summary>
        public async Task<bool> IsConfirmPrivacyPolicyNeededAsync()
        {
            bool result = false;

            PrivacyPolicyConfiguration privacyPolicyConfiguration = new PrivacyPolicyConfiguration();

            if (await privacyPolicyConfiguration.GetShowConsentAsync())
            {
                DateTime? dateFrom = await privacyPolicyConfiguration.GetDateFromAsync();

                if (dateFrom.HasValue && !string.IsNullOrEmpty(await privacyPolicyConfiguration.GetUrlLinkAsync()))
                {
                    PrivacyPolicyConfirmationFilterBuilder filter = new PrivacyPolicyConfirmationFilterBuilder();
                    filter.FilterPrivacyPolicyConfirmationFrom(dateFrom.Value);

                    await CustomTaskScheduler.Schedule(() =>
                    {
                        // Loads the business-layer user's confirmations filtered by the start
                        // date, and the count is read right after loading.
                        _userBl.PrivacyPolicyConfirmations.LoadItems(filter);
                        result = _userBl.PrivacyPolicyConfirmations.Count == 0;
                    });
                }
            }

            return result;
        }
        public Task<string> GetPrivacyPolicyUrlAsync()
        {
            // A new PrivacyPolicyConfiguration is created on each call, and its task is returned
            // without awaiting.
            PrivacyPolicyConfiguration configuration = new PrivacyPolicyConfiguration();
            return configuration.GetUrlLinkAsync();
        }

        public async Task ConfirmPrivacyPolicyAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Runs through the business-layer user, so this also needs _userBl to be set.
                _userBl.ConfirmPrivacyPolicy();
            });
        }

        public string GetAnalyticsIdentity()
        {
            // Builds a per-server user key: a trailing slash is removed and the base path
            // lower-cased, then "#" and the internal id are appended, so "Server/Base/" with id 42
            // gives "server/base#42".
            return $"{ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/').ToLower()}" +
                   $"#{this.UserInternalId}";
        }

        /// <summary>
        /// Loads the budgets without a permission check; the result is true if at least one item is
        /// returned.
        /// </summary>
        internal async Task<bool> HasAnyBudgetsAsync()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                var budgets = _user.Budgets.LoadItems();
                result = budgets.Any();
            });

            return result;
        }

        /// <summary>
        /// Groups the user's targets by the internal id of their target-group codelist item, and
        /// targets with no group go under emptyGroupId.
        /// </summary>
        private async Task<Dictionary<int, Tuple<BusinessLayer.Codelists.CodelistItem, List<Target>>>> GetGruppedTargets(int emptyGroupId)
        {
            Dictionary<int, Tuple<BusinessLayer.Codelists.CodelistItem, List<Target>>> groupedTargets = new Dictionary<int, Tuple<BusinessLayer.Codelists.CodelistItem, List<Target>>>();
            
            await CustomTaskScheduler.Schedule(() =>
            {
                var targetCollection = this._user.Targets;
                // Loading in creation order keeps each group's target list in creation order as
                // well.
                targetCollection.LoadItems(new[] { TargetSorting.CreatedOn });
                foreach(BusinessLayer.Targets.Target target in targetCollection)
                {
                    int groupId = emptyGroupId;
                    BusinessLayer.Codelists.CodelistItem targetGroup = target.TargetGroup;
                    if (targetGroup != null)
                    {
                        groupId = targetGroup.CodelistItemInternalId;
                    }
                    // The first target of a group stores the group's codelist item together with a
                    // new list; later targets of the same group only add to that list.
                    if (groupedTargets.ContainsKey(groupId))
                    {
                        groupedTargets[groupId].Item2.Add(Target.Create(target));
                    }
                    else
                    {
                        groupedTargets.Add(groupId, new Tuple<BusinessLayer.Codelists.CodelistItem, List<Target>>(targetGroup,
                            new List<Target>() { Target.Create(target) }));
                    }
                }
            });

            return groupedTargets;
        }

        /// <summary>
        /// The null check makes Permissions create the presenter once and return the same instance
        /// afterwards.
        /// </summary>
        private void InitUserPermissionsPresenterIfNeeded()
        {
            if (_userPermissionsPresenter == null)
            {
                _userPermissionsPresenter = new UserPermissionsPresenter(this);
            }
        }

        /// <summary>
        /// Loads every customer with an empty filter, sorted by name ascending, and wraps each one.
        /// </summary>
        private async Task<IEnumerable<Customer>> GetAvailableCustomersAsync()
        {
            var customers = new List<Customer>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var customerBlCollection = new CustomerCollection();

                var filterBuilder = new CustomerCollectionFilterBuilder();
                var sortingBuilder = new CustomerSortingBuilder();
                sortingBuilder.AddSortingByName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
                customerBlCollection.LoadItems(filterBuilder, sortingBuilder);
                foreach (var customer in customerBlCollection)
                {
                    customers.Add(new Customer(customer));
                }
            });

            return customers;
        }

    }
}
