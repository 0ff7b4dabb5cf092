/*
 * Collects the element and attribute names used in the sync data XML as shared constants.
 */
namespace Ixritec.Sync.DataCommon
{
    public class XmlStructure
    {
        /// <summary>
        /// Name of the root element; RootIdAttribute names its identifying attribute.
        /// </summary>
        public const string RootElement = "Data";
        public const string RootIdAttribute = "Id";

        public const string InsertUpdatesElement = "InsertUpdates";

        public const string InsertsElement = "Inserts";
        public const string UpdatesElement = "Updates";
        public const string DeletesElement = "Deletes";
        public const string TableElement = "Table";
        public const string RowElement = "Row";

        /// <summary>
        /// Attribute names matching the Schema, Name and SyncDefinition properties of SyncTable.
        /// </summary>
        public const string SchemaAttribute = "schema";
        public const string TableNameAttribute = "name";
        public const string SyncDefinitionAttribute = "syncDefinition";
    }
}
