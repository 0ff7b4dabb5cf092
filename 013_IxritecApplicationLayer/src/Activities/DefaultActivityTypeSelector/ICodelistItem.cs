/*
 * Minimal codelist item view used when selecting a default activity type.
 */
namespace Ixritec.ApplicationLayer.Activities.DefaultActivityTypeSelector
{
    public interface ICodelistItem
    {
        int CodelistItemInternalId { get; }
        int? SequenceNumber { get; }
    }
}
