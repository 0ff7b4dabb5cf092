/*
 * Contract for building the begin-synchronization URI from a server address.
 */
namespace Ixritec.Sync.Client.Core.SynchronizationBeginning.UriCreating
{
    public interface IBeginSynchronizationUriCreator
    {
        string CreateUri(string serverUri);
    }
}
