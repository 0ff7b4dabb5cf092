/*
 * Turns a user's gamification data into a GamificationUpdateEvent and keeps the stored KPI
 * baselines in step with it. Before any updates, InitializeLastValues or InitializeLastValuesFull
 * seed the baselines through KpiValueCalculator. They also fill activity quest progress and
 * customer quest progress and persist both through their managers. GenerateUpdateEvent then walks
 * each active non-manager game and each KPI that fits the game's current level, and the object
 * type when one is given. It routes every such KPI to per-appointment, per-customer or plain value
 * calculation, collects changed values and metrics in the event, recomputes per-game total scores,
 * and saves both quest data sets at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Gamification.Repositories;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    internal class GamificationUpdateCalculator
    {
        private readonly KpiValueCalculator _kpiValueCalculator;

        private readonly MetricsCalculator _metricsCalculator;

        private readonly ActivityGameManager _activityGameManager;

        private readonly CustomerKpiManager _customerKpiManager;

        internal GamificationUpdateCalculator(GamificationKpiLastValueRepository gamificationKpiLastValueRepository, ActivityGameManager activityGameManager, CustomerKpiManager customerKpiManager)
        {
            // Created here from the last-value repository, so this instance owns it; every KPI,
            // customer and appointment value calculation in this class goes through it.
            _kpiValueCalculator = new KpiValueCalculator(gamificationKpiLastValueRepository);
            _activityGameManager = activityGameManager;
            _customerKpiManager = customerKpiManager;
            _metricsCalculator = new MetricsCalculator();
        }

        /// <summary>
        /// Seeds baselines only for KPIs that were not already eligible in the previous data. Any
        /// KPI id that matched its game's level there goes into skipped and is left untouched. For
        /// example, if a game moved from level 1 to 2, a KPI with no Level or with Level 1 is
        /// skipped, while a Level 2 KPI is initialized.
        /// </summary>
        internal async Task InitializeLastValues(UserGamificationData gamificationData, UserGamificationData previousGamificationData)
        {
            var skipped = new HashSet<int>();
            foreach (var game in previousGamificationData.GetActiveGames().Where(x => !x.IsManager))
            {
                var currentLevel = game.GetCurrentLevel();
                foreach (var kpi in game.Kpis)
                {
                    // Object type is passed as null, so only the level decides eligibility here.
                    if (ShouldCalculateKpi(kpi, currentLevel, null))
                    {
                        skipped.Add(kpi.Id);
                    }
                }
            }

            await InitializeLastValuesInternal(gamificationData, skipped);
        }

        /// <summary>
        /// Clears all stored baselines first, then seeds every eligible KPI with an empty skip set;
        /// with null data or no games it stops after clearing.
        /// </summary>
        internal async Task InitializeLastValuesFull(UserGamificationData gamificationData)
        {
            await _kpiValueCalculator.ClearLastValues();
            if (gamificationData?.Games?.Any() == true)
            {
                await InitializeLastValuesInternal(gamificationData, new HashSet<int>());
            }
        }

        /// <summary>
        /// activityId selects the mode. Null means a general recalculation filtered by objectType
        /// (null matches every type), with objectId handed to the calculator. A value means an
        /// activity just finished, so KPIs are checked by level only and valued from the loaded
        /// activity quest data. Per-appointment KPIs change only the activity quest data and add
        /// nothing to the event.
        /// </summary>
        internal async Task<GamificationUpdateEvent> GenerateUpdateEvent(UserGamificationData gamificationData, GameObjectType? objectType, int? activityId, int? objectId)
        {
            var gameUpdateEvent = new GamificationUpdateEvent();

            // Both are loaded once and shared by all games, so every KPI writes into the same
            // objects, which are saved together below; either may be null, and KPIs needing it are
            // then passed over.
            var activityQuestsData = await _activityGameManager.GetActivityPointsDataAsync();
            var customerQuestData = await _customerKpiManager.GetCustomerQuestDataAsync();

            foreach (var game in gamificationData.GetActiveGames().Where(x => !x.IsManager))
            {
                var level = game.GetCurrentLevel();

                foreach (var kpi in game.Kpis)
                {
                    if (activityId == null)
                    {
                        if (ShouldCalculateKpi(kpi, level, objectType))
                        {
                            if (kpi.IsCalculatedPerAppointment())
                            {
                                if (activityQuestsData != null)
                                {
                                    var newKpiValues = await _kpiValueCalculator.CalculateAppointmentRelatedKpiValue(
                                        kpi, game);
                                    activityQuestsData.SetProgressForGameKpi(kpi.Id, newKpiValues);
                                }
                            }
                            else if (kpi.IsCalculatedPerCustomer())
                            {
                                if (customerQuestData != null)
                                {
                                    await ProcessCustomerRelatedQuestUpdate(gameUpdateEvent, game, kpi, customerQuestData);
                                }
                            }
                            else
                            {
                                var newKpiValue =
                                    await _kpiValueCalculator.CalculateKpiValue(kpi, game, GameObjectTypeConverter.GameObjectTypeToString(objectType), objectId);
                                // Only a real change against the stored KpiValue is recorded, so a
                                // null or equal result leaves the event untouched and no metric is
                                // recalculated for this KPI.
                                if (newKpiValue != null && newKpiValue != kpi.KpiValue)
                                {
                                    gameUpdateEvent.UpdateKpiValue(kpi.Id, newKpiValue.Value);
                                    _metricsCalculator.CalculateMetric(gameUpdateEvent, game, kpi);
                                }
                            }
                        }
                    }

                    // This is a separate check rather than an else-branch; without activity quest
                    // data nothing is computed for the KPI after an activity finish.
                    if (activityId != null && activityQuestsData != null)
                    {
                        if (ShouldCalculateKpi(kpi, level, null))
                        {
                            var kpiValue = _kpiValueCalculator.CalculateKpiValueAfterActivityFinish(kpi,
                                activityId.Value, activityQuestsData);
                            if (kpiValue != null && kpiValue != kpi.KpiValue)
                            {
                                gameUpdateEvent.UpdateKpiValue(kpi.Id, kpiValue.Value);
                                _metricsCalculator.CalculateMetric(gameUpdateEvent, game, kpi);
                            }
                        }
                    }
                }

                // Runs once per game after its KPI loop, whether or not any KPI changed.
                _metricsCalculator.CalculateTotalScores(gameUpdateEvent, game);
            }

            // Saved even when no KPI touched the data.
            if (activityQuestsData != null)
            {
                await _activityGameManager.SaveToDatabase(activityQuestsData);
            }

            if (customerQuestData != null)
            {
                await _customerKpiManager.SaveToDatabase(customerQuestData);
            }

            return gameUpdateEvent;
        }

        /// <summary>
        /// Passes the flag straight to the KPI value calculator; this class holds no cache of its
        /// own.
        /// </summary>
        internal void Invalidate(bool fullInvalidate)
        {
            _kpiValueCalculator.Invalidate(fullInvalidate);
        }

        /// <summary>
        /// Both checks must pass. A KPI with no Level matches every level, while one with Level 2
        /// matches only level 2. A null objectType skips the type check; otherwise the KPI's
        /// ObjectType string is converted and must equal objectType.
        /// </summary>
        private static bool ShouldCalculateKpi(GameKpi gameKpi, int level, GameObjectType? objectType)
        {
            var shouldCalculate = true;
            if (gameKpi.Level != null)
            {
                if (gameKpi.Level != level)
                {
                    shouldCalculate = false;
                }
            }

            if (objectType != null)
            {
                var kpiObjectType = GameObjectTypeConverter.StringToGameObjectType(gameKpi.ObjectType);
                if (kpiObjectType != objectType)
                {
                    shouldCalculate = false;
                }
            }

            return shouldCalculate;
        }

        /// <summary>
        /// Resets per-customer baselines. For each customer currently in the quest, the existing
        /// progress entry is reused or created, and its last database value is set to the freshly
        /// calculated value. Customers no longer in the quest are dropped because this list
        /// replaces the stored one.
        /// </summary>
        private async Task InitializeCustomerQuestProgressAsync(UserGame game, GameKpi kpi,
            CustomerQuestData customerQuestsData)
        {
            var customersInQuestPresenter = await _kpiValueCalculator.GetCustomersInQuest(kpi);
            var newKpiValues = await _kpiValueCalculator.CalculateCustomerRelatedKpiValue(kpi, game);
            var previousProgress = customerQuestsData.GetProgressForKpiAsDictionary(kpi.Id);
            var updatedCustomersProgress = new List<CustomerQuestProgress>();

            // Requests the whole list in one page, from index 0 with the presenter's Count.
            foreach (var customer in await customersInQuestPresenter.GetCustomersAsync(0, customersInQuestPresenter.Count))
            {
                CustomerQuestProgress customerQuestProgress = null;
                previousProgress.TryGetValue(customer.CustomerInternalId, out customerQuestProgress);
                if (customerQuestProgress == null)
                {
                    customerQuestProgress = new CustomerQuestProgress(customer.CustomerInternalId);
                }

                // A customer with no calculated value gets the default of the dictionary's value
                // type.
                newKpiValues.TryGetValue(customer.CustomerInternalId, out var newKpiValue);
                customerQuestProgress.SetLastDatabaseValue(newKpiValue);

                updatedCustomersProgress.Add(customerQuestProgress);
            }

            customerQuestsData.SetProgressForGameKpi(kpi.Id, updatedCustomersProgress);
        }

        /// <summary>
        /// Shared by both initializers; skipped holds KPI ids to leave alone. Dispatch follows
        /// GenerateUpdateEvent, but without object-type filtering and without producing events.
        /// </summary>
        private async Task InitializeLastValuesInternal(UserGamificationData gamificationData, HashSet<int> skipped)
        {
            var activityQuestsData = await _activityGameManager.GetActivityPointsDataAsync();
            var customerQuestData = await _customerKpiManager.GetCustomerQuestDataAsync();
            foreach (var game in gamificationData.GetActiveGames().Where(x => !x.IsManager))
            {
                var level = game.GetCurrentLevel();

                foreach (var kpi in game.Kpis)
                {
                    if (!skipped.Contains(kpi.Id))
                    {
                        if (ShouldCalculateKpi(kpi, level, null))
                        {
                            if (kpi.IsCalculatedPerAppointment())
                            {
                                // The appointment values are calculated even when there is no
                                // activity quest data to store them in.
                                var newKpiValues =
                                    await _kpiValueCalculator.CalculateAppointmentRelatedKpiValue(kpi, game);
                                if (activityQuestsData != null)
                                {
                                    activityQuestsData.SetProgressForGameKpi(kpi.Id, newKpiValues);
                                }
                            }
                            else if (kpi.IsCalculatedPerCustomer())
                            {
                                if (customerQuestData != null)
                                {
                                    await InitializeCustomerQuestProgressAsync(game, kpi, customerQuestData);
                                    // Customer quest data is saved after each such KPI and once
                                    // more at the end.
                                    await _customerKpiManager.SaveToDatabase(customerQuestData);
                                }
                            }
                            else
                            {
                                // Plain KPIs go through CalculateKpiValueOld; its result, if any,
                                // isn't used here.
                                await _kpiValueCalculator.CalculateKpiValueOld(kpi, game);
                            }
                        }
                    }
                }
            }

            if (activityQuestsData != null)
            {
                await _activityGameManager.SaveToDatabase(activityQuestsData);
            }

            if (customerQuestData != null)
            {
                await _customerKpiManager.SaveToDatabase(customerQuestData);
            }
        }

        /// <summary>
        /// Rebuilds the customer list from the quest's current members, updates each customer's
        /// progress with the new value and emits events. It then rescores the quest from the number
        /// of completed customers. target is the calculator's Per value and is passed to every
        /// completion and progress check.
        /// </summary>
        private async Task ProcessCustomerRelatedQuestUpdate(GamificationUpdateEvent updateEvent, UserGame game, GameKpi kpi,
            CustomerQuestData customerQuestsData)
        {
            var customersInQuestPresenter = await _kpiValueCalculator.GetCustomersInQuest(kpi);
            var customersInQuest = await customersInQuestPresenter.GetCustomersAsync(0, customersInQuestPresenter.Count);
            var newKpiValues = await _kpiValueCalculator.CalculateCustomerRelatedKpiValue(kpi, game);
            var previousProgress = customerQuestsData.GetProgressForKpiAsDictionary(kpi.Id);
            var updatedCustomersProgress = new List<CustomerQuestProgress>();
            var target = kpi.GameKpiData.Calculator.Per;

            foreach (var customer in customersInQuest)
            {
                if (!previousProgress.TryGetValue(customer.CustomerInternalId, out var customerQuestProgress))
                {
                    customerQuestProgress = new CustomerQuestProgress(customer.CustomerInternalId);
                }
                updatedCustomersProgress.Add(customerQuestProgress);
            }

            // The count starts as the number completed before updating and rises by one for each
            // customer that completes in the loop, so it ends as the running total used for
            // scoring.
            var numberOfCompletedCustomersBefore = CountNumberOfCompletedCustomers(updatedCustomersProgress, target);
            var numberOfCustomers = updatedCustomersProgress.Count;
            foreach (var customerQuest in updatedCustomersProgress)
            {
                var customerId = customerQuest.CustomerId;
                var completedBefore = customerQuest.IsCompleted(target);
                newKpiValues.TryGetValue(customerId, out var newKpiValue);
                var progressChanged = customerQuest.UpdateProgress(newKpiValue);
                var completedAfter = customerQuest.IsCompleted(target);

                // No event is added when the customer was completed both before and after, or when
                // progress didn't change. Example: with 3 customers and 1 already complete, a
                // second one reaches the target. A ProgressIncreased event is added, the count
                // becomes 2, and a completion event reports 2/3.
                if (!(completedBefore && completedAfter) && progressChanged)
                {
                    updateEvent.UpdateProgressAtCustomer(kpi, customerQuest.GetProgress(target), target, customerId);
                    if (customerQuest.IsCompleted(target))
                    {
                        numberOfCompletedCustomersBefore++;
                        updateEvent.UpdateNumberOfCompletedCustomers(kpi, numberOfCompletedCustomersBefore,
                            updatedCustomersProgress.Count, customerId);
                    }
                }
            }
            customerQuestsData.SetProgressForGameKpi(kpi.Id, updatedCustomersProgress);
            // The KPI's calculator must be a GameKpiCalculatorCustomer and CalculateScore must
            // return a value, or the cast or .Value throws.
            var score = ((GameKpiCalculatorCustomer)kpi.GetCalculator()).CalculateScore(numberOfCompletedCustomersBefore,
                numberOfCustomers);
            updateEvent.UpdateQuestPoints(game, kpi, score.Value);
        }

        /// <summary>
        /// Counts the entries complete at target; an empty list gives 0.
        /// </summary>
        private static int CountNumberOfCompletedCustomers(List<CustomerQuestProgress> customerQuestProgresses, decimal target)
        {
            var result = 0;
            foreach (var customerQuestProgress in customerQuestProgresses)
            {
                if (customerQuestProgress.IsCompleted(target))
                {
                    result++;
                }
            }
            return result;
        }
    }
}
