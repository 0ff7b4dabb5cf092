/*
 * Orders in which a data source can be asked to list its tables.
 */
namespace Ixritec.Sync.DataWriting
{
    public enum TableOrder
    {
        SequenceNumberAscending,
        SequenceNumberDescending,
        DatabaseOrder,
        NotDeleteOrder
    }
}
