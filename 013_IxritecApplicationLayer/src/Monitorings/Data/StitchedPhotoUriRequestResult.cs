/*
 * Result of asking for a stitched photo URI, including backend incompatibility.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public enum StitchedPhotoUriRequestResult
	{
		BackendIncompatible,
		Ok,
		OtherError,
	}
}
