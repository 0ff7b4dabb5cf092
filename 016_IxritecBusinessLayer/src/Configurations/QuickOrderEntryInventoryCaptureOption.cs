/*
 * Inventory capture in quick order entry; VanInventoryOnly and VanInventoryAndSmartComments alias
 * values 1 and 2, so each pair behaves identically.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum QuickOrderEntryInventoryCaptureOption
    {
        NoInventory = 0,
        InventoryWithNoParLevels = 1,
        InventoryWithParLevels = 2,
        VanInventoryOnly = InventoryWithNoParLevels,
        VanInventoryAndSmartComments = InventoryWithParLevels,
        AllocateInventoryAscendingRemainderQuantityFirst = 3,
    }
}
