/*
 * Declares the mapping of a database type name to a DbFieldType.
 */
namespace Ixritec.Sync.DataCommon.Database
{
    public interface IDbTypeConverter
    {
        DbFieldType Convert(string typeName);
    }
}
