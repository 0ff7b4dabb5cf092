/*
 * Wraps one localized message in the inherited Value; ChangePasswordManager reads the same-named
 * member for conflict and policy texts.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class OneSpecialCharacterRequirement : ChangePasswordPolicyStrings
    {
        public OneSpecialCharacterRequirement(string message) 
            : base(message)
        {
        }
    }
}
