/*
 * Maps MonitoringDependencyDefinition values to their stored text and back through one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal class MonitoringDependencyDefinitionToDbValueConverter
    {
        private const string SameAsSource = "SameAsSource";
        private const string OppositeOfSource = "OppositeOfSource";

        private static readonly Dictionary<MonitoringDependencyDefinition, string> Items =
            new Dictionary<MonitoringDependencyDefinition, string>
            {
                { MonitoringDependencyDefinition.SameAsSource, SameAsSource},
                { MonitoringDependencyDefinition.OppositeOfSource, OppositeOfSource}
            };

        /// <summary>
        /// Throws KeyNotFoundException for a value missing from Items.
        /// </summary>
        internal string Convert(MonitoringDependencyDefinition dependencyDefinition)
        {
            return Items[dependencyDefinition];
        }

        internal MonitoringDependencyDefinition Convert(string status)
        {
            // Matching ignores case, so "sameassource" gives SameAsSource. Unmatched or null text
            // makes First throw InvalidOperationException.
            return Items.First(x => String.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
