/*
 * Pairs the default sync definition's stored versions with those of the custom definitions.
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading.UpgradeDbDataGetting
{
    using System.Collections.Generic;

    using Ixritec.Sync.Contract;

    public class UpgradeDbData
    {
        #region Properties

        public UpgradeDefinition DefaultUpgradeDefinition { get; set; }

        public IEnumerable<UpgradeDefinition> CustomUpgradeDefinitions { get; set; }

        #endregion Properties
    }
}
