/*
 * Returns the privacy policy page, described as HTML, from the Config row named "PrivacyPolicy". A
 * lazily created Instance is shared, and each read of PrivacyPolicyConfiguration queries the
 * database afresh.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Configurations
{
	/// <summary>
	/// PrivacyPolicyProvider is a class that provides page as an html string
	/// </summary>
	public class PrivacyPolicyProvider
    {
	    private const string PrivacyPolicyConfigurationName = "PrivacyPolicy";

	    private const string SelectStatement = @"
         SELECT Coalesce(Config.CFG_DATASD, Config.CFG_DATACD, Config.CFG_DATAVD) as Config
         FROM Config
         WHERE CFG_Name = @privacyPolicyConfigurationName limit 1";

	    private static PrivacyPolicyProvider _instance;

	    public static PrivacyPolicyProvider Instance
	    {
		    get
		    {
			    if (_instance == null)
			    {
				    _instance = new PrivacyPolicyProvider();
			    }
			    return _instance;
		    }
	    }

	    public string PrivacyPolicyConfiguration
	    {
		    get
		    {
			    // Coalesce returns CFG_DATASD when it is set, else CFG_DATACD, else CFG_DATAVD.
			    // The result is passed back exactly as the scalar query gives it.
			    var config = DatabaseContext.Current.Database.ExecuteScalar<string>(SelectStatement,
				    parameters: new DbParameter[]
				    {
						new DbStringParameter("privacyPolicyConfigurationName", PrivacyPolicyConfigurationName)
				    });

			    return config;
		    }
	    }
    }
}
