/*
 * Lists warehouses keyed by STO_ID over the Stock table, with no fixed condition beyond the
 * filters that are passed in. Load builds a full Warehouse for each id, and that runs its own
 * Stock query. LoadItems takes only WarehouseCollectionFilterBuilder.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class WarehouseCollection: BusinessObjectCollection<int, Warehouse>
    {
        #region Constructors and Destructors

        /// <summary>
        /// Key column STO_ID and source table Stock. No parameters and no base condition.
        /// </summary>
        public WarehouseCollection()
            : base("STO_ID", "Stock")
        {
        }


        #endregion


        #region Public Methods
        public Warehouse GetWarehouse(int warehouseInternalId)
        {
            return GetObjectByInternalId(warehouseInternalId);
        }

        public Warehouse GetWarehouseAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Hides the base LoadItems so that only the warehouse filter builder can be passed.
        /// </summary>
        public new IEnumerable<int> LoadItems(WarehouseCollectionFilterBuilder filterBuilder)
        {
            return base.LoadItems(filterBuilder);
        }

        #endregion


        #region Protected Methods
        /// <summary>
        /// The Warehouse constructor throws RecordNotFoundException if the Stock row no longer
        /// exists.
        /// </summary>
        protected override Warehouse Load(int primaryKey)
        {
            return new Warehouse(primaryKey);
        }
        #endregion
    }
}
