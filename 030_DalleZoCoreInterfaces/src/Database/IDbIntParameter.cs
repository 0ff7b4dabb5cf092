/*
 * Parameter contract holding a nullable int, created through CreateIntParameter.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbIntParameter : IDbParameter
    {
        int? Value { get; set; }
    }
}
