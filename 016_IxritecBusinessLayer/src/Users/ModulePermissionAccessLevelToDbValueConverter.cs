/*
 * Maps the module access level enum to the text stored in SRP_AccessLevel and back, using one
 * static two-entry table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Users
{
    internal class ModulePermissionAccessLevelToDbValueConverter
    {
        private const string Allow = "Allow";
        private const string Deny = "Deny";

        private static readonly Dictionary<ModulePermissionAccessLevel, string> Items = new Dictionary<ModulePermissionAccessLevel, string>
        {
             { ModulePermissionAccessLevel.Allow, Allow },
             { ModulePermissionAccessLevel.Deny, Deny }
        };

        internal string Convert(ModulePermissionAccessLevel accessLevel)
        {
            // An enum value missing from the table throws KeyNotFoundException from the dictionary
            // indexer.
            return Items[accessLevel];
        }

        internal ModulePermissionAccessLevel Convert(string accessLevel)
        {
            // The match ignores case, so "allow", "Allow" and "ALLOW" all give Allow. Any other
            // text, including null, matches no entry, and First throws InvalidOperationException.
            return Items.First(x => String.Compare(accessLevel, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
