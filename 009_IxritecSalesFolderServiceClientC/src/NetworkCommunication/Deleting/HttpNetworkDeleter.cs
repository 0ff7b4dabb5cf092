/*
 * Sends a delete request as a form-encoded POST of the file name to a fixed address and reports
 * success as a bool.
 */
using DalleZo.Core.Interfaces.NetworkCommunication;

namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Deleting
{
    public class HttpNetworkDeleter : INetworkDeleter
    {
        string _address;
        INetworkClient _networkClient;

        public HttpNetworkDeleter(
            INetworkClient networkClient,
            string address)
        {
            _networkClient = networkClient;
            _address = address;
        }
        
        public bool Delete(string fileName)
        {
            try
            {
                var content = new NetworkClientStringContent(fileName)
                {
                    ContentType = "application/x-www-form-urlencoded"
                };

                using var result = _networkClient.PostAsync(_address, content).Result;
                result.EnsureSuccessStatusCode();
            }
            catch
            {
                // Any exception from building, sending or checking the request becomes false.
                return false;
            }
            finally
            {
                // The client is disposed after the single request either way, so an instance
                // serves one Delete call.
                _networkClient.Dispose();
            }

            return true;
        }
    }
}
