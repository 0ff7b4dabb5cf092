/*
 * Wraps one localized message in the inherited Value; ChangePasswordManager reads the same-named
 * member only for conflict text.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
	public class AtLeastOneSpecificCharacterRequirement : ChangePasswordPolicyStrings
	{
		public AtLeastOneSpecificCharacterRequirement(string message)
            : base(message)
		{
		}
	}
}
