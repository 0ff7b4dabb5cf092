/*
 * Photo orientation, with NotSpecified as the zero default.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
	public enum PhotoOrientation
	{
		NotSpecified,
		Landscape,
		Portrait,
	}
}
