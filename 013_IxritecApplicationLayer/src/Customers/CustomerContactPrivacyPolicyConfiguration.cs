/*
 * Carries the contact privacy policy URL and whether confirmation is asked on creating or editing.
 */
namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerContactPrivacyPolicyConfiguration
	{
        public bool IsConfirmationNeededForEditing { get; internal set; }

        public bool IsConfirmationNeededForCreating { get; internal set; }

        public string Url { get; internal set; }
	}
}
