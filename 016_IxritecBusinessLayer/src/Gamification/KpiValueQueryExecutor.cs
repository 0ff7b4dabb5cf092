/*
 * Runs caller-supplied SQL against the current database to read KPI numbers for a user over a date
 * range. Value queries always bind userId, dateFrom and dateTill first and then append any extra
 * parameters. The single-value read takes the Value column of the top row, while the per-object
 * read builds a map from AppointmentId or CustomerId to Value. The two lookup methods run their
 * SQL as a scalar with only the parameters they are given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Gamification
{
    public class KpiValueQueryExecutor
    {
        /// <summary>
        /// The query must return a column named Value. A missing row or a null Value yields 0, so a
        /// real zero cannot be told apart from no data.
        /// </summary>
        public decimal GetKpiValue(string sql, User user, DateTime from, DateTime till, List<DbParameter> additionalDbParams = null)
        {
            Database db = DatabaseContext.Current.Database;

            List<DbParameter> parameters = new List<DbParameter>
            {
                { new DbIntParameter("userId", user.UserInternalId) },
                { new DbDateTimeParameter("dateFrom", from) },
                { new DbDateTimeParameter("dateTill", till) }
            };
            // Extra parameters are added after the three standard ones; a null or empty list
            // leaves only userId, dateFrom and dateTill.
            if (additionalDbParams != null && additionalDbParams.Any())
            {
                parameters.AddRange(additionalDbParams);
            }

            decimal kpi = default;
            using (DbDataReaderRow resultRow = db.ExecuteQueryTopOne(sql, false, parameters.ToArray()))
            {
                if (resultRow != null)
                {
                    kpi = resultRow.GetDecimalValue("Value") ?? default;
                }
            }

            return kpi;
        }

        public Dictionary<int, decimal> GetKpiValuesPerActivity(string sql, User user, DateTime from, DateTime till, List<DbParameter> additionalDbParams = null)
        {
            return GetKpiValuesPer(sql, user, from, till, true, additionalDbParams);
        }

        public Dictionary<int, decimal> GetKpiValuesPerCustomer(string sql, User user, DateTime from, DateTime till, List<DbParameter> additionalDbParams = null)
        {
            return GetKpiValuesPer(sql, user, from, till, false, additionalDbParams);
        }

        /// <summary>
        /// The parameters list must not be null, since ToArray is called on it directly.
        /// </summary>
        public int? GetKpiBelongsToContext(string sql, List<DbParameter> parameters)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(sql, false, parameters.ToArray());
        }

        public int? GetKpiBelongsToTempObject(string sql, List<DbParameter> parameters)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(sql, false, parameters.ToArray());
        }

        private Dictionary<int, decimal> GetKpiValuesPer(string sql, User user, DateTime from, DateTime till, bool isPerActivity, List<DbParameter> additionalDbParams = null)
        {
            Database db = DatabaseContext.Current.Database;

            List<DbParameter> parameters = new List<DbParameter>
            {
                { new DbIntParameter("userId", user.UserInternalId) },
                { new DbDateTimeParameter("dateFrom", from) },
                { new DbDateTimeParameter("dateTill", till) }
            };
            if (additionalDbParams != null && additionalDbParams.Any())
            {
                parameters.AddRange(additionalDbParams);
            }

            Dictionary<int, decimal> kpis = new Dictionary<int, decimal>();
            // For example, GetKpiValuesPerActivity passes true, so each row is keyed by its
            // AppointmentId; GetKpiValuesPerCustomer passes false and keys by CustomerId.
            string fieldName = isPerActivity ? "AppointmentId" : "CustomerId";

            using (DbDataReader resultReader = db.ExecuteQuery(sql, false, parameters.ToArray()))
            {
                foreach (DbDataReaderData resultData in resultReader)
                {
                    int? objectId = resultData.GetIntValue(fieldName);
                    decimal? value = resultData.GetDecimalValue("Value");
                    // Rows with a null id or a null Value are skipped rather than stored as zero.
                    if (value != null && objectId != null)
                    {
                        // Dictionary.Add throws on a repeated key, so the query must return each
                        // id at most once.
                        kpis.Add(objectId.Value, value.Value);
                    }
                }
            }

            return kpis;
        }
    }
}
