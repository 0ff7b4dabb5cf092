/*
 * Contract for building the upgrade URI from a server address alone.
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading.UriCreating
{
    public interface IUpgradeUriCreator
    {
        string Create(string serverUri);
    }
}
