/*
 * Parses an XML text whose root is MonitoringAnswerIds and gathers the integer values of its Id
 * children into a list. The reader is built and the root element is fetched once in the
 * constructor, so malformed input fails at construction rather than later.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace AndroidRallatoService.Monitorings
{
    internal class MonitoringAnswerIdsXml
    {
        private const string ElementMonitoringAnswerId = "Id";
        private const string ElementMonitoringAnswerIds = "MonitoringAnswerIds";
        
        private readonly XmlReader _xmlReader;
        private readonly System.Xml.Linq.XElement _mainElement;
        
        internal MonitoringAnswerIdsXml(string xmlText)
        {
            _xmlReader = new XmlReader(xmlText, ElementMonitoringAnswerIds);
            _mainElement = _xmlReader.GetMainElement();
        }

        /// <summary>
        /// Keeps document order. An Id element whose value gives no integer is skipped, so empty or
        /// bad entries give a shorter list, not an error.
        /// </summary>
        internal List<int> GetMonitoringAnswerIdList()
        {
            var monitoringAnswerIdList = new List<int>();
            
            var monitoringAnswerIds = _xmlReader.GetElements(_mainElement, ElementMonitoringAnswerId);
            monitoringAnswerIds.ToList().ForEach(monitoringAnswerId =>
            {
                var monitoringAnswerIdValue = _xmlReader.GetElementIntValue(monitoringAnswerId);
                if (monitoringAnswerIdValue.HasValue)
                    monitoringAnswerIdList.Add(monitoringAnswerIdValue.Value);
            });

            return monitoringAnswerIdList;
        }
    }
}
