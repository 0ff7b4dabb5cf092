/*
 * Wraps one localized message in the inherited Value; ChangePasswordManager reads the same-named
 * member for both texts.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class LengthRequirement : ChangePasswordPolicyStrings
    {
        public LengthRequirement(string message) 
            : base(message)
        {
        }
    }
}
