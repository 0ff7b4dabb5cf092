/*
 * Base for settings kept as an XML file in a folder. A subclass supplies the folder, the file name
 * and an XML parser. It then uses CheckIfExists to test for the file, CreateXmlDocument to load
 * and parse it, and GetNodeValue to read one element's text. CreateXmlDocument needs the file to
 * exist, whereas GetNodeValue returns null when an element is missing or its query fails.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalleZo.Core.Interfaces.IO;
using DalleZo.Core.Interfaces.Xml;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
namespace Ixritec.ApplicationLayer.Core
{
    internal abstract class Config
    {
        private readonly IXmlDocumentFactory _xmlDocumentFactory;
        private readonly string _configFileName;
        private readonly IFolder _configFolder;

        public Config(IFolder configFolder, IXmlDocumentFactory xmlDocumentFactory, string configFileName)
        {
            _configFolder = configFolder;
            _xmlDocumentFactory = xmlDocumentFactory;
            _configFileName = configFileName;
        }
        protected IFolder ConfigFolder { get { return _configFolder; } }

        public async Task<bool> CheckIfExists()
        {
            var configFile = await _configFolder.TryGetFileAsync(_configFileName);
            return configFile != null;
        }

        /// <summary>
        /// Returns null when the element is absent or the query throws XmlDocumentException, so
        /// each caller must supply its own default.
        /// </summary>
        protected string GetNodeValue(IXmlDocument xmlDocument, string rootElementName, string nodeName)
        {
            var configNode = TryGetXmlNodeElement(xmlDocument, rootElementName, nodeName);
            string nodeValue = null;
            if (configNode != null)
            {
                nodeValue = configNode.InnerText;
            }
            return nodeValue;
        }

        /// <summary>
        /// Reads the whole file into one string before parsing; a missing file or a parse error
        /// propagates to the caller.
        /// </summary>
        protected async Task<IXmlDocument> CreateXmlDocument()
        {
            var configFile = await _configFolder.GetFileAsync(_configFileName);
            using (Stream stream = await configFile.OpenStreamForReadAsync())
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    return _xmlDocumentFactory.Create(reader.ReadToEnd());
                }
            }
        }

        /// <summary>
        /// The root name must end in a slash, because the two parts are joined directly:
        /// "ConfigRoot/" plus "LogLevel" gives the query "ConfigRoot/LogLevel". An
        /// XmlDocumentException from the query is swallowed and reported as null.
        /// </summary>
        private IXmlNodeElement TryGetXmlNodeElement(IXmlDocument xmlDocument, string rootElementName, string nodeName)
        {
            IXmlNodeElement configNode = null;

            try
            {
                configNode = xmlDocument.SelectSingleNode(string.Format("{0}{1}", rootElementName, nodeName));
            }
            catch (XmlDocumentException)
            {
            }

            return configNode;
        }
    }
}
