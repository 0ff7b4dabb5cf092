/*
 * Looks up a language's number-to-text script in an XML configuration stored in a SQLite database.
 * The first lookup runs the query through the adapter, parses the first column of the first row as
 * XML and keeps the document. Lookups search that document for a JavaScript element whose Id is
 * NumberToText_ followed by the language, and return its text or null.
 */
using System;
using System.Linq;
using Ixritec.JavaScriptInterpreter;
using DalleZo.AndroidServices.Core;
using DalleZo.Core.Implementations.SQLitePrinting;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;


namespace IntermecPrintingApp.Utils
{
    public class NumberTranslatorProvider
    {
        const string JAVASCRIPT_ELEMENT_PATH = "/Configuration/JavaScripts/JavaScript";
        const string ATTRIBUTE_ID = "Id";
        /// <summary>
        /// Id prefix: language "en" is looked up as "NumberToText_en".
        /// </summary>
        const string ID = "NumberToText_";

        SqliteDataAdapter _adapter;
        string _connectionString;
        string _query;
        readonly AndroidLogger _logger;
        /// <summary>
        /// Besides holding the query result, a non-null dataset marks the configuration as already
        /// loaded.
        /// </summary>
        System.Data.DataSet _dataset;
        IXmlDocument _xmlDocument;

        public NumberTranslatorProvider(SqliteDataAdapter adapter, string connectionString, string query, AndroidLogger logger)
        {
            _logger = logger;
            _adapter = adapter;
            _connectionString = connectionString;
            _query = query;
        }

        public string LoadJavascriptForLanguage(string language)
        {
            var id = ID + language;
            string result = null;

            // The check is on _dataset, not on _xmlDocument. Once a load has been attempted, later
            // calls do not reload, even if parsing failed and _xmlDocument stayed null, so those
            // calls return null.
            if (_dataset == null)
            {
                _xmlDocument = GetScriptsFromDbs();
            } 

            if (_xmlDocument != null)
            {
                // SingleOrDefault yields null when no script has the requested Id and throws when
                // more than one does.
                IXmlNodeElement xmlNode = _xmlDocument.SelectNodes(JAVASCRIPT_ELEMENT_PATH).SingleOrDefault(x => x.GetAtributeStringValue(ATTRIBUTE_ID).CompareTo(id) == 0);
                if (xmlNode != null)
                {
                    result = xmlNode.InnerText;
                }
            }

            return result;
        }

        IXmlDocument GetScriptsFromDbs()
        {
            IXmlDocument result = null;

            using (SqliteConnection conn = new SqliteConnection(_connectionString))
            {
                // The dataset is assigned before the query runs, so even a Fill that throws leaves
                // it set for later calls.
                _dataset = new System.Data.DataSet();
                _adapter.SelectCommand = new SqliteCommand(_query, conn);
                _adapter.Fill(_dataset);

                try
                {
                    // An empty result set or text that is not XML throws here; it is logged and
                    // the method returns null. Errors from Fill itself are outside this try and
                    // propagate.
                    var outerXml = _dataset.Tables[0].Rows[0][0].ToString();
                    result = new XmlDocumentFactory().Create(outerXml);
                }
                catch (Exception e)
                {
                    _logger.LogError(e.ToString());
                }
            }

                return result;
        }

    }
}
