/*
 * Contract for deleting a named file with prepared network parameters.
 */
using Ixritec.SalesFolderService.Client.Core.NetworkCommunication.Params;

namespace Ixritec.SalesFolderService.Client.Core.Deleting
{
    public interface IDeleter
    {
        bool Delete(NetworkParams networkParams, string fileName);
    }
}
