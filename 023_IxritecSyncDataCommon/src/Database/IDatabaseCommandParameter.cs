/*
 * Declares a named command parameter whose value can be reassigned after creation.
 */
namespace Ixritec.Sync.DataCommon.Database
{
    public interface IDatabaseCommandParameter
    {
        string Name { get; }
        object Value { get; set; }
        bool IsBinary { get; }
    }
}
