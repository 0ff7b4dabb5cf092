/*
 * Contract for producing barcode image bytes from text in a named format.
 */
using System.Threading.Tasks;

namespace Ixritec.BarcodeGenerator
{
    public interface IBarcodeGenerator
    {
        Task<byte[]> GetBarcodeAsync(string input, string format, int width = 300, int height = 300, int margin = 30);
    }
}
