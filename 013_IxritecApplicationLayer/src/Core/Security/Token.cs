/*
 * Wraps the security-management token and exposes its session id, user id and expiry as read-only
 * views. It also checks validity, and in offline authentication mode with no network that check
 * uses a date-only grace rule.
 */
using System;

namespace Ixritec.ApplicationLayer.Core.Security
{
    public class Token
    {
        private readonly Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token _token;

        internal Token(Ixritec.ApplicationLayer.UserAccountSecurityManagement.Token token)
        {
            _token = token;
        }

        public virtual Guid SessionId
        {
            get
            {
                return _token.SessionId;
            }
        }

        public int UserInternalId
        {
            get
            {
                return _token.UserInternalId;
            }
        }

        public int? DaysUntilExpiration
        {
            get
            {
				return _token.DaysUntilExpiration;
            }
        }

        public DateTime? ExpirationDate
        {
            get
            {
				return _token.ExpirationDate;
            }
        }

        /// <summary>
        /// The wrapped token's own IsValid check is used online, and also in offline mode whenever
        /// the network is reachable. Only offline mode without a network uses the seven-day rule.
        /// </summary>
        public bool CheckValidity()
        {
			bool result;

            if(ApplicationSessionContext.Instance.IsAuthenticationOfflineMode)
			{
                // A new connectivity object is created and disposed for each check.
                using (var connectivity = ApplicationSessionContext.Instance.NetworkConnectivityFactory.Create())
                {
                    if (connectivity.GetIsNetworkAvailable())
                    {
                        result = _token.IsValid();
                    }
                    else
                    {
                        result = IsTokenValidForOfflineMode();
                    }
                }
			}
			else
			{
                result = _token.IsValid();
			}

			return result;
        }

		/// <summary>
		/// Gives code in this assembly the wrapped token itself.
		/// </summary>
		internal UserAccountSecurityManagement.Token TokenItnernal
		{
			get
			{
				return _token;
			}
		}

        private bool IsTokenValidForOfflineMode()
        {
            // UTC calendar days are compared. An expiration on day D stays valid offline through
            // day D+7, which is the same rule CanAuthenticateInOfflineModeAsync uses.
            return ExpirationDate.Value.Date.AddDays(7) >= (DateTime.UtcNow.Date);
        }
    }
}
