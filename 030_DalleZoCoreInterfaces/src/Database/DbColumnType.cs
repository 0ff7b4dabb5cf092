/*
 * Value kinds a database parameter reports through Type, numbered one to five.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public enum DbColumnType
    {
        Integer = 1,
        Double = 2,
        Text = 3,
        Blob = 4,
        Null = 5
    }
}
