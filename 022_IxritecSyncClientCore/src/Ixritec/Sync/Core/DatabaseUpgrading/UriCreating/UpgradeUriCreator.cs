/*
 * Builds the upgrade address by removing trailing slashes from the server URI and appending
 * "/Upgrade".
 */
namespace Ixritec.Sync.Core.DatabaseUpgrading.UriCreating
{
    public class UpgradeUriCreator : IUpgradeUriCreator
    {
        #region Methods

        public string Create(string serverUri)
        {
            return serverUri.TrimEnd('/') + "/Upgrade";
        }

        #endregion Methods
    }
}
