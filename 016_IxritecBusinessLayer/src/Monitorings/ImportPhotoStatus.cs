/*
 * Photo import progress states New, Uploaded and Analyzed, valued 0 to 2.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum ImportPhotoStatus
    {
        New,
        Uploaded,
        Analyzed
    }
}
