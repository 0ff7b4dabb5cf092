/*
 * Talks HTTP to the password policy service to fetch the policy, change a password, authenticate a
 * login and fetch access tokens. It maps response status codes and headers to results or to this
 * namespace's exceptions. Each call creates its own client from the session's network client
 * factory and disposes both the client and the response afterwards. The cached access token and
 * its fetch time are static, so all instances share one cache. GetAccessTokenAsync keeps a token
 * for five minutes, while ChangePassword and AuthenticateAsync empty the cache first, so the next
 * token request goes to the service.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.ApplicationLayer.UserAccountSecurityManagement.WebServiceRequests;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class PasswordPolicyWebServiceClient
    {
        private readonly string _baseUrl;
        /// <summary>
        /// Static, so one cached token is shared across all instances; it is null after
        /// ClearLastAccessToken until the next fetch.
        /// </summary>
        private static Token _lastAccessToken;
        /// <summary>
        /// Set to DateTime.MinValue when the cache is cleared, which forces a refetch because
        /// MinValue plus five minutes is always in the past.
        /// </summary>
        private static DateTime _dateTimeLastGetAccessToken;
        /// <summary>
        /// Used only to log calls that land in the same wall-clock second as the previous call.
        /// </summary>
        private static DateTime _dateTimeLastCallAccessToken;
        private const string NotActiveUserHeaderKey = "Ixritec-NotActiveUser";
        private const string NotActiveUserIdHeaderKey = "Ixritec-NotActiveUserId";
        private const string AttemptsLeftHeaderKey = "AttemptsLeft";
        private const string AccountLockedHeaderKey = "AccountLocked";
        private const string NotActiveUserAccountHeaderKey = "Ixritec-NotActiveUserAccount";
        private const string FederatedAuthenticationNeededHeaderKey = "Ixritec-FederatedAuthenticationNeeded";
        /// <summary>
        /// Fallback used when the AccountLocked header is missing or not an integer.
        /// </summary>
        private const int DefaultAccountLockedTimeInSecond = 600; // 10 min

        public PasswordPolicyWebServiceClient(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// Reads the current policy; a non-success status is left to EnsureSuccessStatusCode before
        /// the body is parsed.
        /// </summary>
        internal async Task<PasswordPolicySettings> GetPasswordPolicySettingsAsync()
        {
            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;

            using (var httpClient = networkClientFactory.Create())
            {
                using (var response = await httpClient.GetAsync(GetUrlToMethod("GetPasswordPolicySettings")))
                {
                    response.EnsureSuccessStatusCode();

                    return PasswordPolicySettings.FromXmlString(await response.ReadAsStringAsync());
                }
            }
        }

        /// <summary>
        /// Posts the change request and maps the status. Success yields the token from the body,
        /// and 422 yields the rule failures. Statuses 403, 410 and 429 become the matching
        /// authentication exceptions. Any other status becomes NetworkCommunicationException
        /// carrying the body text, the code and the URL.
        /// </summary>
        internal async Task<ChangePasswordResult> ChangePassword(int userInternalId,
                                                                 string oldPassword,
                                                                 string newPassword)
        {
            // The cache is emptied before the request, so even a failed change leaves no cached
            // token, and the next GetAccessTokenAsync call asks the service.
            ClearLastAccessToken();

            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;

            using (var httpClient = networkClientFactory.Create())
            {
                ChangePasswordRequest request = new ChangePasswordRequest(userInternalId,
                                                                          oldPassword,
                                                                          newPassword);
                string requestUri = GetUrlToMethod("ChangePassword");

                using (var response = await httpClient.PostAsync(requestUri,
                                                                 new NetworkClientStringContent(request.ToXmlString())))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return new ChangePasswordSuccessfulResult(Token.FromXmlString(await response.ReadAsStringAsync()));
                    }
                    else if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        int? attemptsLeft = GetAttemptsLeft(response);

                        throw new WebServiceAuthenticationException(attemptsLeft);
                    }
                    else if (response.StatusCode == HttpStatusCode.Gone)
                    {
                        throw new TokenInvalidChangedPasswordException();
                    }
                    else if (response.StatusCode == HttpStatusCode.UnprocessableEntity)
                    {
                        return ChangePasswordUnsuccessfulResult.FromXmlString(await response.ReadAsStringAsync());
                    }
                    else if (response.StatusCode == HttpStatusCode.TooManyRequests)
                    {
                        // The lock time in seconds is rounded up to minutes; 90 seconds gives 2.
                        int accountLockedTimeInSecond = GetAccountLockedTimeInSecond(response);

                        throw new WebServiceAuthenticationExceededException(ToMinutes(accountLockedTimeInSecond));
                    }
                    else
                    {
                        throw new NetworkCommunicationException(new HttpRequestException(await response.ReadAsStringAsync()),
                                                                (int)response.StatusCode,
                                                                requestUri);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached token while it is under five minutes old; otherwise it requests a new
        /// token with sessionId in the request header and caches it. Example: after a fetch at
        /// 10:00:00, a call at 10:04:59 returns the cache without a request, and a call at 10:05:00
        /// fetches again.
        /// </summary>
        internal async Task<Token> GetAccessTokenAsync(Guid sessionId)
        {
            // Compares whole seconds of the time of day plus the date. Calls at 12:00:00.1 and
            // 12:00:00.9 are logged; calls at 12:00:00.9 and 12:00:01.0 are not. The first call
            // compares against DateTime.MinValue and never matches.
            if(Math.Floor(_dateTimeLastCallAccessToken.TimeOfDay.TotalSeconds).Equals(Math.Floor(DateTime.Now.TimeOfDay.TotalSeconds)) &&
               _dateTimeLastCallAccessToken.Date == DateTime.Now.Date)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync("Method GetAccessTokenAsync was called in the same second.");
            }

            _dateTimeLastCallAccessToken = DateTime.Now;

            if (_dateTimeLastGetAccessToken.AddMinutes(5) <= DateTime.Now)
            {
                var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;

                using (var httpClient = networkClientFactory.Create())
                {
                    httpClient.AddSessionIdToRequestHeader(sessionId.ToString());

                    using (var response = await httpClient.GetAsync(GetUrlToMethod("GetToken")))
                    {
                        // A 403 whose not-active-user header equals true, ignoring case, carries
                        // the user id from the second header; any other 403 here has no attempts
                        // count.
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            if (string.Compare(response.GetHeaderValue(NotActiveUserHeaderKey), "true", StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                throw new NotActiveUserAuthenticationException() { UserId = response.GetHeaderValue(NotActiveUserIdHeaderKey) };
                            }

                            throw new WebServiceAuthenticationException(null);
                        }
                        else if (response.StatusCode == HttpStatusCode.Gone)
                        {
                            throw new TokenInvalidChangedPasswordException();
                        }

                        // Reached only for statuses other than 403 and 410. The cache and the
                        // timestamp change only after a successful parse, so a failure leaves the
                        // old timestamp and the next call retries.
                        response.EnsureSuccessStatusCode();

                        _lastAccessToken = Token.FromXmlString(await response.ReadAsStringAsync());
                        _dateTimeLastGetAccessToken = DateTime.Now;
                    }
                }
            }

            return _lastAccessToken;
        }

        /// <summary>
        /// Posts the login and password and returns the token from the body; that token is not put
        /// into the access token cache, which is emptied beforehand.
        /// </summary>
        internal async Task<Token> AuthenticateAsync(string login,
                                                     string password)
        {
            ClearLastAccessToken();

            var networkClientFactory = ApplicationSessionContext.Instance.NetworkClientFactory;

            using (var httpClient = networkClientFactory.Create())
            {
                LoginRequest request = new LoginRequest(login, password);

                using (var response = await httpClient.PostAsync(GetUrlToMethod("Authenticate"),
                                                                 new NetworkClientStringContent(request.ToXmlString())))
                {
                    // Headers are checked in this order: not-active user, not-active account,
                    // federated login needed. The first one equal to true, ignoring case, decides
                    // the exception; with none set, the 403 means rejected credentials and carries
                    // the attempts count.
                    if (response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        if(string.Compare(response.GetHeaderValue(NotActiveUserHeaderKey), "true", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            throw new NotActiveUserAuthenticationException() { UserId = response.GetHeaderValue(NotActiveUserIdHeaderKey) };
                        }
                        else if (string.Compare(response.GetHeaderValue(NotActiveUserAccountHeaderKey), "true", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            throw new NotActiveUserAccountAuthenticationException();
                        }
                        else if (string.Compare(response.GetHeaderValue(FederatedAuthenticationNeededHeaderKey), "true", StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            throw new FederatedLoginNeededAuthenticationException();
                        }

                        int? attemptsLeft = GetAttemptsLeft(response);

                        throw new WebServiceAuthenticationException(attemptsLeft);
                    }
                    else if (response.StatusCode == HttpStatusCode.MethodNotAllowed)
                    {
                        throw new NotSupportedConfigurationAuthenticationException();
                    }
                    else if (response.StatusCode == HttpStatusCode.TooManyRequests)
                    {
                        int accountLockedTimeInSecond = GetAccountLockedTimeInSecond(response);

                        throw new WebServiceAuthenticationExceededException(ToMinutes(accountLockedTimeInSecond));
                    }

                    response.EnsureSuccessStatusCode();

                    return Token.FromXmlString(await response.ReadAsStringAsync());
                }
            }
        }

        private void ClearLastAccessToken()
        {
            _dateTimeLastGetAccessToken = DateTime.MinValue;
            _lastAccessToken = null;
        }

        private string GetUrlToMethod(string method)
        {
            // TrimEnd removes every trailing slash, so a base URL with or without final slashes
            // gives exactly one slash before WebConsole.
            return $"{_baseUrl.TrimEnd('/')}/WebConsole/api/PasswordPolicyManager/{method}";
        }

        private int? GetAttemptsLeft(IHttpResponseMessage response)
        {
            int? attemptsLeft = null;
            string attemptsLeftValue = response.GetHeaderValue(AttemptsLeftHeaderKey);

            // The result is null when the header is missing, empty or not an integer; a header
            // value of 3 gives 3.
            if (!string.IsNullOrEmpty(attemptsLeftValue) && int.TryParse(attemptsLeftValue, out var parsedAttemptsLeft))
            {
                attemptsLeft = parsedAttemptsLeft;
            }

            return attemptsLeft;
        }

        private int GetAccountLockedTimeInSecond(IHttpResponseMessage response)
        {
            int accountLockedTimeInSecond = DefaultAccountLockedTimeInSecond;
            string accountLockedTimeInSecondValue = response.GetHeaderValue(AccountLockedHeaderKey);

            // Only a parsable integer header replaces the 600-second fallback.
            if (!string.IsNullOrEmpty(accountLockedTimeInSecondValue) && int.TryParse(accountLockedTimeInSecondValue, out var parsedAccountLockedTimeInSecond))
            {
                accountLockedTimeInSecond = parsedAccountLockedTimeInSecond;
            }
            return accountLockedTimeInSecond;
        }

        private int ToMinutes(int second)
        {
            // Rounds up through decimal division: 600 gives 10, 601 gives 11, 59 gives 1 and 0
            // gives 0.
            return (int)Math.Ceiling((decimal)second / 60);
        }
    }
}
