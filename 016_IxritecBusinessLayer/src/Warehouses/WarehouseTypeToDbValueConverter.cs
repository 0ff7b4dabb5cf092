/*
 * Maps each WarehouseType value to the text stored in Stock.STO_Type and back, using one static
 * dictionary of seven pairs. The forward direction is a keyed lookup. The reverse direction scans
 * the pairs for an ordinal, case-insensitive match and returns the first match's key. Warehouse
 * uses the reverse direction when reading a Stock row, and WarehouseCollectionFilterBuilder uses
 * the forward direction to build query parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Warehouses
{
    internal class WarehouseTypeToDbValueConverter
    {
        #region Constants and Fields

        /// <summary>
        /// Each constant is the exact text stored for the enum member of the same name. The forward
        /// direction always writes this casing, while the reverse direction accepts any casing.
        /// </summary>
        private const string DirectWarehouse = "LocalWarehouse";
        private const string WholesalerWarehouse = "DistributorWarehouse";
        private const string VanSalesWarehouseForGoodsForSales = "GoodStock";
        private const string VanSalesWarehouseForReturnedBadGoods = "Damaged";
        private const string VanSalesWarehouseForReturnedGoodGoods = "QAInspection";
        /// <summary>
        /// The one-letter values are compared case-insensitively as well, so "s" and "S" both map
        /// to Scraps.
        /// </summary>
        private const string Scraps = "S";
        private const string VanSalesWarehouseForOtherProducts = "O";

        /// <summary>
        /// Static and shared by all instances. The seven keys are distinct enum members and the
        /// seven values are distinct texts, even ignoring case, so each text maps back to exactly
        /// one type. Adding an enum member without adding an entry here makes the forward lookup
        /// throw for that member.
        /// </summary>
        private static readonly Dictionary<WarehouseType, string> Items = new Dictionary
                                                                              <WarehouseType, string>
                                                                              {
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          DirectWarehouse
                                                                                      ,
                                                                                      DirectWarehouse
                                                                                  },
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          WholesalerWarehouse
                                                                                      ,
                                                                                      WholesalerWarehouse
                                                                                  },
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          VanSalesWarehouseForGoodsForSales
                                                                                      ,
                                                                                      VanSalesWarehouseForGoodsForSales
                                                                                  },
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          VanSalesWarehouseForReturnedBadGoods
                                                                                      ,
                                                                                      VanSalesWarehouseForReturnedBadGoods
                                                                                  },
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          VanSalesWarehouseForReturnedGoodGoods
                                                                                      ,
                                                                                      VanSalesWarehouseForReturnedGoodGoods
                                                                                  },
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          Scraps
                                                                                      ,
                                                                                      Scraps
                                                                                  },
                                                                                  {
                                                                                      WarehouseType
                                                                                          .
                                                                                          VanSalesWarehouseForOtherProducts
                                                                                      ,
                                                                                      VanSalesWarehouseForOtherProducts
                                                                                  }
                                                                              };

        #endregion


        #region Methods

        /// <summary>
        /// The indexer throws KeyNotFoundException for a value missing from Items, such as an
        /// integer cast to WarehouseType.
        /// </summary>
        internal string Convert(WarehouseType type)
        {
            return Items[type];
        }

        /// <summary>
        /// Example: "goodstock" compares equal to "GoodStock" when case is ignored, so the result
        /// is VanSalesWarehouseForGoodsForSales. Spaces are not trimmed, so "S " matches nothing.
        /// </summary>
        internal WarehouseType Convert(string type)
        {
            // First throws InvalidOperationException when no pair matches. A null type never
            // compares equal to a non-null value, so null throws as well.
            return Items.First(x => String.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }

        #endregion
    }
}
