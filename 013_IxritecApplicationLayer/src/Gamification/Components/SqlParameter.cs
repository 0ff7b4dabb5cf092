/*
 * Describes a named KPI query parameter from configuration and converts its text value into the
 * matching DbParameter type before the query runs.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Config;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.ApplicationLayer.Gamification.Components
{
    class SqlParameter
    {
        internal string Name { get; }
        internal string Value { get; }
        internal JRaw Json { get; }
        internal SqlParameterType SqlParameterType { get; }

        internal SqlParameter(string name, string value, JRaw json, SqlParameterType sqlParameterType)
        {
            Name = name;
            Value = value;
            Json = json;
            SqlParameterType = sqlParameterType;
        }

        /// <summary>
        /// Numeric and date values are parsed with the current culture. A value that cannot be
        /// parsed becomes a null-valued parameter and does not throw. Decimal is sent as a double,
        /// Date and DateTime share one case, Json is sent as a serialized string, and a type not
        /// handled here returns null.
        /// </summary>
        internal DbParameter GetAsDbParameter()
        {
            DbParameter p = null;
            switch (SqlParameterType)
            {
                case SqlParameterType.Integer:
                    p = new DbIntParameter(Name, int.TryParse(Value, out var i) ? i : (int?)null);
                    break;
                case SqlParameterType.Decimal:
                    p = new DbDoubleParameter(Name, double.TryParse(Value, out var d) ? d : (double?)null);
                    break;
                case SqlParameterType.Date:
                case SqlParameterType.DateTime:
                    p = new DbDateTimeParameter(Name, DateTime.TryParse(Value, out var dt) ? dt : (DateTime?)null);
                    break;
                case SqlParameterType.String:
                    p = new DbStringParameter(Name, Value, true);
                    break;
                case SqlParameterType.Json:
                    p = new DbStringParameter(Name, JsonConvert.SerializeObject(Json), true);
                    break;
            }

            return p;
        }
    }
}
