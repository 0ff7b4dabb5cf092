/*
 * Parameter contract carrying a byte array value, created through CreateBlobParameter.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbBlobParameter : IDbParameter
    {
        byte[] Value { get; set; }
    }
}
