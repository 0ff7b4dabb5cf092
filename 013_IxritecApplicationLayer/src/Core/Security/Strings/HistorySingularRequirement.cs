/*
 * Wraps one localized message in the inherited Value; ChangePasswordManager reads the same-named
 * member for both texts.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class HistorySingularRequirement : ChangePasswordPolicyStrings
    {
        public HistorySingularRequirement(string message) 
            : base(message)
        {
        }
    }
}
