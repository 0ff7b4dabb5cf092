/*
 * Stages of an imported photo: new, uploaded, analyzed, imported and saved.
 */
namespace Ixritec.ApplicationLayer.Monitorings
{
    public enum ImportPhotoStatus
    {
        New,
        Uploaded,
        Analyzed,
        Imported,
        Saved
    }
}
