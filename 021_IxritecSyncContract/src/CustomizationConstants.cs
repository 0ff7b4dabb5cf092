/*
 * Holds the key and the separator for a semicolon-separated list of custom sync definitions.
 */
namespace Ixritec.Sync.Contract
{
    public class CustomizationConstants
    {
        public const string CustomSyncDefinitionsKey = "CustomSyncDefinitions";
        public const char CustomSyncDefinitionsSeparator = ';';
    }
}
