/*
 * Warehouse kinds: direct, wholesaler, scraps, and four van sales warehouses for goods for sale,
 * returned bad goods, returned good goods, and other products.
 */
namespace Ixritec.ApplicationLayer.Warehouses
{
    public enum WarehouseType
    {
        DirectWarehouse,
        WholesalerWarehouse,
        VanSalesWarehouseForGoodsForSales,
        VanSalesWarehouseForReturnedBadGoods,
        VanSalesWarehouseForReturnedGoodGoods,
        Scraps,
        VanSalesWarehouseForOtherProducts
    }
}
