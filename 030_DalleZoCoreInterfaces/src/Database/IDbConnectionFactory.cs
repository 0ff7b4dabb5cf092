/*
 * Factory that builds an IDbConnection from a connection string.
 */
namespace DalleZo.Core.Interfaces.Database
{
    public interface IDbConnectionFactory
    {
        IDbConnection Create(string connectionString);
    }
}
