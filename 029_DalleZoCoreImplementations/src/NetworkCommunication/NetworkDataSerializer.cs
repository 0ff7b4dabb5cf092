using System.IO;
using System.Runtime.Serialization;

namespace DalleZo.Core.Implementations.NetworkCommunication
{
    /// <summary>
    /// DataContract XML for the server contracts. Serialize leaves the stream open with its
    /// position at the end of the written data.
    /// </summary>
    public class NetworkDataSerializer
    {
        public void Serialize<T>(Stream stream, T data)
        {
            new DataContractSerializer(typeof(T)).WriteObject(stream, data);
        }

        public T Deserialize<T>(Stream stream)
        {
            return (T)new DataContractSerializer(typeof(T)).ReadObject(stream);
        }
    }
}
