/*
 * Presents one customer's POS materials, material movements and audits to the application layer.
 * Each load runs on the custom task scheduler, reads a business-layer collection from the
 * customer, and wraps every item in an application-layer object inside a CollectionPresenter.
 * Movement and audit loads store the filter builder they used in fields that subclasses can read,
 * so those properties always describe the most recent load. Audit loads count the kept audits per
 * creation day while filtering, then write those counts onto the returned audits once the
 * scheduled work finishes. GetLastPerformedPosAudit turns the creation date of the audit at index
 * 0 into a relative-age bucket.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.PosMaterials.PosAudits;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.PosMaterials;
using Ixritec.BusinessLayer.PosMaterials.PosAudits;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.PosMaterials
{
    public class CustomerPosMaterialsPresenter
    {

        /// <summary>
        /// The customer whose BlCustomer collections feed every load in this class; it is set once
        /// in the constructor.
        /// </summary>
        readonly Customer _customer;


        /// <summary>
        /// Filter builder used by the latest GetPosMaterials call; it is null until a movement load
        /// runs and is replaced by each later load.
        /// </summary>
        PosMaterialMovementCollectionFilterBuilder _currentMovementsFilter;
        FinalPosAuditCollectionFilterBuilder _currentAuditsFilter;

        /// <summary>
        /// Counts the audits that passed the filter in the latest GetPosAudits call, keyed by
        /// creation date with the time stripped. It is rebuilt at the start of each call.
        /// </summary>
        Dictionary<DateTime, int> _posAuditCreateDatesCount;
        /// <summary>
        /// Item type of the last audit query; GetPosAuditsAsync resets it to null.
        /// </summary>
        PosAuditItemType? _currentAuditItemType;

        internal CustomerPosMaterialsPresenter(Customer customer)
        {
            _customer = customer; 
        }

        protected PosMaterialMovementCollectionFilterBuilder CurrentMovementsFilter => _currentMovementsFilter;
        protected FinalPosAuditCollectionFilterBuilder CurrentAuditsFilter => _currentAuditsFilter;

        protected PosAuditItemType? CurrentAuditItemType => _currentAuditItemType;

        /// <summary>
        /// Picks the first bucket that matches, in order: years, months, days, today. Example: 75
        /// days ago in the same calendar year gives 75 / 30 = 2, so the result is MonthsAgo with 2.
        /// An audit 200 days ago in the previous calendar year fails the 365-day test and also
        /// becomes MonthsAgo, here with 6.
        /// </summary>
        public async Task<LasPerformedPosAudit> GetLastPerformedPosAudit()
        {
            // This Never result with count 0 is returned when the customer has no audits.
            var lastPerformedPosAudit = new LasPerformedPosAudit(null, LasPerformedPosAuditDescription.Never, 0);
            var lastPosAuditDate = await GetLasPostAuditDate();

            if (lastPosAuditDate !=  null)
            {
                var currentDate =  CurrentDateTime.Instance.Get();
                // Subtracting the two .Date values ignores time of day, so Days counts whole
                // calendar days.
                TimeSpan daysSinceLastPosAudit = (currentDate.Date - lastPosAuditDate.Value.Date);

                if (currentDate.Year != lastPosAuditDate.Value.Year && daysSinceLastPosAudit.Days > 365)
                {
                    // The count is the difference in calendar years, not elapsed years. For
                    // example, 400 days that cross one year boundary give 1, which maps to
                    // YearAgo.
                    int year = currentDate.Year - lastPosAuditDate.Value.Year;
                    lastPerformedPosAudit = year == 1
                        ? new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.YearAgo, year)
                        : new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.YearsAgo, year);
                }
                else if (daysSinceLastPosAudit.Days > 30)
                {
                    // Integer division: 31 to 59 days give 1. Exactly 30 days falls through to the
                    // days branch, so the days buckets cover 1 to 30.
                    int month = daysSinceLastPosAudit.Days / 30;
                    lastPerformedPosAudit = month == 1
                        ? new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.MonthAgo, month)
                        : new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.MonthsAgo, month);
                }
                else if (daysSinceLastPosAudit.Days > 0)
                {
                    lastPerformedPosAudit = daysSinceLastPosAudit.Days == 1
                        ? new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.DayAgo, daysSinceLastPosAudit.Days)
                        : new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.DaysAgo, daysSinceLastPosAudit.Days);
                }
                else
                {
                    // Zero days, or a negative span when the audit date is later than the current
                    // date, both end up here as Today.
                    lastPerformedPosAudit = new LasPerformedPosAudit(lastPosAuditDate, LasPerformedPosAuditDescription.Today, 0);
                }
            }

            return lastPerformedPosAudit;
        }

        /// <summary>
        /// No type filter is applied, so the result mixes delivery and pickup instances as chosen
        /// by CreatePosMaterialMovement.
        /// </summary>
        public async Task<CollectionPresenter<PosMaterialMovement>> GetPosMaterialMovementsAsync(bool onlyMyPosMaterialMovements = false)
        {
            return await GetPosMaterials(null, onlyMyPosMaterialMovements);
        }

        public async Task<CollectionPresenter<PosMaterialDeliveryMovement>> GetPosMaterialDeliveryMovementsAsync(bool onlyMyPosMaterialMovements = false)
        {
            var movements = await GetPosMaterials((filter) =>
            {
                // Each enum value is converted to the business-layer enum through its underlying
                // integer value.
                filter.FilterPosMaterialMovementsWithType((Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementType)PosMaterialMovementType.Delivery,
                    (Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementType)PosMaterialMovementType.DeliveryRequest);
            }, onlyMyPosMaterialMovements);

            // Cast succeeds because the filter admits only Delivery and DeliveryRequest, and
            // CreatePosMaterialMovement builds PosMaterialDeliveryMovement for exactly those two
            // types. Any other movement here would throw InvalidCastException.
            var deliveryMovements = movements.Cast<PosMaterialDeliveryMovement>().ToList();
            return new CollectionPresenter<PosMaterialDeliveryMovement>(deliveryMovements);
        }

        public async Task<CollectionPresenter<PosMaterialPickupMovement>> GetPosMaterialPickupMovementsAsync(bool onlyMyPosMaterialMovements = false)
        {
            var movements = await GetPosMaterials((filter) =>
            {
                filter.FilterPosMaterialMovementsWithType((Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementType)PosMaterialMovementType.Pickup,
                    (Ixritec.BusinessLayer.PosMaterials.PosMaterialMovementType)PosMaterialMovementType.PickupRequest);
            }, onlyMyPosMaterialMovements);

            // CreatePosMaterialMovement builds a pickup instance for every type that is not a
            // delivery type, so both of these types cast cleanly.
            var pickupMovements = movements.Cast<PosMaterialPickupMovement>().ToList();
            return new CollectionPresenter<PosMaterialPickupMovement>(pickupMovements);
        }

        public async Task<CollectionPresenter<PosAudit>> GetPosAuditsAsync(bool onlyMyPosAudits = false)
        {
            // Clearing the field makes CurrentAuditItemType show that this query had no item-type
            // restriction.
            _currentAuditItemType = null;
            return await GetPosAudits(null, onlyMyPosAudits);
        }

        public async Task<CollectionPresenter<PosAudit>> GetPosAuditsWithItemTypeAsync(PosAuditItemType itemType, bool onlyMyPosAudits = false)
        {
            _currentAuditItemType = itemType;
            // This predicate runs in memory on each loaded audit, after the business-layer filter
            // has been applied.
            return await GetPosAudits((audit) =>
        {
                return ContainsAuditItemWithType(audit, itemType);
        }, onlyMyPosAudits);
        }

        /// <summary>
        /// A null or empty searchText loads all of the customer's materials; any other value adds a
        /// full-text filter.
        /// </summary>
        public async Task<CollectionPresenter<PosMaterial>> GetPosMaterialsAsync(string searchText = null)
        {
            var posMaterials = new List<PosMaterial>();

            // The list is filled inside the scheduled closure and read only after the await, so
            // the caller sees it complete.
            await CustomTaskScheduler.Schedule(() =>
            {
                var blPosIncrementCollection = _customer.BlCustomer.PosMaterials;

                var posMaterialsFilter = new PosMaterialCollectionFilterBuilder();
                if (!string.IsNullOrEmpty(searchText))
                {
                    posMaterialsFilter.FilterPosMaterialsUsingFulltext(searchText);
                }

                blPosIncrementCollection.LoadItems(posMaterialsFilter);

                foreach (Ixritec.BusinessLayer.PosMaterials.PosMaterial blPosIncrement in blPosIncrementCollection)
                {
                    var posIncrement = CreatePosMaterial(blPosIncrement);
                    posMaterials.Add(posIncrement);
                }
            });

            return new CollectionPresenter<PosMaterial>(posMaterials);
        }

        public async Task<CollectionPresenter<PosMaterial>> GetPosMaterialsWithTypeAsync(PosMaterialSerialNumberType posMaterialSerialNumberType, string searchText = null)
        {
            var posMaterials = new List<PosMaterial>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var posMaterialsFilter = new PosMaterialCollectionFilterBuilder();

                // ToBlPosMaterialType returns its argument unchanged; the cast then converts it to
                // the business-layer enum by underlying value.
                posMaterialsFilter.FilterPosMaterialsWithPosMaterialSerialNumberType((Ixritec.BusinessLayer.PosMaterials.PosMaterialSerialNumberType)ToBlPosMaterialType(posMaterialSerialNumberType));

                if (!string.IsNullOrEmpty(searchText))
                {
                    posMaterialsFilter.FilterPosMaterialsUsingFulltext(searchText);
                }

                var blPosIncrementCollection = _customer.BlCustomer.PosMaterials;

                blPosIncrementCollection.LoadItems(posMaterialsFilter);

                foreach (Ixritec.BusinessLayer.PosMaterials.PosMaterial blPosIncrement in blPosIncrementCollection)
                {
                    var posIncrement = CreatePosMaterial(blPosIncrement);
                    posMaterials.Add(posIncrement);
                }
            });

            return new CollectionPresenter<PosMaterial>(posMaterials);
        }

        /// <summary>
        /// Every get creates a new presenter instance.
        /// </summary>
        public PosMaterialMovementItemCodelistsPresenter PosMaterialMovementItemCodelistsPresenter => new PosMaterialMovementItemCodelistsPresenter();
        public PosAuditItemCodelistsPresenter PosAuditItemCodelistsPresenter => new PosAuditItemCodelistsPresenter();
        public PosMaterialItemCodelistPresenter PosMaterialItemCodelistsPresenter => new PosMaterialItemCodelistPresenter();

        public async Task<CollectionPresenter<ApplicationLayer.Codelists.CodelistItem>> GetAvailablePosMaterialTypesAsync()
        {
            return await Product.PosMaterialTypePossibleValues.GetCodelistValuesAsync();
        }

        #region Private methods

        private async Task<CollectionPresenter<PosAudit>> GetPosAudits(Func<PosAudit, bool> filterFunc, bool onlyMyPosAudits)
        {
            // Counts are reset here so they reflect only the audits kept by this call.
            _posAuditCreateDatesCount = new Dictionary<DateTime, int>();
            var audits = new List<PosAudit>();

            await CustomTaskScheduler.Schedule(() =>
            {
                var blPosAuditCollectionFilter = new FinalPosAuditCollectionFilterBuilder();
                if(onlyMyPosAudits)
                    blPosAuditCollectionFilter.FilterPosAuditsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var blPosAuditCollection = this._customer.BlCustomer.PosAudits;
            
                blPosAuditCollection.LoadItems(blPosAuditCollectionFilter);
                // The builder is recorded after LoadItems, so CurrentAuditsFilter reflects only
                // the user restriction, never the in-memory filterFunc.
                _currentAuditsFilter = blPosAuditCollectionFilter;

                foreach (FinalPosAudit blPosAudit in blPosAuditCollection)
                {
                    var posAudit = new PosAudit(blPosAudit);
                    // Initialization happens for every loaded audit before filterFunc runs, so the
                    // predicate sees the initialized audit.
                    posAudit.InitItemsCollectionsIfNeeded();

                    if (filterFunc == null || filterFunc(posAudit))
                    {
                        audits.Add(posAudit);
                        // Only kept audits are counted. For example, if three audits share a day
                        // and two pass the filter, that day's count is 2.
                        SavePosAuditCreatedDayCount(blPosAudit);
                    }
                }

                //calculate created day count from documents after filtering so that number of documents with same created date is correct in the list
            });

            // This runs after the scheduled work completes. Every audit in the list was counted in
            // SavePosAuditCreatedDayCount, so each of them has a dictionary entry.
            UpdatePosAuditCreatedDayCount(audits);               

            return new CollectionPresenter<PosAudit>(audits);
        }

        private async Task<CollectionPresenter<PosMaterialMovement>> GetPosMaterials(Action<PosMaterialMovementCollectionFilterBuilder>
            filterAction, bool onlyMyPosMaterialMovements)
        {
            var movements = new List<PosMaterialMovement>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // A fresh builder is used on each call; filterAction adds type restrictions before
                // the optional user restriction is added.
                var posMaterialMovementCollectionFilter = new PosMaterialMovementCollectionFilterBuilder();
                if (filterAction != null)
                {
                    filterAction(posMaterialMovementCollectionFilter);
                }

                if(onlyMyPosMaterialMovements)
                    posMaterialMovementCollectionFilter.FilterPosMaterialMovementsCreatedByUser(ApplicationSessionContext.Instance.CurrentUser.BlUser);

                var blMovementCollection = this._customer.BlCustomer.PosMaterialMovements;
                
                // Loading runs inside the scheduled work, and the collection is enumerated right
                // after it is loaded.
                blMovementCollection.LoadItems(posMaterialMovementCollectionFilter);
                _currentMovementsFilter = posMaterialMovementCollectionFilter;

                foreach (BusinessLayer.PosMaterials.PosMaterialMovement blMovement in blMovementCollection)
                {
                    PosMaterialMovement movement = CreatePosMaterialMovement(blMovement);
                    movements.Add(movement);
                }
            });

            return new CollectionPresenter<PosMaterialMovement>(movements);
        }

        /// <summary>
        /// Movements of type Delivery or DeliveryRequest become delivery movements; any other type
        /// becomes a pickup movement.
        /// </summary>
        private static PosMaterialMovement CreatePosMaterialMovement(BusinessLayer.PosMaterials.PosMaterialMovement posMaterialMovement)
        {
            PosMaterialMovement movement;

            if (posMaterialMovement.Type == BusinessLayer.PosMaterials.PosMaterialMovementType.Delivery ||
                posMaterialMovement.Type == BusinessLayer.PosMaterials.PosMaterialMovementType.DeliveryRequest)
            {
                movement = new PosMaterialDeliveryMovement(posMaterialMovement);
            }
            else
            {
                movement = new PosMaterialPickupMovement(posMaterialMovement);
            }

            return movement;
        }

        private static PosMaterial CreatePosMaterial(BusinessLayer.PosMaterials.PosMaterial posMaterial)
        {
            PosMaterial posIncrement;

            // The downcast to the business-layer subtype throws InvalidCastException if the
            // runtime type does not match the reported serial-number type.
            if (posMaterial.PosMaterialSerialNumberType == BusinessLayer.PosMaterials.PosMaterialSerialNumberType.WithSerialNumber) 
            {
                posIncrement = new PosMaterialWithSerialNumber((BusinessLayer.PosMaterials.PosMaterialWithSerialNumber)posMaterial);
            }
            else
            {
                posIncrement = new PosMaterialWithoutSerialNumber((BusinessLayer.PosMaterials.PosMaterialWithoutSerialNumber)posMaterial);
            }

            return posIncrement;
        }

        PosMaterialSerialNumberType ToBlPosMaterialType(PosMaterialSerialNumberType posMaterialSerialNumberType)
        {
            return posMaterialSerialNumberType;
        }

        #region PosAudits creation

        /// <summary>
        /// Keys use Created.Date, so audits created at different times on the same day share a
        /// single counter.
        /// </summary>
        void SavePosAuditCreatedDayCount(FinalPosAudit posAudit)
        {
            DateTime createdDate = posAudit.Created.Date;
            if (_posAuditCreateDatesCount.ContainsKey(createdDate))
            {
                _posAuditCreateDatesCount[createdDate]++;
            }
            else
            {
                _posAuditCreateDatesCount.Add(createdDate, 1);
            }
        }

        private bool ContainsAuditItemWithType(PosAudit audit, PosAuditItemType itemType)
        {
            // && binds tighter than ||, so the result is true only when the count for the
            // requested type is positive. Any other item-type value returns false.
            return itemType == PosAuditItemType.Found && audit.FoundItemsCount > 0 ||
            itemType == PosAuditItemType.Missing && audit.MissingItemsCount > 0 ||
            itemType == PosAuditItemType.New && audit.NewItemsCount > 0;
        }

        private void UpdatePosAuditCreatedDayCount(List<PosAudit> posAudits)
        {
            foreach(PosAudit posAudit in posAudits)
            {
               // The indexer throws KeyNotFoundException for a date that has no entry. Here each
               // audit is looked up by its own Created.Date.
               posAudit.DocumentCountWithSameCreatedDate = _posAuditCreateDatesCount[posAudit.Created.Date];
            }
        }
        #endregion

        /// <summary>
        /// Loads all of the customer's audits with no filter and takes the Created value of the one
        /// at index 0. Which audit that is depends on how the collection orders its items.
        /// </summary>
        private async Task<DateTime?> GetLasPostAuditDate()
        {
            DateTime? date = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                var blPosAuditCollection = this._customer.BlCustomer.PosAudits;
                blPosAuditCollection.LoadItems();

                if (blPosAuditCollection.Count > 0)
                {
                    // When the collection is empty, date stays null and the caller returns Never.
                    date = blPosAuditCollection.GetPosAudit(0).Created;
                }
            });

            return date;
        }

        #endregion

    }
}
