/*
 * Wraps one localized template in the inherited Value; ChangePasswordManager reads the same-named
 * member only when rendering policy conflict text.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
	public class AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate : ChangePasswordPolicyStrings
	{
		public AtLeastOneSpecificCharacterRequirementAndEitherLengthOrHistoryRequirementTemplate(string message)
            : base(message)
		{
		}
	}
}
