/*
 * Converts a SerializedStatisticsFilterValue to and from an XML string with XmlSerializer, so a
 * filter value can be kept as text and read back. Each call builds its own serializer for that
 * type.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Ixritec.ApplicationLayer.Statistics.Filters
{
    class StatisticsFilterValueSerializer
    {
        public string SerializeFilterValueToXml(SerializedStatisticsFilterValue value)
        {
            StringBuilder sb = new StringBuilder();
            TextWriter writer = new StringWriter(sb);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializedStatisticsFilterValue));
            serializer.Serialize(writer, value);
            // The StringWriter writes into sb, so the XML is available from the builder once
            // Serialize returns.
            return sb.ToString();
        }

        public SerializedStatisticsFilterValue DeserializeFilterValueFromXml(string xml)
        {
            TextReader reader = new StringReader(xml);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializedStatisticsFilterValue));
            // Deserialize returns object, hence the cast. XML that does not match the type makes
            // XmlSerializer throw InvalidOperationException.
            return (SerializedStatisticsFilterValue)serializer.Deserialize(reader);
        }
    }
}
