/*
 * Turns a SerializedCustomerFilterValue into an XML string with XmlSerializer and reads it back,
 * so filter settings can be kept as text.
 */
namespace Ixritec.ApplicationLayer.Customers.Filters
{
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    internal class CustomerFilterValueSerializer
    {
        public string SerializeFilterValueToXml(SerializedCustomerFilterValue value)
        {
            StringBuilder stringBuilder = new StringBuilder();
            TextWriter textWriter = new StringWriter(stringBuilder);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializedCustomerFilterValue));
            serializer.Serialize(textWriter, value);
            // The StringWriter writes into stringBuilder, so once Serialize returns its content is
            // the whole XML document.
            return stringBuilder.ToString();
        }

        public SerializedCustomerFilterValue DeserializeFilterValueFromXml(string xml)
        {
            TextReader textReader = new StringReader(xml);
            XmlSerializer serializer = new XmlSerializer(typeof(SerializedCustomerFilterValue));

            // The cast holds because the serializer is built for this type; malformed XML makes
            // Deserialize throw InvalidOperationException.
            return (SerializedCustomerFilterValue)serializer.Deserialize(textReader);
        }
    }
}
