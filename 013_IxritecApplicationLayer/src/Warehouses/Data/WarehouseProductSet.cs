/*
 * Product sets in a warehouse view: all, load or unload.
 */
namespace Ixritec.ApplicationLayer.Warehouses.Data
{
    public enum WarehouseProductSet
    {
        All,
        Load,
        Unload
    }
}
