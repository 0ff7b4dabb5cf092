/*
 * Loads the global configuration XML through the Config base and turns its three values into a
 * GlobalConfigData that callers can only read.
 */
using System.Threading.Tasks;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.IO;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Reads GlobalCfg.xml (root ConfigRoot) from the GlobalCfg folder.
    /// </summary>
    class GlobalConfig : Config
    {
        private const string GlobalConfigFileName = "GlobalCfg.xml";
        private const string RootElementName = "ConfigRoot/";
        private const string ServerBasePathElementName = "ServerBasePath";
        private const string DefaultLanguageElementName = "DefaultLanguage";
        private const string IsFederatedLoginOnElementName = "IsFederatedLoginOn";

        public GlobalConfig(IFolder globalConfigFolder) : base(globalConfigFolder, new XmlDocumentFactory(), GlobalConfigFileName) { }

        public async Task<GlobalConfigData> ReadAllData()
        {
            // The document is read once, and all three values are taken from that one read.
            var xmlDocument = await CreateXmlDocument();
            // bool.TryParse ignores case and surrounding white space, so "True" gives true, while
            // a null value or one such as "yes" or "1" leaves false.
            bool.TryParse(GetNodeValue(xmlDocument, RootElementName, IsFederatedLoginOnElementName), out bool isFederatedLoginOn);
            return new GlobalConfigData(
                GetNodeValue(xmlDocument, RootElementName, ServerBasePathElementName),
                GetNodeValue(xmlDocument, RootElementName, DefaultLanguageElementName),
                isFederatedLoginOn);
        }
    }

    /// <summary>
    /// Holds the values as read; both strings are whatever the configuration gives and are not
    /// checked here.
    /// </summary>
    public class GlobalConfigData
    {
        public GlobalConfigData(string serverBasePath, string defaultLanguage, bool isFederatedLoginOn)
        {
            ServerBasePath = serverBasePath;
            DefaultLanguage = defaultLanguage;
            IsFederatedLoginOn = isFederatedLoginOn;
        }

        public string ServerBasePath { get; private set; }

        public string DefaultLanguage { get; private set; }

        public bool IsFederatedLoginOn { get; private set; }
    }
}
