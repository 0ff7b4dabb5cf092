/*
 * Answers whether the wrapped user may use individual features of the app, and returns each answer
 * as a Task<bool>. Every answer is kept in a nullable field, so later calls skip the lookup. The
 * answers come from three sources: the security and module permissions on
 * _user.BlUser.SecurityRole, the setting values on _user.BlUser.Configuration, and the async
 * getters on _user.Configuration. Role and BlUser configuration reads run inside
 * CustomTaskScheduler.Schedule and are awaited, and role permission collections get LoadItems
 * before they are searched. Some answers chain: partial POS audit needs full POS audit, order
 * creation outside an activity and Excel order import need the Orders module, and deposit entry
 * needs a current trip plus the ReceivablesPayments module.
 */
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Users
{
    /// <summary>
    /// Wraps one User together with a cache of its answers. The constructor is internal, so
    /// instances are created inside this assembly. Each cache field starts as null, meaning the
    /// question has not been asked yet. Once a field is set to true or false, no member of this
    /// class sets it back to null. An instance that has already answered therefore keeps returning
    /// that answer, even if the role or configuration behind it later changes.
    /// </summary>
    public class UserPermissionsPresenter
    {
        #region Private members

        /// <summary>
        /// The only input of the class. Flag and role checks read _user.BlUser. The edit start
        /// time, deposit mode and monitoring photo checks await getters on _user.Configuration
        /// instead.
        /// </summary>
        private readonly User _user;

        /// <summary>
        /// Each bool? holds one cached answer. Null means the lookup has not run. A stored false is
        /// a remembered denial and is returned without a second lookup, exactly like a stored true.
        /// </summary>
        private bool? _hasPermissionToActivityCalendarPlanning = null;
        private bool? _hasPermissionToPerformFullPosAudit = null;
        /// <summary>
        /// Filled only on the branch where the full POS audit check returned true. While full audit
        /// is denied, this field stays null and the partial check keeps returning false without
        /// storing anything.
        /// </summary>
        private bool? _hasPermissionToPerformPartialPosAudit = null;
        /// <summary>
        /// Delivery and pickup answers come from configuration movement settings, not from the
        /// role, so they are cached separately from the PosMaterials module answer.
        /// </summary>
        private bool? _hasPermissionToDeliveryPosMaterials = null;
        private bool? _hasPermissionToPickupPosMaterials = null;
        private bool? _hasPermissionToInventoryAdjustmentIn = null;
        private bool? _hasPermissionToInventoryAdjustmentOut = null;
        /// <summary>
        /// Holds only the IsCreateOrderOutsideVisitAllowed flag, not the combined answer. The
        /// Orders module gate is applied again from its own cache on every call.
        /// </summary>
        private bool? _hasPermissionToCreateOrderOutsideAcitivity = null;
        private bool? _hasPermissionToUploadPhotoAsFormAnswer = null;
        /// <summary>
        /// Backs the Orders module check. The outside-activity order check and the Excel import
        /// check also call it, so filling it once serves all three methods.
        /// </summary>
        private bool? _hasPermissionToOrders = null;
        private bool? _hasPermissionToCompensations = null;
        private bool? _hasPermissionToBookingSheets = null;
        private bool? _hasPermissionToMonitorings = null;
        private bool? _hasPermissionToLocations = null;
        private bool? _hasPermissionToPayments = null;
        private bool? _hasPermissionToPlanograms = null;
        /// <summary>
        /// Backs the ReceivablesPayments module check. HasPermissionToEnterDepositAsync also reads
        /// it once a current trip exists.
        /// </summary>
        private bool? _hasPermissionToReceivablesPayments = null;
        private bool? _hasPermissionToPosMaterials = null;
        private bool? _hasPermissionToInventory = null;
        private bool? _hasPermissionToBudgets = null;
        private bool? _hasPermissionToJourneys = null;
        private bool? _hasPermissionToTargets = null;
        private bool? _hasPermissionToExpenses = null;
        private bool? _hasPermissionToSalesFolder = null;
        private bool? _hasPermissionToStatistics = null;
        private bool? _hasPermissionToCampaigns = null;
        private bool? _hasPermissionToContracts = null;
        private bool? _hasPermissionToServiceRequest = null;
        private bool? _hasPermissionToGamification = null;
        private bool? _hasPermissionToAbsences = null;
        /// <summary>
        /// Create customer, change sales team, edit customer, approve and store rating are all
        /// security permission checks on the role, not module checks.
        /// </summary>
        private bool? _hasPermissionToCreateCustomer = null;
        private bool? _hasPermissionToChangeCustomerSalesTeam = null;
        private bool? _hasPermissionToEditCustomer = null;
        private bool? _hasPermissionToApproveCustomers = null;
        private bool? _hasPermissionToViewStoreRating = null;
        private bool? _hasPermissionToPrintDocumentDraft = null;
        /// <summary>
        /// Like the outside-activity field, this holds only the configuration flag. It is filled
        /// after the Orders module check has passed.
        /// </summary>
        private bool? _hasPermissionToOrderImportFromExcel = null;
        /// <summary>
        /// Filled by awaiting a getter on _user.Configuration directly, not by a scheduled read of
        /// BlUser configuration.
        /// </summary>
        private bool? _hasPermissionToEditConfirmedActivityStartTime = null;
        /// <summary>
        /// Caches the deposit mode itself rather than a yes or no answer. The deposit check
        /// compares this one value against DayStart, DayEnd and DayStartAndEnd on each call, so it
        /// serves both the start-of-day and the end-of-day question.
        /// </summary>
        private EnterDepositMode? _enterDepositMode = null;
        /// <summary>
        /// Filled from GetCanImportPhotoToMonitoringAsync on _user.Configuration the first time the
        /// monitoring photo check runs.
        /// </summary>
        private bool? _hasPermissionToImportMonitoringPhotos = null;

        #endregion

        #region Ctor

        /// <summary>
        /// Only stores the user. No lookup runs here, so the first call to each check pays for its
        /// own lookup and later calls read the cached field.
        /// </summary>
        internal UserPermissionsPresenter(User user)
        {
            _user = user;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Granted when the role has an ActivityCalendarPlanning security permission at any level
        /// other than Deny. A missing role or a missing entry gives false.
        /// </summary>
        public async Task<bool> HasPermissionToActivityCalendarPlanning()
        {
            bool hasPermission = false;

            if (_hasPermissionToActivityCalendarPlanning.HasValue)
            {
                hasPermission = _hasPermissionToActivityCalendarPlanning.Value;
            }
            else
            {
                // The lambda writes the captured hasPermission local. Awaiting the scheduled work
                // means that write has happened before the value is returned at the end of the
                // method.
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        SecurityPermissionCollection permissions = securityRole.SecurityPermissions;
                        // LoadItems is called before the collection is searched. Every uncached
                        // role-based check in this class repeats this load.
                        permissions.LoadItems();

                        // Any needs both conditions on the same entry. For example, an
                        // ActivityCalendarPlanning entry at Deny yields false, while the same
                        // entry at any other level yields true.
                        hasPermission = permissions
                                         .Any(x => x.Id == SecurityPermissionId.ActivityCalendarPlanning &&
                                             x.AccessLevel != BusinessLayer.Users.SecurityPermissionAccessLevel.Deny);
                    }

                    // Here the cache is written inside the scheduled lambda, so a null role also
                    // ends up stored as false.
                    _hasPermissionToActivityCalendarPlanning = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Delivery is decided by the two delivery movement settings in BlUser configuration. The
        /// security role and the PosMaterials module are not consulted.
        /// </summary>
        public async Task<bool> HasPermissionToDeliveryPosMaterials()
        {
            bool hasPermission = false;

            if (_hasPermissionToDeliveryPosMaterials != null)
            {
                // The cast reads the cached value; the null check just above guarantees the field
                // has one.
                hasPermission = (bool)_hasPermissionToDeliveryPosMaterials;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    // Both values are PosMaterialMovementPermission settings, and each is compared
                    // only with Disabled. Example: with-serial Disabled and without-serial set to
                    // any other value makes the condition false, so hasPermission becomes true.
                    var withSerialNumberPermission = _user.BlUser.Configuration.IsCreatePosMaterialDeliveryMovementWithSerialNumberAllowed;
                    var withoutSerialNumberPermission = _user.BlUser.Configuration.IsCreatePosMaterialDeliveryMovementWithoutSerialNumberAllowed;

                    // This is the same as "not both Disabled". The ternary returns true whenever
                    // at least one of the two settings differs from Disabled.
                    hasPermission = (withSerialNumberPermission == PosMaterialMovementPermission.Disabled && 
                                     withoutSerialNumberPermission == PosMaterialMovementPermission.Disabled) 
                                     ? false : true;
                });

                // Unlike the role-based checks, the cache is written after the await, outside the
                // scheduled lambda.
                _hasPermissionToDeliveryPosMaterials = hasPermission;
            }

            return hasPermission;
        }

        /// <summary>
        /// Same rule as delivery, but it reads the pickup movement settings. Pickup is denied only
        /// when both the with-serial and the without-serial pickup settings are Disabled.
        /// </summary>
        public async Task<bool> HasPermissionToPickupPosMaterials()
        {
            bool hasPermission = false;

            if (_hasPermissionToPickupPosMaterials != null)
            {
                hasPermission = (bool)_hasPermissionToPickupPosMaterials;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var withSerialNumberPermission = _user.BlUser.Configuration.IsCreatePosMaterialPickupMovementWithSerialNumberAllowed;
                    var withoutSerialNumberPermission = _user.BlUser.Configuration.IsCreatePosMaterialPickupMovementWithoutSerialNumberAllowed;

                    // Example: both settings Disabled gives false. Both set to values other than
                    // Disabled gives true, and so does exactly one being Disabled.
                    hasPermission = (withSerialNumberPermission == PosMaterialMovementPermission.Disabled &&
                                     withoutSerialNumberPermission == PosMaterialMovementPermission.Disabled)
                                     ? false : true;
                });

                _hasPermissionToPickupPosMaterials = hasPermission;
            }

            return hasPermission;
        }

        /// <summary>
        /// Full POS audit is read straight from IsCreatePosAuditAllowed in BlUser configuration,
        /// with no role check.
        /// </summary>
        public async Task<bool> HasPermissionToPerformFullPosAudit()
        {
            bool hasPermission = false;

            if (_hasPermissionToPerformFullPosAudit.HasValue)
            {
                hasPermission = _hasPermissionToPerformFullPosAudit.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    hasPermission = _user.BlUser.Configuration.IsCreatePosAuditAllowed;
                });


                // Caching this answer also speeds up HasPermissionToPerformPartialPosAudit, which
                // calls this method before its own lookup.
                _hasPermissionToPerformFullPosAudit = hasPermission;


            }

            return hasPermission;
        }

        /// <summary>
        /// Partial POS audit needs both the full audit flag and IsCreatePartialPosAuditAllowed,
        /// checked in that order. The partial flag is read only if full audit passes.
        /// </summary>
        public async Task<bool> HasPermissionToPerformPartialPosAudit()
        {
            bool hasPermission = false;

            if (_hasPermissionToPerformPartialPosAudit.HasValue)
            {
                hasPermission = _hasPermissionToPerformPartialPosAudit.Value;
            }
            else
            {
                //Only if this user has permission for the full pos audit should he be allowed to create the pos partial audit

                var hasPermissionFull = await HasPermissionToPerformFullPosAudit();
                // When full audit is denied, the method returns its initial false and leaves the
                // partial cache null. Example: full false and partial flag true gives false. Full
                // true and partial flag false gives false. Only full true and partial true gives
                // true.
                if (hasPermissionFull)
                {
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        hasPermission = _user.BlUser.Configuration.IsCreatePartialPosAuditAllowed;
                    });

                    // This is the only place the field is written, and it runs only after full
                    // audit passed. A stored value here therefore means full audit was true when
                    // it was stored.
                    _hasPermissionToPerformPartialPosAudit = hasPermission;
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Looks up the CreateCustomers security permission by Id. A missing role, an absent
        /// permission or a Deny level each give false.
        /// </summary>
        public async Task<bool> HasPermissionToCreateCustomerAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToCreateCustomer.HasValue)
            {
                hasPermission = _hasPermissionToCreateCustomer.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        SecurityPermissionCollection permissions = securityRole.SecurityPermissions;
                        permissions.LoadItems();

                        // The result is null-checked before AccessLevel is read, so an absent
                        // CreateCustomers entry counts as denied rather than causing an error.
                        var permission = permissions.GetSecurityPermission(SecurityPermissionId.CreateCustomers);

                        hasPermission = permission != null &&
                                        permission.AccessLevel != BusinessLayer.Users.SecurityPermissionAccessLevel.Deny;
                    }

                    _hasPermissionToCreateCustomer = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Same shape as the create customer check, but for ChangeCustomerSalesTeam: granted when
        /// the entry exists at any level other than Deny.
        /// </summary>
        public async Task<bool> HasPermissionToChangeCustomerSalesTeamAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToChangeCustomerSalesTeam.HasValue)
            {
                hasPermission = _hasPermissionToChangeCustomerSalesTeam.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        SecurityPermissionCollection permissions = securityRole.SecurityPermissions;
                        permissions.LoadItems();

                        // An absent ChangeCustomerSalesTeam entry makes permission null, which the
                        // next statement turns into false.
                        var permission = permissions.GetSecurityPermission(SecurityPermissionId.ChangeCustomerSalesTeam);

                        hasPermission = permission != null &&
                                        permission.AccessLevel != BusinessLayer.Users.SecurityPermissionAccessLevel.Deny;
                    }

                    _hasPermissionToChangeCustomerSalesTeam = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Edit customer is granted when any one of the listed customer field permissions, whether
        /// edit or view, is present at a level other than Deny. It does not require all of them.
        /// </summary>
        public async Task<bool> HasPermissionToEditCustomerAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToEditCustomer.HasValue)
            {
                hasPermission = _hasPermissionToEditCustomer.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        SecurityPermissionCollection permissions = securityRole.SecurityPermissions;
                        permissions.LoadItems();

                        // Where keeps only entries whose Id is in the list, then Any looks for one
                        // that is not at Deny. Example: ViewCustomerName at Allow with every other
                        // listed entry Deny or absent gives true. A role with none of these Ids
                        // gives an empty filtered sequence, so Any returns false.
                        hasPermission = permissions
                                        .Where(x => x.Id == SecurityPermissionId.EditCustomerName ||
                                                    x.Id == SecurityPermissionId.ViewCustomerName ||
                                                    x.Id == SecurityPermissionId.EditCustomerAddress ||
                                                    x.Id == SecurityPermissionId.ViewCustomerAddress ||
                                                    x.Id == SecurityPermissionId.EditCustomerLatitudeLongitude ||
                                                    x.Id == SecurityPermissionId.ViewCustomerLatitudeLongitude ||
                                                    x.Id == SecurityPermissionId.EditCustomerContact ||
                                                    x.Id == SecurityPermissionId.ViewCustomerContact ||
                                                    x.Id == SecurityPermissionId.EditCustomerOfficeContact ||
                                                    x.Id == SecurityPermissionId.ViewCustomerOfficeContact ||
                                                    x.Id == SecurityPermissionId.EditCustomerTaxNumber ||
                                                    x.Id == SecurityPermissionId.ViewCustomerTaxNumber ||
                                                    x.Id == SecurityPermissionId.EditCustomerOutletType ||
                                                    x.Id == SecurityPermissionId.ViewCustomerOutletType ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom2 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom2 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom3 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom3 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom4 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom4 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom5 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom5 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom6 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom6 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom7 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom7 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom8 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom8 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom9 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom9 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom10 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom10 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom11 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom11 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom12 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom12 ||
                                                    x.Id == SecurityPermissionId.EditCustomerFieldCustom13 ||
                                                    x.Id == SecurityPermissionId.ViewCustomerFieldCustom13 ||
                                                    x.Id == SecurityPermissionId.EditCustomerType ||
                                                    x.Id == SecurityPermissionId.ViewCustomerType ||
                                                    x.Id == SecurityPermissionId.EditCustomerSubType ||
                                                    x.Id == SecurityPermissionId.ViewCustomerSubType ||
                                                    x.Id == SecurityPermissionId.EditCustomerPriceLevel ||
                                                    x.Id == SecurityPermissionId.ViewCustomerPriceLevel ||
                                                    x.Id == SecurityPermissionId.EditCustomerPriceStrategy ||
                                                    x.Id == SecurityPermissionId.ViewCustomerPriceStrategy ||
                                                    x.Id == SecurityPermissionId.EditCustomerIndustryType ||
                                                    x.Id == SecurityPermissionId.ViewCustomerIndustryType)
                                        .Any(x => x.AccessLevel != BusinessLayer.Users.SecurityPermissionAccessLevel.Deny);
                    }
                    else
                    {
                        // hasPermission already starts as false, so this branch only makes the
                        // missing-role case explicit before the value is cached.
                        hasPermission = false;
                    }

                    // Stored inside the lambda, so both the role branch and the missing-role
                    // branch are cached.
                    _hasPermissionToEditCustomer = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Granted when the role holds an ApproveCustomers security permission at any level other
        /// than Deny.
        /// </summary>
        public async Task<bool> HasPermissionToApproveCustomers()
        {
            bool hasPermission = false;

            if (_hasPermissionToApproveCustomers.HasValue)
            {
                hasPermission = _hasPermissionToApproveCustomers.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        SecurityPermissionCollection permissions = securityRole.SecurityPermissions;
                        permissions.LoadItems();

                        // Same Any pattern as calendar planning: Id and level are tested on the
                        // same entry, so a Deny entry cannot be offset by another Id.
                        hasPermission = permissions.Any(x => x.Id == SecurityPermissionId.ApproveCustomers &&
                                                            x.AccessLevel != BusinessLayer.Users.SecurityPermissionAccessLevel.Deny);
                    }

                    _hasPermissionToApproveCustomers = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Stricter than the other security checks: the ViewCustomerStoreRating entry must be
        /// exactly Allow. Any other level, not just Deny, gives false.
        /// </summary>
        public async Task<bool> HasPermissionToViewStoreRatingAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToViewStoreRating.HasValue)
            {
                hasPermission = _hasPermissionToViewStoreRating.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        SecurityPermissionCollection permissions = securityRole.SecurityPermissions;
                        permissions.LoadItems();

                        // Example: an entry at a level that is neither Allow nor Deny returns
                        // false here, while the same level would return true in the approve or
                        // create customer checks.
                        hasPermission = permissions.Any(x => x.Id == SecurityPermissionId.ViewCustomerStoreRating &&
                                                            x.AccessLevel == BusinessLayer.Users.SecurityPermissionAccessLevel.Allow);
                    }
                    else
                    {
                        hasPermission = false;
                    }

                    _hasPermissionToViewStoreRating = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module checks grant access only at ModulePermissionAccessLevel.Allow. A missing
        /// module entry or any lower level gives false. The answer also gates order creation
        /// outside an activity and Excel order import.
        /// </summary>
        public async Task<bool> HasPermissionToViewOrdersAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToOrders.HasValue)
            {
                hasPermission = _hasPermissionToOrders.Value;
            }
            else
            {
                // Module checks read securityRole.ModulePermissions, a separate collection from
                // the SecurityPermissions used by the customer and calendar checks.
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        // FirstOrDefault takes the first entry with the Orders Id. If several
                        // entries share that Id, only the first one decides the answer.
                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Orders);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    // Cached inside the lambda, so a missing role and a missing Orders entry are
                    // both remembered as false.
                    _hasPermissionToOrders = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Compensations: it needs an entry at Allow, and a
        /// missing role or entry gives false.
        /// </summary>
        public async Task<bool> HasPermissionToViewCompensationsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToCompensations.HasValue)
            {
                hasPermission = _hasPermissionToCompensations.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Compensations);
                        if (value != null)
                        {
                            // Example: a Compensations entry at any level other than Allow leaves
                            // hasPermission false, the same as having no entry.
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToCompensations = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.BookingSheets, using the same Allow-only rule as the
        /// other module checks.
        /// </summary>
        public async Task<bool> HasPermissionToViewBookingSheetsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToBookingSheets.HasValue)
            {
                hasPermission = _hasPermissionToBookingSheets.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.BookingSheets);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToBookingSheets = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Monitorings and shelf audits are answered together from the single
        /// ModulePermissionId.Monitorings entry. This check has no separate id for shelf audits.
        /// </summary>
        public async Task<bool> HasPermissionToViewMonitoringsAndShelfAuditsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToMonitorings.HasValue)
            {
                hasPermission = _hasPermissionToMonitorings.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Monitorings);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToMonitorings = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Locations; a missing role or entry, or any level
        /// other than Allow, denies.
        /// </summary>
        public async Task<bool> HasPermissionToViewLocationsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToLocations.HasValue)
            {
                hasPermission = _hasPermissionToLocations.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Locations);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToLocations = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Reads ModulePermissionId.Payments, which is a different entry from ReceivablesPayments.
        /// The deposit check depends only on ReceivablesPayments.
        /// </summary>
        public async Task<bool> HasPermissionToViewPaymentsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToPayments.HasValue)
            {
                hasPermission = _hasPermissionToPayments.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Payments);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToPayments = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Planograms, with the same Allow-only rule and
        /// caching as the other module checks.
        /// </summary>
        public async Task<bool> HasPermissionToViewPlanogramsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToPlanograms.HasValue)
            {
                hasPermission = _hasPermissionToPlanograms.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Planograms);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToPlanograms = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Besides answering directly, this result is the second gate of
        /// HasPermissionToEnterDepositAsync, so a denial here also denies deposit entry.
        /// </summary>
        public async Task<bool> HasPermissionToViewReceivablesPaymentsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToReceivablesPayments.HasValue)
            {
                hasPermission = _hasPermissionToReceivablesPayments.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.ReceivablesPayments);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    // Once cached, the deposit check reuses this value on every call instead of
                    // loading the module collection again.
                    _hasPermissionToReceivablesPayments = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// This module check uses ModulePermissionId.PosMaterials. It is independent of the delivery
        /// and pickup movement settings, which come from configuration.
        /// </summary>
        public async Task<bool> HasPermissionToViewPosMaterialsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToPosMaterials.HasValue)
            {
                hasPermission = _hasPermissionToPosMaterials.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.PosMaterials);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    // Cached separately from the delivery and pickup answers, so changing one of
                    // them has no effect on this field.
                    _hasPermissionToPosMaterials = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Inventory. The adjustment-in and adjustment-out
        /// checks below do not call it; they read configuration only.
        /// </summary>
        public async Task<bool> HasPermissionToViewInventoryAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToInventory.HasValue)
            {
                hasPermission = _hasPermissionToInventory.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Inventory);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToInventory = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Adjustment in is read straight from IsInventoryAdjustmentInAllowed in BlUser
        /// configuration, with no role or module check.
        /// </summary>
        public async Task<bool> HasPermissionToInventoryAdjustmentInAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToInventoryAdjustmentIn.HasValue)
            {
                hasPermission = _hasPermissionToInventoryAdjustmentIn.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    hasPermission = _user.BlUser.Configuration.IsInventoryAdjustmentInAllowed;
                });

                _hasPermissionToInventoryAdjustmentIn = hasPermission;
            }

            return hasPermission;
        }

        /// <summary>
        /// Adjustment out is read straight from IsInventoryAdjustmentOutAllowed, independently of
        /// the adjustment-in flag and the Inventory module.
        /// </summary>
        public async Task<bool> HasPermissionToInventoryAdjustmentOutAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToInventoryAdjustmentOut.HasValue)
            {
                hasPermission = _hasPermissionToInventoryAdjustmentOut.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    hasPermission = _user.BlUser.Configuration.IsInventoryAdjustmentOutAllowed;
                });

                _hasPermissionToInventoryAdjustmentOut = hasPermission;
            }

            return hasPermission;
        }

        /// <summary>
        /// The Orders module is checked first. If it is denied, the method returns false without
        /// reading or caching the configuration flag. Example: Orders at Allow with
        /// IsCreateOrderOutsideVisitAllowed false yields false, and Orders absent yields false
        /// whatever the flag says.
        /// </summary>
        public async Task<bool> HasPermissionToCreateOrderOutsideActivityAsync()
        {
            bool hasPermission = await HasPermissionToViewOrdersAsync();
            if (hasPermission)
            {
                if (_hasPermissionToCreateOrderOutsideAcitivity.HasValue)
                {
                    hasPermission = _hasPermissionToCreateOrderOutsideAcitivity.Value;
                }
                else
                {
                    // Reached only after Orders passed, so on a later call a cached true here is
                    // still combined with a fresh read of the cached Orders answer.
                    await CustomTaskScheduler.Schedule(() =>
                    {
                        hasPermission = _user.BlUser.Configuration.IsCreateOrderOutsideVisitAllowed;
                    });

                    _hasPermissionToCreateOrderOutsideAcitivity = hasPermission;
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Photo upload as a form answer is read straight from IsUploadPhotoAsFormAnswerEnabled,
        /// with no role or module check.
        /// </summary>
        public async Task<bool> HasPermissionToUploadPhotoAsFormAnswerAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToUploadPhotoAsFormAnswer.HasValue)
            {
                hasPermission = _hasPermissionToUploadPhotoAsFormAnswer.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    hasPermission = _user.BlUser.Configuration.IsUploadPhotoAsFormAnswerEnabled;
                });

                _hasPermissionToUploadPhotoAsFormAnswer = hasPermission;
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Budgets: it needs an entry at Allow, and a missing
        /// role or entry gives false.
        /// </summary>
        public async Task<bool> HasPermissionToViewBudgetsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToBudgets.HasValue)
            {
                hasPermission = _hasPermissionToBudgets.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Budgets);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToBudgets = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Journeys, using the same Allow-only rule and
        /// first-match lookup.
        /// </summary>
        public async Task<bool> HasPermissionToViewJourneysAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToJourneys.HasValue)
            {
                hasPermission = _hasPermissionToJourneys.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Journeys);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToJourneys = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Targets; a missing role or entry, or any level other
        /// than Allow, denies.
        /// </summary>
        public async Task<bool> HasPermissionToViewTargetsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToTargets.HasValue)
            {
                hasPermission = _hasPermissionToTargets.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Targets);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToTargets = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Expenses, cached inside the scheduled lambda like
        /// the other module checks.
        /// </summary>
        public async Task<bool> HasPermissionToViewExpensesAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToExpenses.HasValue)
            {
                hasPermission = _hasPermissionToExpenses.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Expenses);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToExpenses = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.SalesFolder; it needs an entry at exactly Allow.
        /// </summary>
        public async Task<bool> HasPermissionToViewSalesFolderAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToSalesFolder.HasValue)
            {
                hasPermission = _hasPermissionToSalesFolder.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.SalesFolder);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToSalesFolder = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Statistics, using the same Allow-only rule and
        /// caching.
        /// </summary>
        public async Task<bool> HasPermissionToViewStatisticsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToStatistics.HasValue)
            {
                hasPermission = _hasPermissionToStatistics.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Statistics);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToStatistics = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Campaigns; a missing role or entry gives false.
        /// </summary>
        public async Task<bool> HasPermissionToViewCampaignsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToCampaigns.HasValue)
            {
                hasPermission = _hasPermissionToCampaigns.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Campaigns);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToCampaigns = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Contracts, with the first matching entry deciding
        /// the answer.
        /// </summary>
        public async Task<bool> HasPermissionToViewContractsAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToContracts.HasValue)
            {
                hasPermission = _hasPermissionToContracts.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Contracts);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToContracts = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.ServiceRequest, using the same Allow-only rule as
        /// the other module checks.
        /// </summary>
        public async Task<bool> HasPermissionToViewServiceRequestAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToServiceRequest.HasValue)
            {
                hasPermission = _hasPermissionToServiceRequest.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.ServiceRequest);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToServiceRequest = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Gamification; any level other than Allow denies.
        /// </summary>
        public async Task<bool> HasPermissionToViewGamificationAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToGamification.HasValue)
            {
                hasPermission = _hasPermissionToGamification.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Gamification);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToGamification = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Module check for ModulePermissionId.Absences, cached inside the scheduled lambda so that
        /// a denial is also remembered.
        /// </summary>
        public async Task<bool> HasPermissionToViewAbsencesAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToAbsences.HasValue)
            {
                hasPermission = _hasPermissionToAbsences.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    SecurityRole securityRole = _user.BlUser.SecurityRole;
                    if (securityRole != null)
                    {
                        ModulePermissionCollection permissions = securityRole.ModulePermissions;
                        permissions.LoadItems();

                        ModulePermission value = permissions.FirstOrDefault(x => x.Id == ModulePermissionId.Absences);
                        if (value != null)
                        {
                            hasPermission = value.AccessLevel == ModulePermissionAccessLevel.Allow;
                        }
                    }

                    _hasPermissionToAbsences = hasPermission;
                });
            }

            return hasPermission;
        }

        /// <summary>
        /// Returns the IsPrintingAndSharingDraftDocumentsEnabled flag from BlUser configuration as
        /// it is read, with no role or module check.
        /// </summary>
        public async Task<bool> HasPermissionToPrintDocumentDraftAsync()
        {
            bool hasPermission = false;

            if (_hasPermissionToPrintDocumentDraft.HasValue)
            {
                hasPermission = _hasPermissionToPrintDocumentDraft.Value;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    hasPermission = _user.BlUser.Configuration.IsPrintingAndSharingDraftDocumentsEnabled;
                });

                _hasPermissionToPrintDocumentDraft = hasPermission;
            }

            return hasPermission;
        }

        /// <summary>
        /// Same gate as the outside-activity order check: the Orders module must be at Allow before
        /// IsOrderImportFromExcelAllowed is read. Example: Orders denied gives false even when the
        /// import flag is true.
        /// </summary>
        public async Task<bool> HasPermissionToImportOrderFromExcelAsync()
        {
            bool hasPermission = await HasPermissionToViewOrdersAsync();
            if (hasPermission)
            {
                if (_hasPermissionToOrderImportFromExcel.HasValue)
                {
                    hasPermission = _hasPermissionToOrderImportFromExcel.Value;
                }
                else
                {
                    await CustomTaskScheduler.Schedule(() =>
                   {
                       hasPermission = _user.BlUser.Configuration.IsOrderImportFromExcelAllowed;
                   });

                    // Holds only the import flag. The Orders gate above is evaluated again from
                    // its own cache on each call.
                    _hasPermissionToOrderImportFromExcel = hasPermission;
                }
            }

            return hasPermission;
        }

        /// <summary>
        /// Unlike the configuration flag checks, this awaits
        /// GetCanEditConfirmedActivityStartTimeAsync on _user.Configuration directly, without
        /// CustomTaskScheduler.Schedule.
        /// </summary>
        public async Task<bool> HasPermissionToEditConfirmedActivityStartTimeAsync()
        {
            bool result = false;

            if (_hasPermissionToEditConfirmedActivityStartTime.HasValue)
            {
                result = _hasPermissionToEditConfirmedActivityStartTime.Value;
            }
            else
            {
                result = await _user.Configuration
                                  .GetCanEditConfirmedActivityStartTimeAsync();

                // The cache is written after the awaited getter returns, so later calls skip the
                // getter.
                _hasPermissionToEditConfirmedActivityStartTime = result;
            }

            return result;
        }

        /// <summary>
        /// isEndDay picks which part of the deposit mode is tested: true asks about the end of the
        /// day, false about the start. Three gates apply in order: a current trip, then the
        /// ReceivablesPayments module, then the deposit mode.
        /// </summary>
        public async Task<bool> HasPermissionToEnterDepositAsync(bool isEndDay)
        {
            bool hasPermission = false;

            // The trip is read from ApplicationSessionContext.Instance on every call and is never
            // cached, so the answer follows the current trip. Without a trip, the receivables
            // check and the mode lookup are both skipped.
            bool hasPermissionToEnterDepositInBeginningOfTheDay = ApplicationSessionContext.Instance.CurrentTrip != null;

            if (hasPermissionToEnterDepositInBeginningOfTheDay)
            {
                // Reuses the cached ReceivablesPayments answer. A denial here leaves
                // _enterDepositMode unread and the result false.
                hasPermissionToEnterDepositInBeginningOfTheDay = await HasPermissionToViewReceivablesPaymentsAsync();
            }

            if (hasPermissionToEnterDepositInBeginningOfTheDay)
            {
                if (!_enterDepositMode.HasValue)
                {
                    // Only the mode is cached, not the final answer, because the answer also
                    // depends on isEndDay and on the current trip.
                    _enterDepositMode = await _user.Configuration.GetEnterDepositModeAsync();
                }

                if (isEndDay)
                {
                    // Example: mode DayEnd with isEndDay true gives true, mode DayStart with
                    // isEndDay true gives false, and DayStartAndEnd passes either way.
                    hasPermission = _enterDepositMode == EnterDepositMode.DayStartAndEnd ||
                                                        _enterDepositMode == EnterDepositMode.DayEnd;
                }
                else
                {
                    // Example: mode DayStart with isEndDay false gives true and DayEnd gives
                    // false. Any mode other than the three compared values denies both questions.
                    hasPermission = _enterDepositMode == EnterDepositMode.DayStartAndEnd ||
                                                        _enterDepositMode == EnterDepositMode.DayStart;
                }


            }

            return hasPermission;
        }

        /// <summary>
        /// Reads GetCanImportPhotoToMonitoringAsync on _user.Configuration once, then serves the
        /// cached answer. The Monitorings module check is not consulted.
        /// </summary>
        public async Task<bool> HasPermissionToImportMonitoringPhotos()
        {
            // Both branches below assign result, so it needs no initial value.
            bool result;

            if (_hasPermissionToImportMonitoringPhotos.HasValue)
            {
                result = _hasPermissionToImportMonitoringPhotos.Value;
            }
            else
            {
                result = await _user.Configuration.GetCanImportPhotoToMonitoringAsync();

                // Stored after the awaited getter returns, so a later call returns this value
                // without awaiting the getter again.
                _hasPermissionToImportMonitoringPhotos = result;
            }

            return result;
        }
        #endregion
    }
}
