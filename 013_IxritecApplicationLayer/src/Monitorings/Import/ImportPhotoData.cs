/*
 * Pairs one monitoring answer with an array of its import photos in a read-only holder; both are
 * stored exactly as given.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Import
{
    internal class ImportPhotoData
    {
        internal ImportPhotoData(EditableMonitoringAnswer answer, EditableMonitoringImportPhoto[] photos)
        {
            Answer = answer;
            Photos = photos;
        }

        internal EditableMonitoringAnswer Answer { get; }
        internal EditableMonitoringImportPhoto[] Photos { get; }
    }
}
