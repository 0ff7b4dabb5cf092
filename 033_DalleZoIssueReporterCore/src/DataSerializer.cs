/*
 * Converts objects to and from XML with DataContractSerializer and leaves out the XML declaration
 * on output. One overload writes into a stream the caller owns and the other into a StringBuilder.
 * Both flush, so all output is written before they return. IssueReporter uses the string form for
 * the settings text it encrypts and the stream form to read backend responses.
 */
namespace DalleZo.IssueReporter.Core
{
	using System.IO;
	using System.Runtime.Serialization;
	using System.Text;
	using System.Xml;

	internal class DataSerializer
	{
		internal void Serialize<TObject>(Stream outputStream, TObject objectToSerialize)
		{
			var dcs = new DataContractSerializer(typeof(TObject));

			var xmlWriterSettings = new XmlWriterSettings
			{
				OmitXmlDeclaration = true,
			};
			var xw = XmlWriter.Create(outputStream, xmlWriterSettings);
			dcs.WriteObject(xw, objectToSerialize);
			xw.Flush();
		}

		internal string Serialize<TObject>(TObject objectToSerialize)
		{
			var dcs = new DataContractSerializer(typeof(TObject));

			var xmlWriterSettings = new XmlWriterSettings
			{
				OmitXmlDeclaration = true
			};
			var output = new StringBuilder();
			var xw = XmlWriter.Create(output, xmlWriterSettings);
			dcs.WriteObject(xw, objectToSerialize);
			xw.Flush();

			return output.ToString();
		}

		internal TObject Deserialize<TObject>(Stream inputStream)
		{
			var dcs = new DataContractSerializer(typeof(TObject));
			return (TObject)dcs.ReadObject(inputStream);
		}

		internal TObject Deserialize<TObject>(string input)
		{
			var dcs = new DataContractSerializer(typeof(TObject));
			TObject str;
			using (var xw = XmlReader.Create(new StringReader(input)))
			{
				str = (TObject)dcs.ReadObject(xw);
			}
			return str;
		}
	}
}
