/*
 * Reads the "SalesFolder" value from the Config table as the first non-null of its three data
 * columns. The value is queried anew on each read of SalesFolderConfiguration through the lazily
 * created shared Instance.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Configurations
{
    public class SalesFolderProvider
    {
	    private const string SalesFolderConfigurationName = "SalesFolder";

		private const string SelectStatement = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as Config
         FROM Config
         WHERE CFG_Name = @salesFolderConfigurationName limit 1";

		private static SalesFolderProvider _instance;

		public static SalesFolderProvider Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new SalesFolderProvider();
				}
				return _instance;
			}
		}

		public string SalesFolderConfiguration
		{
			get
			{
				// The single string parameter fills the @salesFolderConfigurationName placeholder,
				// so the name is never spliced into the SQL text.
				var config = DatabaseContext.Current.Database.ExecuteScalar<string>(SelectStatement,
					parameters: new DbParameter[]
					{
						new DbStringParameter("salesFolderConfigurationName", SalesFolderConfigurationName)
					});

				return config;
			}
		}
	}
}
