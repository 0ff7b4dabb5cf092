/*
 * Loads one Stock row by internal id in the constructor and copies its columns into properties.
 * The wholesaler, the user and the product availabilities are created only when first read. The
 * constructor throws RecordNotFoundException when no row matches. AddProducts and RemoveProducts
 * hand this warehouse to new editable load and unload objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.Warehouses.Repository;

namespace Ixritec.BusinessLayer.Warehouses
{
    public class Warehouse
    {
        #region Constants and Fields

        /// <summary>
        /// The column aliases are the names that FillFieldsFromDataReader reads, so renaming one
        /// breaks the mapping.
        /// </summary>
        private const string SqlStatement = @"
         select Stock.STO_ID as WarehouseInternalId,
                Stock.STO_RealID as Id,
                Stock.STO_Name as Name,
                Stock.STO_Type as Type,
                Stock.USR_ID as UserId,
                Stock.DST_Id as WholesalerId
         from Stock as Stock
         where Stock.STO_ID = @stoId limit 1";

        /// <summary>
        /// Set in FillFieldsFromDataReader. Reading Wholesaler or User before the constructor has
        /// finished would fail.
        /// </summary>
        private Lazy<Customer> _wholesaler;
        private Lazy<User> _user;
        private Lazy<ProductAvailabilityCollection> _productAvailabilities;

        #endregion


        #region Public Constructors

        public Warehouse(int warehouseInternalId)
        {
            DbParameter stoId = new DbIntParameter("stoId", warehouseInternalId);
            // The using block disposes the row once its fields have been copied.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true, stoId))
            {
                // No row for the id means the warehouse does not exist, so the object is never
                // created.
                if (row == null)
                {
                    throw new RecordNotFoundException();
                }
                FillFieldsFromDataReader(row);
            }
            // The lambda captures this. The collection, and its query parameter built from
            // WarehouseInternalId, exist only after ProductAvailabilities is first read.
            _productAvailabilities = new Lazy<ProductAvailabilityCollection>(() => new ProductAvailabilityCollection(this));
        }

        #endregion


        #region Public Properties

        public int WarehouseInternalId { get; internal set; }

        public string Id { get; internal set; }

        public string Name { get; internal set; }

        public Customer Wholesaler
        {
            get { return _wholesaler.Value; }
        }

        public WarehouseType Type { get; internal set; }

        public ProductAvailabilityCollection ProductAvailabilities
        {
            get { return _productAvailabilities.Value; }
        }

        internal User User
        {
            get { return _user.Value; }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Returns a new load object on every call.
        /// </summary>
        public EditableLoad AddProducts()
        {
            return new EditableLoad(this);
        }

        /// <summary>
        /// Returns a new unload object on every call.
        /// </summary>
        public EditableUnload RemoveProducts()
        {
            return new EditableUnload(this);
        }

        #endregion


        #region Private Methods

        private void FillFieldsFromDataReader(DbDataReaderRow newReaderRow)
        {
            // A null id becomes 0.
            WarehouseInternalId = newReaderRow.GetIntValue("WarehouseInternalId").GetValueOrDefault();
            Id = newReaderRow.GetStringValue("Id", true);
            Name = newReaderRow.GetStringValue("Name", true);
            // The stored text goes through the converter's reverse lookup. Text that matches no
            // known type, null included, makes First throw InvalidOperationException, so the
            // constructor fails.
            string dbType = newReaderRow.GetStringValue("Type", true);
            var typeConverter = new WarehouseTypeToDbValueConverter();
            Type = typeConverter.Convert(dbType);
            var wholesalerId = newReaderRow.GetIntValue("WholesalerId");
            // A null WholesalerId gives a null Wholesaler without any query. Otherwise the
            // Customer is built on first access.
            _wholesaler = new Lazy<Customer>(() => wholesalerId == null
                                                       ? null
                                                       : new Customer(wholesalerId.Value));
            var userId = newReaderRow.GetIntValue("UserId");
            // A null UserId gives a null User. Otherwise the User is built on first access.
            _user = new Lazy<User>(() => userId == null
                                             ? null
                                             : new User(userId.Value));
        }

        #endregion

    }
}
