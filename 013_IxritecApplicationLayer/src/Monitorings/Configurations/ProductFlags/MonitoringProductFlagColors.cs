
/*
 * Lists the five colors a monitoring product flag can take.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFlags
{
	public enum MonitoringProductFlagColors
	{
		Red,
		Blue,
		Green,
		Orange,
		Purple,
	}
}
