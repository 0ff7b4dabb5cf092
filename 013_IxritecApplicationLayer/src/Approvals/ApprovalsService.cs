/*
 * Builds server URLs from the session's server base path and asks the server how many customer
 * changes await approval, using a fresh network client per call. The count request checks
 * connectivity, adds the local session id as a header, then parses the response body as an
 * integer. Any failure other than cancellation is rewrapped with the last HTTP status code seen,
 * which is null if no response arrived.
 */
namespace Ixritec.ApplicationLayer.Approvals
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    using DalleZo.Core.Implementations.NetworkCommunication;

    using Ixritec.ApplicationLayer.Core;

    using DalleZo.Core.Interfaces.NetworkCommunication;

    /// <summary>
    /// The approvals service.
    /// </summary>
    public class ApprovalsService : IApprovalsService
    {
        /// <summary>
        /// The get approvals url.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string GetApprovalsUrl()
        {
            var basePath = ApplicationSessionContext.Instance.ServerBasePath;
            return $@"{basePath.TrimEnd('/')}/webconsole/Client/CustomerChangeManagementApprove";
        }

        /// <summary>
        /// The customer pending count async.
        /// </summary>
        /// <param name="cancellation">
        /// The cancellation.
        /// </param>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<int> CustomerPendingCountAsync(CancellationToken cancellation = default)
        {
            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;
            using (var networkClient = networkClientFactory.Create())
            {
                // Stays null until a response arrives, so connectivity or token failures are
                // reported without a status code.
                int? statusCode = null;

                try
                {
                    // Check if available internet connection
                    if (!(Core.NetworkConnectivityRepository.GetIsNetworkAvailable()))
                    {
                        // Caught below and rewrapped as a NetworkCommunicationException like any
                        // other failure.
                        throw new Exception("Internet not available");
                    }

                    var authenticationManager = new Core.Security.AuthenticationManager();
                    var tokenData = await authenticationManager.GetLocalToken();
                    var token = tokenData.SessionId.ToString();
                    // The header is only added when the session id's string form is non-empty.
                    if (!string.IsNullOrEmpty(token))
                    {
                        networkClient.AddSessionIdToRequestHeader(token);
                    }

                    using (var httpResponseMessage = await networkClient.GetAsync(this.GetApprovalsServiceUrl(), cancellation))
                    {
                        // Recorded before EnsureSuccessStatusCode throws, so a rejected request,
                        // for example 403, still reports its code in the wrapped exception.
                        statusCode = (int)httpResponseMessage.StatusCode;

                        using (var responseMessage = httpResponseMessage.EnsureSuccessStatusCode())
                        {
                            statusCode = (int)httpResponseMessage.StatusCode;

                            // The body must be plain integer text; a parse failure is wrapped with
                            // the successful status code, such as 200.
                            return int.Parse(await responseMessage.ReadAsStringAsync());
                        }
                    }
                }
                catch (TaskCanceledException)
                {
                    // Rethrown unwrapped so callers can tell a cancellation or timeout from a
                    // network or server error.
                    throw;
                }
                catch (Exception exception)
                {
                    throw new NetworkCommunicationException(exception, statusCode, null);
                }
            }
        }

        /// <summary>
        /// The has permission to approve customers.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<bool> HasPermissionToApproveCustomers()
        {
            return await ApplicationSessionContext.Instance.CurrentUser.Permissions.HasPermissionToApproveCustomers();
        }

        /// <summary>
        /// The get approvals service url.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string GetApprovalsServiceUrl()
        {
            // Same trailing-slash trimming as GetApprovalsUrl, so both URLs share one base form.
            return ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/') + "/webconsole/restapi/api/CustomerChangeManagement/UserPendingCount";
        }
    }
}
