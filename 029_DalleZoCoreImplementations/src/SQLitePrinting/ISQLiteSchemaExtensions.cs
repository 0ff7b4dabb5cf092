namespace DalleZo.Core.Implementations.SQLitePrinting
{
    /// <summary>
    /// This interface can be retrieved from a SqliteConnectionStringBuilder.SqliteSchemaExtensions property, to control SQLite embedded schema features.
    /// </summary>
    internal interface ISQLiteSchemaExtensions
    {
        /// <summary>
        /// If implemented, will be called to allow an implementor to create temporary tables or otherwise affect schema.
        /// </summary>
        /// <param name="cnn">The Sqlite DB connection to affect</param>
        void BuildTempSchema(SqliteConnection cnn);
    }
}
