/*
 * Holds a string constant used as an authentication-failure description.
 */
namespace Ixritec.Updater.Contract
{
    public class Constants
    {
        public const string IxritecSfaAuthenticationFailedDescription = "IxritecSfaAuthenticationFailed";		
    }
}
