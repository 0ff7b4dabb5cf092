/*
 * Plain user name and password pair passed to INetworkClientFactory.Create.
 */
namespace DalleZo.Core.Interfaces.NetworkCommunication
{
    public class ServerCredential
    {
        public string Password { get; set; }
        public string UserName { get; set; }
    }
}
