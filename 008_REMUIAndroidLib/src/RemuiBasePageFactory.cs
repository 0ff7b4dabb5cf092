/*
 * Creates the page object for a web view by wrapping the caller's parameter dictionary in a
 * WebViewActivityProvider. It removes any "Context" entry from the dictionary, or creates an empty
 * one if none was given. It then adds the default entries: view type, authentication type, device
 * type and folder paths. The provider holds a reference to the same dictionary, so these changes
 * are what it ends up exposing. All folder paths are built under an "OCB" folder in the app's
 * external files directory.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using REMUI.Common.Infrastructure.Web.Data;
using REMUI.Common.Pages;
using Ixritec.ApplicationLayer.Android.Android;
using Xamarin.Essentials;

namespace REMUI.Android.Lib
{
    internal class RemuiBasePageFactory : IRemuiBasePageFactory
    {
        private const string GlobalConfigFolderName = "GlobalCfg";
        private const string ImageAndDocumentsFolderName = "ImagesAndDocuments";
        private const string DatabaseFolderName = "Database";
        private const string DatabaseName = "client.db";

        public Task<IRemuiBasePage> GetWebPageAsync(ViewType viewType, Dictionary<string, object> parameters)
        {
            WebViewActivityProvider webView = new WebViewActivityProvider();
            // The same dictionary reference is assigned, so the later removal and additions are
            // visible through the provider.
            webView.Parameters = parameters;

            if (parameters != null && parameters.ContainsKey("Context"))
            {
                parameters?.Remove("Context");
            }

            if (parameters == null)
            {
                // A fresh dictionary here is also assigned to the provider, so with null input the
                // defaults still reach the provider's Parameters.
                parameters = new Dictionary<string, object>();
                webView.Parameters = parameters;
            }

            // Dictionary.Add throws ArgumentException if the caller already supplied any of these
            // keys, such as ViewType or DatabasePath.
            AddDefaultParameters(viewType, parameters);

            return Task.FromResult((IRemuiBasePage)webView);
        }

        private void AddDefaultParameters(ViewType viewType, Dictionary<string, object> parameters)
        {
            // With an external files directory E, the paths become E/OCB/GlobalCfg,
            // E/OCB/ImagesAndDocuments and E/OCB/Database/client.db.
            string commonFolder = Path.Combine(Application.Context.GetExternalFilesDir(null).AbsolutePath, "OCB");

            string globalCfgFolderPath = Path.Combine(commonFolder, GlobalConfigFolderName);
            
            parameters.Add("ViewType", viewType.ToString());
            parameters.Add("AuthenticationType", AndroidAuthenticationType.OneCodebase.ToString());
            parameters.Add("GlobalConfigRootFolderPath", globalCfgFolderPath);
            parameters.Add("ImagesAndDocumentsFolderPath", Path.Combine(commonFolder, ImageAndDocumentsFolderName));
            parameters.Add("TokenData", null);
            // Any idiom other than Phone, including Unknown, is reported as "Tablet".
            parameters.Add("DeviceType", DeviceInfo.Idiom == DeviceIdiom.Phone ? "Phone" : "Tablet");
            parameters.Add("DatabasePath", Path.Combine(commonFolder, DatabaseFolderName, DatabaseName));
        }
    }
}
