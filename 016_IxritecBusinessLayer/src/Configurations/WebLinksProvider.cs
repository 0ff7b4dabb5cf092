/*
 * Supplies the web links configuration, described as JSON, as a raw string from the Config row
 * named "WebLinks". Instance creates one provider on first use and returns it afterwards. Each
 * read of WebLinksConfiguration runs SelectStatement again through DatabaseContext.Current, and
 * nothing is cached in this class.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Configurations
{
    /// <summary>
    ///     WebLinksProvider is a class that provides web links configurations as an json string
    /// </summary>
    public class WebLinksProvider
    {
        #region Constants

        private const string WebLinksConfigurationName = "WebLinks";

        /// <summary>
        /// limit 1 caps the result at one row. Coalesce picks CFG_DATASD, then CFG_DATACD, then
        /// CFG_DATAVD, whichever is first non-null.
        /// </summary>
        private const string SelectStatement = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as Config
         FROM Config
         WHERE CFG_Name = @webLinksConfigurationName limit 1";

        #endregion

        #region Fields

        private static WebLinksProvider _instance;

        public static WebLinksProvider Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WebLinksProvider();
                }
                return _instance;
            }
        }

        #endregion

        #region Public properties

        public string WebLinksConfiguration
        {
            get
            {
                var config = DatabaseContext.Current.Database.ExecuteScalar<string>(SelectStatement,
                    parameters: new DbParameter[]
                    {
                        new DbStringParameter("webLinksConfigurationName", WebLinksConfigurationName)
                    });

                return config;
            }
        }

        #endregion
    }
}
