/*
 * Task commands with explicit contiguous values 0 to 17, covering forms, monitorings, orders, Pos,
 * inventory and Sbt audits, goods returns, booking sheets and trade asset service; the next free
 * value is 18.
 */
namespace Ixritec.BusinessLayer.Tasks
{
    public enum TaskCommand // Ensure matches TaskCore.TaskCoreCommand
    {
        Empty = 0,
        FormAnswer = 1,
        MonitoringAnswer = 2,
        NewOrder = 3,
        TargetAchievement = 4,
        FullPosAudit = 5,
        InventoryAudit = 6,
        FullBlindPosAudit = 7,
        NewGoodsReturn = 8,
        NewOrderDocumentOfSpecType = 9,
        SbtFullAudit = 10,
        SbtPartialAudit = 11,
        BookingSheet = 12,
        InventoryAuditPhysical = 13,
        PartialPosAudit = 14,
        PartialBlindPosAudit = 15,
        TradeAssetService = 16,
        TradeAssetServiceWithSparePartsEvidence = 17
    }
}
