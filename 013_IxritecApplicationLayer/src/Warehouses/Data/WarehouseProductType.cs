/*
 * Direction of a warehouse product: load or unload, with no all option.
 */
namespace Ixritec.ApplicationLayer.Warehouses.Data
{
    public enum WarehouseProductType
    {
        Load,
        Unload
    }
}
