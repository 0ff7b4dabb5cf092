/*
 * Three statuses; FinishedByDigitalMerchandising aliases Completed as value 2.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum DigitalProcessStatus
    {
        NotMarked,
        Pending,
        Completed,
        FinishedByDigitalMerchandising = Completed,
    }
}
