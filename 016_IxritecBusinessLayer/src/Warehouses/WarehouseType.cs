using Newtonsoft.Json;
using System.ComponentModel;

namespace Ixritec.BusinessLayer.Warehouses
{
    /// <summary>
    /// Тип склада
    /// </summary>
    [JsonConverter(typeof(DalleZo.Core.Implementations.Serialization.EnumJsonConverter))]
    public enum WarehouseType
    {
        /// <summary>
        /// Прямой склад
        /// </summary>
        [Description("Прямой склад")]
        DirectWarehouse,
        /// <summary>
        /// Склад оптового продавца
        /// </summary>
        [Description("Склад оптового продавца")]
        WholesalerWarehouse,
        /// <summary>
        /// Склад автолавки в ходовым товаром
        /// </summary>
        [Description("Склад автолавки в ходовым товаром")]
        VanSalesWarehouseForGoodsForSales,
        /// <summary>
        /// Склад автолавки с возвращеным ненадлежащего качества (НК) товаром
        /// </summary>
        [Description("Склад автолавки с возвращеным ненадлежащего качества (НК) товаром")]
        VanSalesWarehouseForReturnedBadGoods,
        /// <summary>
        /// Склад автолавки с возвращеным надлежащего качества (НК) товаром
        /// </summary>
        [Description("Склад автолавки с возвращеным надлежащего качества (НК) товаром")]
        VanSalesWarehouseForReturnedGoodGoods,
        /// <summary>
        /// Склад для отходов (макулатуре)
        /// </summary>
        [Description("Склад для отходов (макулатуре)")]
        Scraps,
        /// <summary>
        /// Склад автолавки с другой продукцией
        /// </summary>
        [Description("Склад автолавки с другой продукцией")]
        VanSalesWarehouseForOtherProducts
    }
}
