/*
 * Looks up label text for an integer key in the Codelist table. Each result is kept in a
 * dictionary shared by all loader instances, so a key hits the database once until ClearLabels
 * empties that dictionary.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure
{
    internal class CustomFieldLabelLoader
    {
        /// <summary>
        /// Static, so every loader instance shares it. A key whose query yields null is cached as
        /// null and is not queried again.
        /// </summary>
        private static readonly Dictionary<int, string> _labelsCache = new Dictionary<int, string>();

        private const string LabelStatement = @"
         SELECT CL_TPARAM AS Label
         FROM Codelist
         WHERE CL_ID = 1
           and CL_KEY = @LabelInternalId";

        public string Load(int labelInternalId)
        {
            if (!_labelsCache.ContainsKey(labelInternalId))
            {
                _labelsCache.Add(labelInternalId, DatabaseContext.Current.Database.ExecuteScalar<string>(LabelStatement, true, new DbIntParameter("LabelInternalId", labelInternalId)));
            }

            return _labelsCache[labelInternalId];
        }

        /// <summary>
        /// Empties the shared cache for all instances, so the next Load of any key queries the
        /// database again.
        /// </summary>
        internal static void ClearLabels()
        {
            _labelsCache.Clear();
        }
    }
}
