namespace DalleZo.AndroidServices.Core {
  using System;
  using System.IO;
  using System.Text;
  using System.Xml;
  using System.Runtime.Serialization;

  /// <summary>
  /// It performs the serialization and deserialization of objects.
  /// </summary>
  internal class DataSerializer {
    /// <summary>
    /// Serializable objects to a stream.
    /// </summary>
    /// <typeparam name="TObject">The type of the object for serialize.</typeparam>
    /// <param name="outputStream">Stream containing the serialized object.</param>
    /// <param name="objectToSerialize">The object for serialize into a stream.</param>
    internal void Serialize<TObject>(Stream outputStream, TObject objectToSerialize) {
      // The contract is built from the static type argument, so a derived instance passed as a
      // base type needs known types to be written.
      var serializer = new DataContractSerializer(typeof(TObject));
      // No XML declaration is written, so output can be embedded in a larger document or message.
      var settings = new XmlWriterSettings() {OmitXmlDeclaration = true};
      var writer = XmlWriter.Create(outputStream, settings);
      serializer.WriteObject(writer, objectToSerialize);
      // The writer is flushed but not disposed, leaving the caller's stream open for further use.
      writer.Flush();
    }

    /// <summary>
    /// Serializable objects to a string.
    /// </summary>
    /// <typeparam name="TObject">The type of the object for serialize.</typeparam>
    /// <param name="objectToSerialize">The object for serialize into a string.</param>
    internal string Serialize<TObject>(TObject objectToSerialize) {
      var serializer = new DataContractSerializer(typeof(TObject));
      var settings = new XmlWriterSettings() {OmitXmlDeclaration = true};
      var output = new StringBuilder();
      // Writing into a StringBuilder reports UTF-16 to the writer, another reason to omit the
      // declaration.
      var writer = XmlWriter.Create(output, settings);
      serializer.WriteObject(writer, objectToSerialize);
      // Without this flush the builder may still be missing buffered content when read.
      writer.Flush();
      return output.ToString();
    }

    /// <summary>
    /// Deserializes an object from a stream into an object.
    /// </summary>
    /// <typeparam name="TObject">The type of the target object.</typeparam>
    /// <param name="inputStream">A stream with an serialized object.</param>
    internal TObject Deserialize<TObject>(Stream inputStream) {
      // Reads from the stream's current position; the caller still owns and disposes the stream.
      return (TObject)new DataContractSerializer(typeof(TObject))
             .ReadObject(inputStream);
    }

    /// <summary>
    /// Deserializes a object from a string into an object.
    /// </summary>
    /// <typeparam name="TObject">The type of the target object.</typeparam>
    /// <param name="input">The string representing the object.</param>
    internal TObject Deserialize<TObject>(string input) {
      var serializer = new DataContractSerializer(typeof(TObject));
      // An empty or malformed string makes the read throw rather than return a default.
      using (var reader = XmlReader.Create(new StringReader(input))) {
        return (TObject)serializer.ReadObject(reader);
      }
    }
  }
}
