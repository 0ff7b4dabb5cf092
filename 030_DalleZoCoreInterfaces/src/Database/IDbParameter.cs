/*
 * Base parameter contract: a name and the DbColumnType of its value.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbParameter
    {
        string Name { get; }
        DbColumnType Type { get; }
    }
}
