/*
 * Base request content holding mutable content type, disposition type and disposition name
 * strings.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public class NetworkClientContent
    {
        public string ContentType { get; set; }
        public string ContentDispositionType { get; set; }
        public string ContentDispositionName { get; set; }
    }
}
