/*
 * Network availability, with the unknown state as the zero default.
 */
namespace Ixritec.ApplicationLayer.NetworkCommunication
{
	public enum NetworkStatus
	{
		Unknow,
		Available,
		NotAvailable,
	}
}
