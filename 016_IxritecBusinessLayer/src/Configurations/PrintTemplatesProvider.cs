/*
 * Fetches the print template configuration, described as XML, from the Config row named
 * "PrintTemplates". Callers go through the lazily created Instance. Each read of
 * PrintTemplatesConfiguration runs the query again through DatabaseContext.Current, and nothing is
 * cached between reads.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Configurations
{
    /// <summary>
    ///     PrintTemplatesProvider is a class that provides print templates configurations as an xml string
    /// </summary>
    public class PrintTemplatesProvider
    {
        #region Constants

        /// <summary>
        /// Internal string constants that other types in the assembly can see; nothing in this
        /// class reads them.
        /// </summary>
        internal const string PrintoutNameElementName = "PrintoutName";
        internal const string MacrosElementName = "Macros";
        internal const string MacroElementName = "Macro";
        internal const string MacroTypeAttributeName = "Type";

        private const string PrintTemplatesConfigurationName = "PrintTemplates";

        private const string SelectStatement = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as Config
         FROM Config
         WHERE CFG_Name = @printTemplatesConfigurationName limit 1";

        #endregion

        #region Fields

        private static PrintTemplatesProvider _instance;

        public static PrintTemplatesProvider Instance
        {
            get
            {
                // The provider is built on the first read of Instance, and that same object is
                // returned on every later read.
                if (_instance == null)
                {
                    _instance = new PrintTemplatesProvider();
                }
                return _instance;
            }
        }

        #endregion

        #region Public properties

        public string PrintTemplatesConfiguration
        {
            get
            {
                // The parameter name is the @printTemplatesConfigurationName placeholder without
                // its prefix, so the configuration name is bound as a value and not spliced into
                // the SQL text.
                var config = DatabaseContext.Current.Database.ExecuteScalar<string>(SelectStatement,
                    parameters: new DbParameter[]
                    {
                        new DbStringParameter("printTemplatesConfigurationName", PrintTemplatesConfigurationName)
                    });

                return config;
            }
        }

        #endregion
    }
}
