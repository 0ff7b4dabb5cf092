namespace Ixritec.Sync.Client.Core.SynchronizationBeginning.UriCreating
{
    public class BeginSynchronizationUriCreator : IBeginSynchronizationUriCreator
    {
        public string CreateUri(string serverUri)
        {
            return serverUri.TrimEnd('/') + "/BeginSynchronization";
        }
    }
}
