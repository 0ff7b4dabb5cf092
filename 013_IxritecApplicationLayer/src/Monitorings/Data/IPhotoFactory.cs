/*
 * Builds an IPhoto from a raw byte array, for internal use.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	internal interface IPhotoFactory
	{
		IPhoto Create(byte[] data);
	}
}
