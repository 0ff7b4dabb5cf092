/*
 * Warehouse screen state: overview, loading or unloading.
 */
namespace Ixritec.ApplicationLayer.Warehouses
{
    public enum WarehouseStatus
    {
        Overview,
        Loading,
        Unloading
    }
}
