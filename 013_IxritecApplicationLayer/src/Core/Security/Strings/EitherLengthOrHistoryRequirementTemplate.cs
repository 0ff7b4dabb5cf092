/*
 * Wraps one localized template in the inherited Value; ChangePasswordManager reads the same-named
 * member only when rendering conflict text.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
    public class EitherLengthOrHistoryRequirementTemplate : ChangePasswordPolicyStrings
    {
        public EitherLengthOrHistoryRequirementTemplate(string message) 
            : base(message)
        {
        }
    }
}
