/*
 * Translates MonitoringAvailableAt values to and from the strings stored in the database, using a
 * single dictionary for both directions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal class MonitoringAvailableAtToDbValueConverter
    {
        private const string Visit = "Visit";
        private const string DrivenByTask = "DrivenByTask";

        private static readonly Dictionary<MonitoringAvailableAt, string> Items =
            new Dictionary<MonitoringAvailableAt, string>
            {
                {MonitoringAvailableAt.Visit, Visit},
                {MonitoringAvailableAt.DrivenByTask, DrivenByTask},
            };

        /// <summary>
        /// An enum value missing from Items throws KeyNotFoundException.
        /// </summary>
        internal static string GetDbIdentifier(MonitoringAvailableAt type)
        {
            return Items[type];
        }

        /// <summary>
        /// Matching ignores case, so "visit" gives Visit; a string with no match, including null,
        /// makes First throw InvalidOperationException.
        /// </summary>
        internal static MonitoringAvailableAt Convert(string type)
        {
            return Items.First(x => string.Compare(type, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
