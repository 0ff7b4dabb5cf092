/*
 * Wraps one localized template in the inherited Value; ChangePasswordManager reads the same-named
 * member for conflict text and for the policy text.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class BothLengthAndHistoryRequirementsTemplate : ChangePasswordPolicyStrings
    {
        public BothLengthAndHistoryRequirementsTemplate(string message) 
            : base(message)
        {
        }
    }
}
