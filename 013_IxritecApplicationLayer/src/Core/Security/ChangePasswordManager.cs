/*
 * Changes the signed-in user's password and fetches the server's password policy as readable text,
 * using a password policy web service client created on first use. Both operations are refused
 * while federated login is on. ChangePassword pauses push notification processing around the
 * server call. On success it stores the token the server returns and authenticates push again with
 * it, and failures become typed ChangePasswordResult subclasses. Policy conflicts and the policy
 * query are turned into text using the localized templates held in PasswordPolicyStrings.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.PushNotifications;
using Ixritec.ApplicationLayer.UserAccountSecurityManagement;
using Ixritec.ApplicationLayer.Core.Security.ChangePasswordResults;
using Ixritec.ApplicationLayer.Core.Security.Strings;

namespace Ixritec.ApplicationLayer.Core.Security
{
    public class ChangePasswordManager
    {
        /// <summary>
        /// Holds the localized pieces of text. Each Value is read at call time, so changes made to
        /// a Value later are picked up.
        /// </summary>
        readonly PasswordPolicyStrings _passwordPolicyStrings;
		PasswordPolicyWebServiceClient _client;

		public ChangePasswordManager(PasswordPolicyStrings passwordPolicyStrings)
		{
			_passwordPolicyStrings = passwordPolicyStrings;
		}

		/// <summary>
		/// Throws InvalidOperationException under federated login. With no network it returns
		/// NetworkUnavailable without touching push processing.
		/// </summary>
		public async Task<ChangePasswordResults.ChangePasswordResult> ChangePassword(string oldPassword, string newPassword)
		{
            ThrowIfFederatedLoginIsOn();

            ChangePasswordResults.ChangePasswordResult retVal;
            if (NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
				// Push processing is paused before the server call, and the finally block resumes
				// it on every outcome, including exceptions that are not caught.
				await PushNotificationService.Instance.SetAllowProcessPushNotification(false);

                // The stored token supplies the user id that the server call needs.
                Ixritec.ApplicationLayer.Core.Security.Token token = await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync();
                try
                {
                    InitPasswordPolicyWebServiceClientIfNeeded();

                    var result = await _client.ChangePassword(token.UserInternalId, oldPassword, newPassword);
                    if (result.Success)
                    {
                        // The cast relies on a successful result being a
                        // ChangePasswordSuccessfulResult.
                        ChangePasswordSuccessfulResult successfulResult = (ChangePasswordSuccessfulResult)result;
                        retVal = new OkChangePasswordResult();

                        // The new token replaces the stored one before push authenticates again,
                        // so push uses the new session.
                        await ApplicationSessionContext.Instance.TokenStorage.SetTokenAsync(successfulResult.NewToken, true);
                        await PushNotificationService.Instance.Authenticate();
                    }
                    else
                    {

                        // The eleven strings are passed by position and must stay in the order of
                        // ToTranslatedString's parameters, or the wrong text lands in each slot.
                        string additionalInfo = ((ChangePasswordUnsuccessfulResult)result).ToTranslatedString(
                            _passwordPolicyStrings.AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate.Value,
                            _passwordPolicyStrings.AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate.Value,
                            _passwordPolicyStrings.AtLeastOneSpecificCharacterRequirement.Value,
                            _passwordPolicyStrings.BothLengthAndHistoryRequirementsTemplate.Value,
                            _passwordPolicyStrings.EitherLengthOrHistoryRequirementTemplate.Value,
                            _passwordPolicyStrings.OneSpecialCharacterRequirement.Value,
                            _passwordPolicyStrings.OneCapitalLetterRequirement.Value,
                            _passwordPolicyStrings.OneNumberRequirement.Value,
                            _passwordPolicyStrings.LengthRequirement.Value,
                            _passwordPolicyStrings.HistorySingularRequirement.Value,
                            _passwordPolicyStrings.HistoryPluralRequirement.Value
                            );
                        retVal = new PasswordPolicyConflictChangePasswordResult(additionalInfo);
                    }
                }
                catch (WebServiceAuthenticationException exc)
                {
                    // A missing AttemptsLeft counts as 0. Only exactly 1 gives LastAttemptLeft;
                    // any other count gives WrongOldPassword.
                    if (exc.AttemptsLeft.GetValueOrDefault() == 1)
                    {
                        retVal = new LastAttemptLeftChangePasswordResult();
                    }
                    else
                    {
                        retVal = new WrongOldPasswordChangePasswordResult();
                    }
                }
                catch (WebServiceAuthenticationExceededException exc)
                {
                    retVal = new AttemptsExceededChangePasswordResult(exc.AccountLockedTimeInMinutes);
                }
                catch (TokenInvalidChangedPasswordException)
                {
                    retVal = new InvalidTokenChangePasswordResult();
                }
                finally
                {
					// This call is not awaited, so the method can return before resuming finishes.
					PushNotificationService.Instance.SetAllowProcessPushNotification(true);
				}
            }
            else
            {
                retVal = new NetworkUnavailableChangePasswordResult();
            }

            return retVal;
		}

		/// <summary>
		/// Renders the policy with eight of the templates. The three templates for "at least one"
		/// and "either" are used only for conflicts in ChangePassword.
		/// </summary>
		public async Task<string> GetPasswordPolicy()
		{
            ThrowIfFederatedLoginIsOn();

            InitPasswordPolicyWebServiceClientIfNeeded();

            Ixritec.ApplicationLayer.UserAccountSecurityManagement.PasswordPolicySettings passworPolocyLogic = await _client.GetPasswordPolicySettingsAsync();
            return passworPolocyLogic.ToTranslatedString(
                _passwordPolicyStrings.AtLeastOneSpecificCharacterRequirementAndBothLengthAndHistoryRequirementsTemplate.Value,
                _passwordPolicyStrings.BothLengthAndHistoryRequirementsTemplate.Value,
                _passwordPolicyStrings.OneSpecialCharacterRequirement.Value,
                _passwordPolicyStrings.OneCapitalLetterRequirement.Value,
                _passwordPolicyStrings.OneNumberRequirement.Value,
                _passwordPolicyStrings.LengthRequirement.Value,
                _passwordPolicyStrings.HistorySingularRequirement.Value,
                _passwordPolicyStrings.HistoryPluralRequirement.Value
            );
        }

		/// <summary>
		/// Builds the client from ServerBasePath on first use only; later calls reuse it.
		/// </summary>
		private void InitPasswordPolicyWebServiceClientIfNeeded()
		{
			if (_client == null)
			{
				_client = new PasswordPolicyWebServiceClient(ApplicationSessionContext.Instance.ServerBasePath);
			}
		}

        private void ThrowIfFederatedLoginIsOn()
        {
            if (ApplicationSessionContext.Instance.IsFederatedLoginOn)
            {
                throw new InvalidOperationException("This operation is not allowed for FederatedLogin.");
            }
        }
    }
}
