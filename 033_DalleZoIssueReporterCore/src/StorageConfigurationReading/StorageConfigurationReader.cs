/*
 * Parses an XML configuration string and reads the text of its IssueReporterStorageType element
 * under the Configuration root. The text is returned unconverted for the caller to interpret.
 */
using DalleZo.Core.Interfaces.Xml;

namespace DalleZo.IssueReporter.Core.StorageConfigurationReading
{
    internal class StorageConfigurationReader
    {
        private const string StorageTypeElementPath = "/Configuration/IssueReporterStorageType";
        private readonly IXmlDocumentFactory _xmlDocumentFactory;

        internal StorageConfigurationReader(IXmlDocumentFactory xmlDocumentFactory)
        {
            _xmlDocumentFactory = xmlDocumentFactory;
        }

        /// <summary>
        /// Each call parses the whole string again, and nothing is cached between calls.
        /// </summary>
        internal string ReadStorageRawType(string xmlConfiguration)
        {
            var xmlDocument = _xmlDocumentFactory.Create(xmlConfiguration);
            return xmlDocument.SelectSingleNode(StorageTypeElementPath).InnerText;
        }
    }
}
