/*
 * Reads the receivable flag entries from configuration XML. The flags node comes from the actual
 * document when selecting it there does not throw XmlDocumentException, and from the default
 * document otherwise. Under that node, BuiltInFlag children supply their Value attribute as the
 * Id, CustomFlag children supply their Id attribute, and children with any other Id are ignored. A
 * failure on one child is logged and only that entry is skipped. A failure outside the loop is
 * logged and returns the entries gathered so far, possibly none.
 */
using System;
using System.Collections.Generic;
using DalleZo.Core.Implementations.Logging;
using DalleZo.Core.Implementations.Xml;
using DalleZo.Core.Interfaces.Xml;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.Xml
{
    internal class XmlConfigurationParser
    {
        private readonly IXmlDocument _defaultXmlDocument;
        private readonly IXmlDocument _xmlDocument;

        internal XmlConfigurationParser(IXmlDocument xmlDocument, IXmlDocument defaultXmlDocument)
        {
            _defaultXmlDocument = defaultXmlDocument;
            _xmlDocument = xmlDocument;
        }

        /// <summary>
        /// Resolved from the session context on every access, not captured at construction.
        /// </summary>
        private Logger Logger
        {
            get { return ApplicationSessionContext.Instance.Logger; }
        }

        public List<ReceivableFlagXmlData> GetReceivableFlags()
        {
            var result = new List<ReceivableFlagXmlData>();
            try
            {
                IEnumerable<IXmlNodeElement> nodes = GetNodeListFromValidConfiguration(XmlConfigurationPaths.ReceivableFlagsPath);
                foreach (var node in nodes)
                {
                    try
                    {
                        // Compared case-sensitively with the element-kind constants; any other
                        // kind falls through and adds nothing.
                        if (node.Id.Equals(XmlConfigurationPaths.BuiltInFlag))
                        {
                            // Built-in entries take their Id from the Value attribute, while
                            // custom entries below take it from the Id attribute.
                            result.Add(
                                new ReceivableFlagXmlData(
                                    node.GetAtributeStringValue(XmlConfigurationAtributes.ValueString), node.GetAtributeStringValue(XmlConfigurationAtributes.ColorString),
                                    true));
                        }
                        else if (node.Id.Equals(XmlConfigurationPaths.CustomFlag))
                        {
                            result.Add(
                                new ReceivableFlagXmlData(
                                    node.GetAtributeStringValue(XmlConfigurationAtributes.IdString), node.GetAtributeStringValue(XmlConfigurationAtributes.ColorString),
                                    false));
                        }
                    }
                    catch (Exception e)
                    {
                        // Only this child is lost; the loop continues with the next one.
                        Logger.LogWarningAsync(e.ToString());
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when selecting the node list fails, for example in the default document
                // too.
                Logger.LogWarningAsync(e.ToString());
            }

            return result;
        }
        
        private IEnumerable<IXmlNodeElement> GetNodeListFromValidConfiguration(string pathToXmlNode)
        {
            IEnumerable<IXmlNodeElement> result;
            // The node is selected twice: once as a probe and once here to read its children.
            if (IsConfigurationValid(pathToXmlNode))
            {
                result = _xmlDocument.SelectSingleNode(pathToXmlNode).ChildNodes;
            }
            else
            {
                result = _defaultXmlDocument.SelectSingleNode(pathToXmlNode).ChildNodes;
            }

            return result;
        }

        /// <summary>
        /// Only XmlDocumentException marks the actual document as unusable; any other exception
        /// propagates to GetReceivableFlags.
        /// </summary>
        private bool IsConfigurationValid(string pathToXmlNode)
        {
            bool result = true;
            try
            {
                _xmlDocument.SelectSingleNode(pathToXmlNode);
            }
                
            catch (XmlDocumentException)
            {
                result = false;
            }

            return result;
        }
    }
}
