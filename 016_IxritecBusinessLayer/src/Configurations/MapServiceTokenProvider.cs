/*
 * Reads the map token from the Config table and returns it as a string. Callers share the lazily
 * created Instance. Each read of MapServiceTokenConfiguration sends SelectStatement through
 * DatabaseContext.Current, with the fixed name "MapToken" as its only parameter. Nothing is cached
 * in this class, so every read queries the database again.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Configurations
{
    /// <summary>
    ///     MapServiceTokenProvider is a class that provides map token as a string
    /// </summary>
    public class MapServiceTokenProvider
    {
        #region Constants

        private const string MapConifgurationName = "MapToken";

        /// <summary>
        /// Coalesce takes the first non-null of the three data columns: a row with CFG_DATASD null
        /// and CFG_DATACD set yields CFG_DATACD. limit 1 keeps at most one row.
        /// </summary>
        private const string SelectStatement = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as Config
         FROM Config
         WHERE CFG_Name = @mapConfigurationName limit 1";

        #endregion

        #region Fields

        private static MapServiceTokenProvider _instance;

        public static MapServiceTokenProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MapServiceTokenProvider();
                }
                return _instance;
            }
        }

        #endregion

        #region Public properties

        public string MapServiceTokenConfiguration
        {
            get
            {
                var config = DatabaseContext.Current.Database.ExecuteScalar<string>(SelectStatement,
                    parameters: new DbParameter[]
                    {
                        new DbStringParameter("mapConfigurationName", MapConifgurationName)
                    });

                return config;
            }
        }

        #endregion
    }
}
