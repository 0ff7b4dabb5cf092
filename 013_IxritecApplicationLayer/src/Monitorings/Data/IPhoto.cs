/*
 * Holds photo bytes and scales them asynchronously to a given long side, optionally with an image
 * quality.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
	public interface IPhoto
	{
		byte[] Data { get; }
		Task<byte[]> ScaleAsync(int longSide);
		Task<byte[]> ScaleAsync(int longSide, double imageQuality);
	}
}
