/*
 * Computes KPI values for a user's game by getting a KPI's SQL and parameters from a KpiSqlFactory
 * and running that SQL through a KpiValueQueryExecutor over the game's ActiveFrom–ActiveTill
 * window for the current session user. For whole-game or single-object KPIs, the raw query result
 * is compared with the last raw value stored in GamificationKpiLastValueRepository. When the value
 * has changed, the new raw value is stored and only the difference is added to the KPI's current
 * value, so each cycle adds just what changed since the previous one. The related variants return
 * per-activity or per-customer maps instead. Database work runs inside
 * CustomTaskScheduler.Schedule, and Invalidate and ClearLastValues reset the factory and the
 * stored baselines.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.Repositories;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Gamification;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    class KpiValueCalculator
    {
        /// <summary>
        /// Supplies the SQL text and parameters for a KPI; a null result from it makes every
        /// calculation method here return null.
        /// </summary>
        private readonly KpiSqlFactory _sqlFactory;
        /// <summary>
        /// Holds the raw value seen in the previous cycle, per KPI or per KPI and object, which is
        /// the baseline for the change added to KpiValue.
        /// </summary>
        private readonly GamificationKpiLastValueRepository _gamificationKpiLastValueRepository;

        internal KpiValueCalculator(GamificationKpiLastValueRepository gamificationKpiLastValueRepository)
        {
            _gamificationKpiLastValueRepository = gamificationKpiLastValueRepository;
            _sqlFactory = new KpiSqlFactory();
        }

        internal async Task<Dictionary<int, decimal>> CalculateAppointmentRelatedKpiValue(GameKpi gameKpi, UserGame game)
        {
            return await CalculateRelatedKpiValue(gameKpi, game, true);
        }

        internal async Task<Dictionary<int, decimal>> CalculateCustomerRelatedKpiValue(GameKpi gameKpi, UserGame game)
        {
            return await CalculateRelatedKpiValue(gameKpi, game, false);
        }

        /// <summary>
        /// Handles whole-game KPIs only: it returns null when the SQL is meant for a single object,
        /// since no object type or id is available here.
        /// </summary>
        internal async Task<decimal?> CalculateKpiValueOld(GameKpi gameKpi, UserGame game)
        {
            var sqlData = await _sqlFactory.GetSqlAsync(gameKpi);
            if (sqlData == null || sqlData.IsCalculatedForSingleObject) return null;

            return await CalculateNewKpiValue(gameKpi, game, sqlData, null, null);
        }

        /// <summary>
        /// objectType and objectId are used only when the SQL is calculated for a single object;
        /// otherwise they are ignored.
        /// </summary>
        internal async Task<decimal?> CalculateKpiValue(GameKpi gameKpi, UserGame game, string objectType, int? objectId)
        {
            var sqlData = await _sqlFactory.GetSqlAsync(gameKpi);
            if (sqlData == null) return null;

            return await CalculateNewKpiValue(gameKpi, game, sqlData, objectType, objectId);
        }

        /// <summary>
        /// Uses no SQL: for per-appointment KPIs, it turns the progress recorded for this activity
        /// into a value and adds it to KpiValue. For example, KpiValue 10 and an appointment value
        /// of 3 give 13. It returns null when the KPI is not per appointment, when no progress is
        /// recorded, or when the calculator yields no value.
        /// </summary>
        internal decimal? CalculateKpiValueAfterActivityFinish(GameKpi gameKpi, int activityId, ActivityQuestsData activityQuestsData)
        {
            decimal? delta = null;
            if (gameKpi.IsCalculatedPerAppointment())
            {
                var progress = activityQuestsData.GetProgressForActivity(activityId, gameKpi.Id);
                if (progress.HasValue)
                {
                    // The cast expects every per-appointment KPI to use a
                    // GameKpiCalculatorPerAppointment; any other calculator type throws
                    // InvalidCastException.
                    var valueForAppointment = ((GameKpiCalculatorPerAppointment)gameKpi.GetCalculator()).GetKpiValueForAppointmentProgress(progress.Value);
                    if (valueForAppointment.HasValue)
                    {
                        delta = gameKpi.KpiValue + valueForAppointment.Value;
                    }
                }
            }

            return delta;
        }

        /// <summary>
        /// Returns null when the KPI has no SQL; otherwise it returns the map built by the
        /// executor's per-activity or per-customer query, with no last-value comparison.
        /// </summary>
        private async Task<Dictionary<int, decimal>> CalculateRelatedKpiValue(GameKpi gameKpi, UserGame game, bool isForAppointment)
        {
            var sqlData = await _sqlFactory.GetSqlAsync(gameKpi);
            if (sqlData == null) return null;

            var kpiValueExecutor = new KpiValueQueryExecutor();
            var additionalDbParams = new List<DbParameter>();
            // Each configured parameter becomes a DbParameter; values that cannot be parsed are
            // passed as null (see SqlParameter).
            foreach (var sqlParameter in sqlData.SqlParameters)
            {
                additionalDbParams.Add(sqlParameter.GetAsDbParameter());
            }
            var relationship = new Dictionary<int, decimal>();
            
            // relationship is reassigned inside the scheduled delegate and is read only after the
            // await has completed.
            await CustomTaskScheduler.Schedule(() =>
            {
                if (isForAppointment)
                {
                    relationship = kpiValueExecutor.GetKpiValuesPerActivity(sqlData.Sql,
                        ApplicationSessionContext.Instance.CurrentUser.BlUser,
                        game.ActiveFrom,
                        game.ActiveTill,
                        additionalDbParams);
                }
                else
                {
                    relationship = kpiValueExecutor.GetKpiValuesPerCustomer(sqlData.Sql,
                        ApplicationSessionContext.Instance.CurrentUser.BlUser,
                        game.ActiveFrom,
                        game.ActiveTill,
                        additionalDbParams);
                }
                
            });

            return relationship;

        }

        /// <summary>
        /// Runs the query for a raw value, loads the stored baseline, and on change saves the raw
        /// value and returns KpiValue plus the difference; an unchanged value returns null.
        /// </summary>
        private async Task<decimal?> CalculateNewKpiValue(GameKpi gameKpi, UserGame game, SqlData sqlData, string objectType, int? objectId)
        {
            var kpiValueExecutor = new KpiValueQueryExecutor();
            var additionalDbParams = new List<DbParameter>();
            foreach (var sqlParameter in sqlData.SqlParameters)
            {
                additionalDbParams.Add(sqlParameter.GetAsDbParameter());
            }

            // This is assigned inside the scheduled delegate and is valid only after the await.
            decimal rawValue = default(decimal);
            await CustomTaskScheduler.Schedule(() =>
            {
                // Single-object SQL also gets the object id and the calculator's thresholds JSON
                // and type, appended after the configured parameters; with no calculator, both
                // threshold values are null.
                if (sqlData.IsCalculatedForSingleObject)
                {
                    additionalDbParams.Add(new DbIntParameter("@objectId", objectId));
                    additionalDbParams.Add(new DbStringParameter("@thresholdsJson", gameKpi.GameKpiData.Calculator?.GetThresholdsAsJson(), true));
                    additionalDbParams.Add(new DbStringParameter("@thresholdsType", gameKpi.GameKpiData.Calculator?.ThresholdsType, true));
                }

                rawValue = kpiValueExecutor.GetKpiValue(sqlData.Sql,
                    ApplicationSessionContext.Instance.CurrentUser.BlUser,
                    game.ActiveFrom,
                    game.ActiveTill,
                    additionalDbParams);
            });
            
            decimal lastValue;
            // The baseline is read with the same key, per object or per KPI, that is used by the
            // save below; a missing stored value counts as 0.
            if (sqlData.IsCalculatedForSingleObject)
            {
                lastValue = (await _gamificationKpiLastValueRepository.LoadKpiValueForObjectAsync(gameKpi.Id, objectType, objectId)).GetValueOrDefault();
            }
            else
            {
                lastValue = (await _gamificationKpiLastValueRepository.LoadKpiValueAsync(gameKpi.Id)).GetValueOrDefault();
            }
            
            decimal? delta = null;
            // Example: last 5, raw 8, KpiValue 20 stores 8 and returns 23. On the first run, last
            // 0 and raw 8 give 28. An equal value saves nothing and yields null.
            if (lastValue != rawValue)
            {
                // save the changed raw value to DB for the next calculation cycle
                if (sqlData.IsCalculatedForSingleObject)
                {
                    await _gamificationKpiLastValueRepository.SaveKpiValueCacheAsync(gameKpi.Id, objectType, objectId.Value, rawValue);
                }
                else
                {
                    await _gamificationKpiLastValueRepository.SaveKpiValueCacheAsync(gameKpi.Id, rawValue);
                }
                
                var valueChange = rawValue - lastValue;
                delta = gameKpi.KpiValue + valueChange;
            }

            return delta;
        }

        /// <summary>
        /// Builds customer filter SQL for the KPI with "Customer.CUS_ID" as the customer column,
        /// loads the matching customers on the scheduler and wraps them for display.
        /// </summary>
        public async Task<CustomerListPresenter> GetCustomersInQuest(GameKpi gameKpi)
        {
            var filterParameters = new List<DbParameter>();
            var filterQuery = await GamificationManager.Instance.CustomerFilterProvider
                .GetFilterCustomersSqlAsync(gameKpi, GameContext.CreateGameContextForCustomerFilter("Customer.CUS_ID"), filterParameters);
            var filterBuilder = new CustomerCollectionFilterBuilder();
            // filterParameters is converted to an array only after the awaited provider call, so
            // it includes every parameter the provider added.
            filterBuilder.FilterCustomWhereCondition(filterQuery, filterParameters.ToArray());

            var customerCollection = new CustomerCollection();

            await CustomTaskScheduler.Schedule(() =>
            {
                customerCollection.LoadItems(filterBuilder);
            });

            return new CustomerListPresenter(customerCollection);
        }

        /// <summary>
        /// Deletes every stored baseline, so the next calculation treats each previous value as 0.
        /// </summary>
        internal async Task ClearLastValues()
        {
            await _gamificationKpiLastValueRepository.ClearTableAsync();
        }

        internal void Invalidate(bool fullInvalidate)
        {
            _sqlFactory.Invalidate(fullInvalidate);
        } 
    }
}
