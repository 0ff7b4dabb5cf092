/*
 * Id generation strategies: table id (0), max plus one, and table id with prefix.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator
{
    internal enum IdGenerationType
    {
        TabId = 0,
        MaxPlusOne,
        TabIdWithPrefix,
    }
}
