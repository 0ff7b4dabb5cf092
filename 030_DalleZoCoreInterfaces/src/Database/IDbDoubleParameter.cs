/*
 * Parameter contract holding a nullable double, created through CreateDoubleParameter.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbDoubleParameter : IDbParameter
    {
        double? Value { get; set; }
    }
}
