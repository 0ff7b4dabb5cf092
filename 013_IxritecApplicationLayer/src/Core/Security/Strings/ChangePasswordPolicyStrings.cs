/*
 * Base class for the localized policy messages; it stores the constructor argument in Value, which
 * remains publicly settable afterwards.
 */
namespace Ixritec.ApplicationLayer.Core.Security.Strings
{
	public abstract class ChangePasswordPolicyStrings
    {
		protected ChangePasswordPolicyStrings(string value)
		{
			Value = value;
		}

		public string Value
		{
            get;
            set;
        }
    }
}
