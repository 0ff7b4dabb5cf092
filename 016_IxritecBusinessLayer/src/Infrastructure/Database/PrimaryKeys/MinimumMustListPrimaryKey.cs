/*
 * Mutable value type pairing a minimum must-list id with one of its node ids; both are set through
 * the public constructor.
 */
namespace Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys
{
    public struct MinimumMustListPrimaryKey
    {
        public MinimumMustListPrimaryKey(int minimumMustListId, int minimumMustListNodeId) : this() { MinimumMustListId = minimumMustListId; MinimumMustListNodeId = minimumMustListNodeId; }

        public int MinimumMustListId { get; set; }

        public int MinimumMustListNodeId { get; set; }
    }
}
