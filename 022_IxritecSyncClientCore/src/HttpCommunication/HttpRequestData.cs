/*
 * Describes one HTTP target: the address plus the server credential and client certificate used to
 * reach it. SynchronizationInitiator and SynchronizationEnder build one of these per call and hand
 * it to the communication layer. Two instances are equal when all three values match.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.Sync.Client.Core.HttpCommunication
{
    public class HttpRequestData
    {
        public HttpRequestData(string address, ServerCredential serverCredential, ClientCertificate certificate)
        {
            Address = address;
            ServerCredential = serverCredential;
            Certificate = certificate;
        }

        public string Address { get; private set; }
        public ServerCredential ServerCredential { get; private set; }
        public ClientCertificate Certificate { get; private set; }

        public override bool Equals(object obj)
        {
            bool results = false;

            var httpChannelData = obj as HttpRequestData;
            if (httpChannelData != null)
            {
                // Certificate and ServerCredential are compared with ==, which compares references
                // unless their types define that operator.
                results = httpChannelData.Address == Address &&
                    httpChannelData.Certificate == Certificate &&
                    httpChannelData.ServerCredential == ServerCredential;
            }

            return results;
        }
    }
}
