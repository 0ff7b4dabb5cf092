/*
 * Parameter contract holding a string value, created through CreateTextParameter.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbTextParameter : IDbParameter
    {
        string Value { get; set; }
    }
}
