/*
 * Contract for deleting a named file over the network, returning a bool result.
 */
namespace Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Deleting
{
    public interface INetworkDeleter
    {
        bool Delete(string fileName);
    }
}
