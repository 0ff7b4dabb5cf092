/*
 * Signs a user in and out and keeps the session token current, working through the shared
 * ApplicationSessionContext.Instance, which holds the federated-login flag, the offline-mode flag,
 * token storage and the server base path. Password sign-in goes through a password policy web
 * service client that is created on first use and then reused, while federated sign-in takes a
 * token as an XML string. After either sign-in succeeds, the token is stored, the push
 * notification service is authenticated, push processing is enabled and a login operation log is
 * posted in the background. Server failures are turned into status results, and some of these
 * carry a logout action for the caller to run.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.ApplicationLayer.Core.Sync;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.ApplicationLayer.OperationLogs;
using Ixritec.ApplicationLayer.PushNotifications;
using Ixritec.ApplicationLayer.Users;
using Ixritec.ApplicationLayer.UserAccountSecurityManagement;
using Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Core.Security
{
	public class AuthenticationManager
	{
		/// <summary>
		/// Stays null until InitPasswordPolicyWebServiceClientIfNeeded first runs, so the server
		/// base path is read once, at first use.
		/// </summary>
		private PasswordPolicyWebServiceClient _passwordPolicyWebServiceClient;
		/// <summary>
		/// GetLogOperationLogUrl fills {0} with the server base path after trimming its trailing
		/// slashes, so a base path of X/ gives
		/// X/WebConsole/IgnitionApi/Users/api/Users/LogUserLogin.
		/// </summary>
		private const string LoginOperationLogUrlFormat = "{0}/WebConsole/IgnitionApi/Users/api/Users/LogUserLogin";

		/// <summary>
		/// Checks run in a fixed order: empty login, then network availability, then the server.
		/// Only the caught authentication exceptions become statuses; any other exception leaves
		/// this method.
		/// </summary>
		public async Task<AuthenticateResult> AuthenticateAsync(string login, string password)
		{
			// Password sign-in must not be used while federated login is on; SetTokenAsync is the
			// federated path.
			if (ApplicationSessionContext.Instance.IsFederatedLoginOn)
			{
				throw new InvalidOperationException("This operation is not allowed for FederatedLogin.");
			}

			// Offline mode is cleared before the checks below, so an online attempt leaves the
			// session out of offline mode even when it fails.
			ApplicationSessionContext.Instance.SetIsAuthenticationOfflineMode(false);

			AuthenticateResult result;

			// A null or empty login fails without a network call; the password is not checked
			// here.
			if (string.IsNullOrEmpty(login))
			{
				result = new AuthenticateResult(AuthenticateStatus.EmptyLogin);
			}
            else if (!NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                result = new AuthenticateResult(AuthenticateStatus.NetworkUnavailable);
            }
            else
			{
				try
				{
					InitPasswordPolicyWebServiceClientIfNeeded();
					Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token token = await _passwordPolicyWebServiceClient.AuthenticateAsync(login, password);
					// The token is stored and push is set up before Ok is chosen, so a failure in
					// that step skips the success status.
					await SetTokenAndInitDirServiceAsync(token);
					result = new AuthenticateResult(AuthenticateStatus.Ok);
				}
				catch (NotSupportedConfigurationAuthenticationException)
				{
					result = new AuthenticateResult(AuthenticateStatus.NotSupportedConfiguration);
				}
				catch (WebServiceAuthenticationException exc)
				{
					// A missing AttemptsLeft counts as 0. For example, AttemptsLeft 1 gives
					// LastAttemptLeft, while 3 or null gives WrongLoginOrPassword.
					if (exc.AttemptsLeft.GetValueOrDefault() == 1)
                    {
                        result = new AuthenticateResult(AuthenticateStatus.LastAttemptLeft);
                    }
                    else
                    {
                        result = new AuthenticateResult(AuthenticateStatus.WrongLoginOrPassword);
                    }

				}
				catch (WebServiceAuthenticationExceededException exc)
				{
					// The lockout duration from the server is passed to the caller in the result.
					result = new AttemptsExceededAuthenticateResult(exc.AccountLockedTimeInMinutes);
				}
				catch (NotActiveUserAuthenticationException exc)
				{
					// The caller runs the logout action carried by the result. It wipes all user
					// data only when the rejected account is the one whose data is synchronized on
					// this device.
					Func<Task> logOutAction;
					if (string.IsNullOrEmpty(exc.UserId))
					{
						logOutAction = SignOutAsync;
					}
					else
					{
						Ixritec.ApplicationLayer.Users.User syncedUser = await ApplicationLayerState.GetSynchronizedUserAsync();

						// The exception's string UserId is compared as an integer with the
						// synchronized user's internal id.
						if(syncedUser != null && syncedUser.UserInternalId == Convert.ToInt32(exc.UserId))
						{
							logOutAction = ApplicationSessionContext.Instance.ClearAllUserDataAsync;
						}
						else
						{
							logOutAction = SignOutAsync;
						}
					}
					result = new AuthenticateResult(AuthenticateStatus.NotActiveUser, logOutAction);

				}
				catch (NotActiveUserAccountAuthenticationException)
				{
					result = new AuthenticateResult(AuthenticateStatus.NotActiveUserAccount, SignOutAsync);
				}
				catch (FederatedLoginNeededAuthenticationException)
				{
					result = new AuthenticateResult(AuthenticateStatus.FederatedLoginNeeded);
				}
			}

			// Every path that reaches here, failures included, records the last authentication as
			// non-federated. This happens before the log call, so the log reads "Internal".
			LastAuthentication.SaveIsAuthenticationWithFederatedLogin(false);
			if (result.Status == AuthenticateStatus.Ok)
			{
				// This is an async void call that is not awaited, so the result returns without
				// waiting for the log post.
				LogApplicationLoginOperationLog();
			}

			return result;
		}

		/// <summary>
		/// Throws InvalidOperationException unless CanAuthenticateInOfflineModeAsync allows it. On
		/// success it only sets the offline flag and does not touch the token.
		/// </summary>
		public async Task AuthenticateInOfflineModeAsync()
		{
			bool canBeAuthenticated = await CanAuthenticateInOfflineModeAsync();

			if(!canBeAuthenticated)
			{
				throw new InvalidOperationException();
			}

			ApplicationSessionContext.Instance.SetIsAuthenticationOfflineMode(true);
        }

		/// <summary>
		/// Returns false unless federated login is on and a token is stored.
		/// </summary>
		public async Task<bool> CanAuthenticateInOfflineModeAsync()
		{
			bool result = false;

            if (ApplicationSessionContext.Instance.IsFederatedLoginOn)
            {
                Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();

                if (token != null)
                {
                    // Compares UTC calendar days with a seven-day grace period. An expiration on
                    // day D allows offline sign-in through day D+7.
                    // Token.IsTokenValidForOfflineMode uses the same rule.
                    result = (token.ExpirationDate.Value.Date.AddDays(7) >= DateTime.UtcNow.Date);
                }
            }

            return result;
		}

        /// <summary>
        /// Throws if no token is stored. Under federated login the server is not called, the status
        /// stays Ok and the stored token is returned.
        /// </summary>
        public async Task<RefreshTokenResult> AttemptToRefreshToken()
        {
            RefreshTokenResultStatus refreshStatus = RefreshTokenResultStatus.Ok;

            TokenStorage tokenStorage = ApplicationSessionContext.Instance.TokenStorage;

            RefreshTokenResult result;

            Ixritec.ApplicationLayer.Core.Security.Token oldToken = await tokenStorage.GetTokenAsync();

            if (oldToken != null)
            {
                if (!ApplicationSessionContext.Instance.IsFederatedLoginOn)
                {
                    try
                    {
                        InitPasswordPolicyWebServiceClientIfNeeded();
                        Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token newToken = await _passwordPolicyWebServiceClient.GetAccessTokenAsync(oldToken.SessionId);
                        if (newToken != null)
                        {
                            // A null token from the server leaves the stored token unchanged.
                            await tokenStorage.SetTokenAsync(newToken, false);
                        }
                    }
                    catch (TokenInvalidChangedPasswordException)
                    {
                        refreshStatus = RefreshTokenResultStatus.InvalidatedUserSession;
                    }
                    catch (NotActiveUserAuthenticationException)
                    {
                        refreshStatus = RefreshTokenResultStatus.NotActiveUser;
                    }
                    catch (Exception)
                    {
                        refreshStatus = RefreshTokenResultStatus.CouldNotRetrieveToken;
                    }
                }

                // NotActiveUser returns no token and clears all user data. Ok and
                // CouldNotRetrieveToken return the stored token with no action.
                // InvalidatedUserSession returns no token and signs out.
                if (refreshStatus == RefreshTokenResultStatus.NotActiveUser)
                {
                    result = new RefreshTokenResult(null, refreshStatus, ApplicationSessionContext.Instance.ClearAllUserDataAsync);
                }
                else if (refreshStatus == RefreshTokenResultStatus.Ok || refreshStatus == RefreshTokenResultStatus.CouldNotRetrieveToken)
                {
                    // Storage is read again so that a token just saved above is the one returned.
                    result = new RefreshTokenResult(await tokenStorage.GetTokenAsync(), refreshStatus, null);
                }
                else
                {
                    result = new RefreshTokenResult(null, refreshStatus, SignOutAsync);
                }
            }
            else
            {
                throw new Exception("Token is null");
            }

            return result;
        }

        /// <summary>
        /// Runs in this order: clear offline mode, delete the token, stop push processing, then
        /// stop the push service. Refresh and authentication results also hand this method out as
        /// their logout action.
        /// </summary>
        public async Task SignOutAsync()
        {
            ApplicationSessionContext.Instance.SetIsAuthenticationOfflineMode(false);
            await ApplicationSessionContext.Instance.TokenStorage.DeleteTokenAsync();
			await PushNotificationService.Instance.SetAllowProcessPushNotification(false);
            await PushNotificationService.Instance.StopAsync();
        }

        public async Task<Ixritec.ApplicationLayer.Core.Security.Token> GetLocalToken()
        {
            return await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
        }

        /// <summary>
        /// The load runs through CustomTaskScheduler.Schedule. The lambda writes the captured local
        /// variable, which is read only after the await completes, and the first user of the
        /// filtered collection is wrapped.
        /// </summary>
        public async Task<Ixritec.ApplicationLayer.Users.User> GetSynchronizedUser()
		{
			BusinessLayer.Users.User businessLogicUser = null;
			UserCollectionFilterBuilder builder = new UserCollectionFilterBuilder();
			builder.FilterSynchronizedUser();

			await CustomTaskScheduler.Schedule(
				() => 
				{
					UserCollection userCollection = new UserCollection();
					userCollection.LoadItems(builder);
					businessLogicUser = userCollection.GetUserAtIndex(0);
				}
            );

			return new Ixritec.ApplicationLayer.Users.User(businessLogicUser);
		}

        public async Task<Ixritec.ApplicationLayer.Users.User> GetLogedInUser()
        {
            BusinessLayer.Users.User userBl = null;
            Ixritec.ApplicationLayer.Core.Security.Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
            // The business user is built from the internal user id of the stored token, on the
            // custom scheduler.
            await CustomTaskScheduler.Schedule(() => userBl = new BusinessLayer.Users.User(token.UserInternalId));
            return userBl != null ? new Ixritec.ApplicationLayer.Users.User(userBl) : null;
        }

        /// <summary>
        /// This is the federated sign-in path and throws unless federated login is on. The token
        /// arrives as an XML string.
        /// </summary>
        public async Task SetTokenAsync(string tokenXmlData)
        {
            if(!ApplicationSessionContext.Instance.IsFederatedLoginOn)
            {
                throw new InvalidOperationException("This operation is allowed only for FederatedLogin.");
            }

            ApplicationSessionContext.Instance.SetIsAuthenticationOfflineMode(false);

            Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token backingToken = Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token.FromXmlString(tokenXmlData);
            // Any expiration in the XML is replaced by local midnight at the start of tomorrow,
            // converted to UTC. The offline grace period therefore runs seven days past tomorrow.
            backingToken.ExpirationDate = DateTime.Today.AddDays(1).ToUniversalTime();
            await SetTokenAndInitDirServiceAsync(backingToken);

			// This is saved before logging so that the background log reads the federated flag as
			// true and sends "Federated".
			LastAuthentication.SaveIsAuthenticationWithFederatedLogin(true);
            LogApplicationLoginOperationLog();
        }

		/// <summary>
		/// Lazily builds the shared client from the current ServerBasePath. Later changes to the
		/// base path do not reach an existing client.
		/// </summary>
		private void InitPasswordPolicyWebServiceClientIfNeeded()
        {
			if (_passwordPolicyWebServiceClient == null)
			{
				_passwordPolicyWebServiceClient = new PasswordPolicyWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
			}
        }

		/// <summary>
		/// Stores the token, then authenticates the push service. If push authentication fails
		/// while the service is connected, the service is stopped. Push processing is enabled in
		/// either case.
		/// </summary>
		private async Task SetTokenAndInitDirServiceAsync(Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token token)
		{
            await ApplicationSessionContext.Instance.TokenStorage.SetTokenAsync(token, true);
			if(!await PushNotificationService.Instance.Authenticate() && PushNotificationService.Instance.IsConnected)
			{
				await PushNotificationService.Instance.StopAsync();
			}
			await PushNotificationService.Instance.SetAllowProcessPushNotification(true);
        }

		/// <summary>
		/// Does nothing while synchronization is restricted. Otherwise it builds the request from
		/// the current coordinates, the platform and the saved federated flag (null counts as
		/// false), then posts it with the session id header. Only the network part is inside the
		/// try, and failures there are logged as warnings.
		/// </summary>
		private async void LogApplicationLoginOperationLog()
        {
            SynchronizationRepository synchronizationRepository = new SynchronizationRepository();
            if (!synchronizationRepository.IsSynchronizationRestricted())
            {
                GeographicCoordinates coordinate = await ApplicationSessionContext.Instance.GetCurrentGeographicCoordinatesAsync(false);
                PlatformType currentPlatformType = ApplicationSessionContext.Instance.PlatformType;
                bool? isLastAuthenticationWithFederatedLogin = LastAuthentication.GetIsLastAuthenticationWithFederatedLogin();

                LoginOperationLogRequest request = new LoginOperationLogRequest(coordinate, currentPlatformType, isLastAuthenticationWithFederatedLogin.GetValueOrDefault());

                // Dates are written as year-month-day, then hours:minutes:seconds.milliseconds,
                // followed by the UTC offset.
                JsonSerializerSettings settings = new JsonSerializerSettings()
                {
                    DateFormatString = "yyyy-MM-dd HH:mm:ss.fff zzz"
                };

                string serializedRequest = JsonConvert.SerializeObject(request, settings);

                try
                {
                    INetworkClientFactory networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;

                    Ixritec.ApplicationLayer.Core.Security.Token userToken = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();

                    using (INetworkClient networkClient = networkClientFactory.Create(null, null))
                    {
                        networkClient.AddSessionIdToRequestHeader(userToken.SessionId.ToString());

                        var networkRequestContent = new NetworkClientStringContent(serializedRequest) { ContentType = "application/json" };
                        using (IHttpResponseMessage response = await networkClient.PostAsync(GetLogOperationLogUrl(), networkRequestContent))
                        {
                            // A non-success status throws here and ends up in the warning log
                            // below.
                            response.EnsureSuccessStatusCode();
                        }
                    }
                }
                catch (Exception exc)
                {
                    await ApplicationSessionContext.Instance.Logger.LogWarningAsync("LogApplicationLoginOperationLog exception {0}", exc.ToString());
                }
            }
        }



        private string GetLogOperationLogUrl()
        {
            string configuredAddress = ApplicationSessionContext.Instance.ServerBasePath;
            // Trailing slashes are removed so the joined path never has a double slash.
            return string.Format(LoginOperationLogUrlFormat, configuredAddress.TrimEnd('/'));
        }
    }
}
