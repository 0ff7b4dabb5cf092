/*
 * Wraps one localized message in the inherited Value; ChangePasswordManager reads the same-named
 * member for both texts.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class HistoryPluralRequirement : ChangePasswordPolicyStrings
    {
        public HistoryPluralRequirement(string message) 
            : base(message)
        {
        }
    }
}
