/*
 * Reads service tokens, map keys and print-template scripts from XML configuration strings held by
 * provider singletons, and builds the privacy policy and forgot-password links. Each lookup
 * fetches its configuration string through CustomTaskScheduler.Schedule, parses it with the XML
 * document factory and reads one element. A missing configuration, a missing element or any parse
 * or query exception yields null instead of an error. The privacy link falls back to a built-in
 * address, and the forgot-password link is built from the session's server base path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Configurations;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Xml;

namespace Ixritec.ApplicationLayer.Core
{
    public class GlobalApplicationConfiguration
    {
        private const string BingMapsTokenElementPath = "/Configuration/BingMapToken";
        private const string GoogleMapsApiKeyTokenElementPath = "/Configuration/GoogleMapsApiKey";
        private const string RouteOptimizationTypeElementPath = "/Configuration/RouteOptimizationType";
        private const string RouteOptimizationTypeBing = "Bing";
        private const string RouteOptimizationTypeGoogle = "Google";
        private const string JavaScriptTokenElementPath = "/Configuration/JavaScripts/JavaScript";
        private const string PrivacyPolicyUrl = "https://www.vendor.example/privacy-policy/embed";
        private const string ForgotPasswordUrlPattern = "{0}/WebConsole/Ignition/ForgotPassword";

        private readonly IXmlDocumentFactory _xmlDocumentFactory;

        /// <summary>
        /// Public callers get the default XmlDocumentFactory; the internal constructor lets a
        /// different factory be passed in.
        /// </summary>
        public GlobalApplicationConfiguration() : this(new XmlDocumentFactory())
        {
            //default constructor
        }

        internal GlobalApplicationConfiguration(IXmlDocumentFactory xmlDocumentFactory)
        {
            _xmlDocumentFactory = xmlDocumentFactory;
        }

        public async Task<string> GetMapKeyFromConfigAsync()
        {
            return await GetTokenFromConfigAsync(BingMapsTokenElementPath);
        }

        /// <summary>
        /// Blocks the calling thread until the configuration has been read, because it waits on the
        /// scheduled task synchronously.
        /// </summary>
        public string GetJavaScriptFromConfig(string id)
        {
            return GetJavaScriptFromConfig(JavaScriptTokenElementPath, id);
        }

        public async Task<string> GetPrivacyPolicyLinkFromConfigAsync()
        {
            var webLink = PrivacyPolicyUrl;

            // The stored link is consulted only after the application layer has started. Before
            // that, or when the stored link is null or empty, the built-in address is returned.
            if (ApplicationLayerState.IsStarted)
            {
                var privacyPolicyConfiguration = new PrivacyPolicyConfiguration();
                var link = await privacyPolicyConfiguration.GetUrlLinkAsync();
                if (!string.IsNullOrEmpty(link))
                {
                    webLink = link;
                }
            }

            return webLink;
        }

        public string ForgotPasswordLink
        {
            get
            {
                // Trailing slashes are trimmed so the pattern does not produce a double slash:
                // "host/app/" gives "host/app/WebConsole/Ignition/ForgotPassword".
                var path = ApplicationSessionContext.Instance.ServerBasePath;
                return string.Format(ForgotPasswordUrlPattern, path.TrimEnd('/'));
            }
        }

        internal async Task<string> GetDirectionsTokenFromConfigAsync()
        {
            string token;
            // The RouteOptimizationType element selects which key to return. The match is exact
            // and case-sensitive, so "bing" or a missing element falls to the default and gives
            // null. Each branch fetches and parses the configuration again.
            switch (await GetTokenFromConfigAsync(RouteOptimizationTypeElementPath))
            {
                case RouteOptimizationTypeBing:
                    token = await GetTokenFromConfigAsync(BingMapsTokenElementPath);
                    break;
                case RouteOptimizationTypeGoogle:
                    token = await GetTokenFromConfigAsync(GoogleMapsApiKeyTokenElementPath);
                    break;
                default:
                    token = null;
                    break;
            }
            return token;
        }

        private async Task<string> GetTokenFromConfigAsync(string pathToElementWithToken)
        {
             string res = null;
            string config = null;
            // The provider property is read inside the scheduled delegate and assigned to the
            // captured local, which is checked only after the await completes.
            await CustomTaskScheduler.Schedule(() => config = ApplicationSessionContext.Instance.ConfigurationProvider.MapServiceTokenConfiguration);
            if (config != null)
            {
                try
                {
                    res = ReadElement(config, pathToElementWithToken);

                }
                catch (Exception)
                {
                    res = null;
                }
            }

            return res;
        }

        private async Task<string> GetWebLinkFromConfigAsync(string pathToElementWithToken)
        {
            string res = null;
            string config = null;
            await CustomTaskScheduler.Schedule(() => config = WebLinksProvider.Instance.WebLinksConfiguration);
            if (config != null)
            {
                try
                {
                    res = ReadElement(config, pathToElementWithToken);

                }
                catch (Exception)
                {
                    res = null;
                }
            }

            return res;
        }

        private string ReadElement(string config, string elementPath)
        {
            string res = null;

            IXmlDocument configDocument = _xmlDocumentFactory.Create(config);
            IXmlNodeElement element = configDocument.SelectSingleNode(elementPath);
            // SelectSingleNode returns the first matching element, and that element's InnerText is
            // the result.
            if (element != null)
            {
                res = element.InnerText;
            }

            return res;
        }

        private string ReadElement(string config, string elementPath, string attribute, string attributeValue)
        {
            string res = null;

            IXmlDocument configDocument = _xmlDocumentFactory.Create(config);

            IXmlNodeList jsTokens = configDocument.SelectNodes(elementPath);
            if (jsTokens != null)
            {
                // Single needs exactly one element whose attribute equals the value under
                // string.CompareTo, which compares by culture. Zero or several matches make Single
                // throw, and GetJavaScriptFromConfig catches that and returns null.
                var myElement = jsTokens.Single(x => x.GetAtributeStringValue(attribute).CompareTo(attributeValue) == 0);


                if (myElement != null)
                {

                    res = myElement.InnerText;
                }

            }
            return res;
        }

        private string GetJavaScriptFromConfig(string pathToElement, string id)
        {
            string res = null;
            string config = null;
            CustomTaskScheduler.Schedule(() => config = PrintTemplatesProvider.Instance.PrintTemplatesConfiguration).GetAwaiter().GetResult();
            if (config != null)
            {
                try
                {
                    // Selects the script element whose "Id" attribute matches id; for example, id
                    // "header" picks the JavaScript element with Id="header".
                    res = ReadElement(config, pathToElement, "Id", id);
                }
                catch (Exception)
                {
                    res = null;
                }
            }

            return res;
        }
    }
}
