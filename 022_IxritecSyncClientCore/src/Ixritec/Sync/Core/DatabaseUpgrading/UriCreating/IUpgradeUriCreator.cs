namespace Ixritec.Sync.Core.DatabaseUpgrading.UriCreating
{
    /// <summary>
    /// Builds the address of the upgrade service from the server address.
    /// </summary>
    public interface IUpgradeUriCreator
    {
        #region Methods

        /// <summary>
        /// Creates the service uri.
        /// </summary>
        /// <param name="serverUri">
        /// The server uri.
        /// </param>
        /// <returns>
        /// Uri
        /// </returns>
        string Create(string serverUri);

        #endregion Methods
    }
}
