using System;

namespace DalleZo.Core.Implementations.NetworkCommunication
{
    /// <summary>
    /// A failed request. HttpStatusCode holds the server's status when a response came back, and
    /// is null when none did (no connection, timeout, ...).
    /// </summary>
    public class NetworkCommunicationException : Exception
    {
        public NetworkCommunicationException(Exception innerException, int? httpStatusCode = null, string responseMessage = null)
            : base(innerException?.Message, innerException)
        {
            HttpStatusCode = httpStatusCode;
            ResponseMessage = responseMessage;
        }

        public int? HttpStatusCode { get; private set; }

        public string ResponseMessage { get; private set; }
    }
}
