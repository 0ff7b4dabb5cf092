/*
 * Loads one product quota for an order draft and works out which limit applies to the draft's
 * customer and user. The constructor runs a single query keyed by quota id, customer id, user id
 * and the current date. It throws when no row comes back, and otherwise fills the properties from
 * that row. Linked objects (display package, customer group, headquarters customer, territory) are
 * wrapped in Lazy factories and built only on first read. The territory statement is shared with
 * the quota collection, which appends its own condition to it. The spent amount is not stored but
 * fetched from the spending repository on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Territories;

namespace Ixritec.BusinessLayer.Products.Quota
{
    public class ProductQuota
    {
        private readonly ProductQuotaTypeToDbValueConverter _productQuotaTypeToDbValueConverter;
        private readonly ProductQuotaSpendingRepository _spendingRepository;
        /// <summary>
        /// Returns the territory-specific values of the quota territories the order customer is
        /// assigned to. A row is kept only where the user owns the territory as primary or holds a
        /// secondary assignment active today; a null TUS_From or TUS_Till counts as open, so a
        /// secondary with no dates matches. The text ends inside its where clause, so callers must
        /// append conditions that start with "and".
        /// </summary>
        internal const string ProductQuotaTerritoryAssignmentStatement = @"
            select ProductQuotaTerritoryAssignment.PQTA_TerritoryKeeps as TerritoryValue, 
                   ProductQuotaTerritoryAssignment.TER_ID as TerritoryInternalId
              from ProductQuotaTerritoryAssignment
                   join CusTerr
                     on CusTerr.TER_ID = ProductQuotaTerritoryAssignment.TER_ID
                    and CusTerr.CUS_ID = @customerId
                   left outer join UserPrimaryTerritoriesView 
                     on UserPrimaryTerritoriesView.TER_ID = ProductQuotaTerritoryAssignment.TER_ID
                    and UserPrimaryTerritoriesView.USR_ID = @userId
                   left outer join TerritoryUserSecondary 
                     on ProductQuotaTerritoryAssignment.TER_ID = TerritoryUserSecondary.TER_ID 
                    and TerritoryUserSecondary.USR_ID = @userId
                    and Coalesce(date(TerritoryUserSecondary.TUS_From), date(@currentDateTime)) <= date(@currentDateTime)
                    and Coalesce(date(TerritoryUserSecondary.TUS_Till), date(@currentDateTime)) >= date(@currentDateTime)
             where (UserPrimaryTerritoriesView.TER_ID is not null or TerritoryUserSecondary.TER_ID is not null)";
        /// <summary>
        /// Reads the quota row plus at most one territory row. The display unit is the product
        /// package named by PQ_DisplayUnit; when no package has that name, it is the product's
        /// package with the smallest PPU_Qty. Among matching territory rows, primary territories
        /// sort before secondary ones (a null USR_ID sorts as 1), then the smallest
        /// PQTA_TerritoryKeeps wins: primary 50 and primary 30 against secondary 10 yields 30.
        /// </summary>
        private const string SqlStatement = @"
        select ProductQuota.PRD_ID as ProductId,
            ProductQuota.PQ_RealID as Id,
            ProductQuota.PQ_IntType as IntType,
            ProductQuota.PQ_ValidFrom as ValidFrom,
            ProductQuota.PQ_ValidTill as ValidTill,
            ProductQuota.PQ_Value as Value,
            coalesce(DefinedDisplayUnit.PPU_Name, (select ProdPackU.PPU_Name
                                                     from ProdPackU
                                                    where ProdPackU.PRD_ID = ProductQuota.PRD_ID
                                                    order by ProdPackU.PPU_Qty limit 1)) as DisplayUnit,
            ProductQuota.GRP_IDCus as CustomerGroupId,
            ProductQuota.PQ_CustomerHQ as CustomerHQ,
            TerritoryAssignment.TerritoryInternalId as TerritoryInternalId,
            TerritoryAssignment.TerritoryValue as TerritoryValue
        from ProductQuota
            left join ProdPackU as DefinedDisplayUnit
                   on DefinedDisplayUnit.PRD_ID = ProductQuota.PRD_ID
                  and DefinedDisplayUnit.PPU_Name = ProductQuota.PQ_DisplayUnit
            left outer join (" + ProductQuotaTerritoryAssignmentStatement + @"
          and ProductQuotaTerritoryAssignment.PQ_ID = @productQuotaInternalId
             order by (case when (UserPrimaryTerritoriesView.USR_ID is null)
                        then 1
                        else 0
                       end), 
                      ProductQuotaTerritoryAssignment.PQTA_TerritoryKeeps
             limit 1) as TerritoryAssignment
        where ProductQuota.PQ_ID = @productQuotaInternalId";
        /// <summary>
        /// Same text that SqlStatement appends after the shared territory statement to narrow it to
        /// one quota and pick one row.
        /// </summary>
        private const string ProductQuotaTerritoryAssignmentConditionAndOrderBy = @"
          and ProductQuotaTerritoryAssignment.PQ_ID = @productQuotaInternalId
             order by (case when (UserPrimaryTerritoriesView.USR_ID is null)
                        then 1
                        else 0
                       end), 
                      ProductQuotaTerritoryAssignment.PQTA_TerritoryKeeps
             limit 1";

        private readonly OrderDraft _orderDraft;
        /// <summary>
        /// Set in FillFieldsFromDataReader, so it is present after construction, unlike the three
        /// fields below, which stay null when their id column is null.
        /// </summary>
        private Lazy<ProductPackage> _productPackage;
        private Lazy<Territory> _territory;
        private Lazy<CustomerGroup> _customerGroup;
        private Lazy<Customer> _customerHQ;

        internal ProductQuota(int productQuotaInternalId, OrderDraft orderDraft)
        {
            _productQuotaTypeToDbValueConverter = new ProductQuotaTypeToDbValueConverter();
            _spendingRepository = new ProductQuotaSpendingRepository();
            ProductQuotaInternalId = productQuotaInternalId;
            _orderDraft = orderDraft;

            // The query yields either a row or null; the using block disposes the row once its
            // fields have been copied out.
            using (DbDataReaderRow queryResult = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true,
                new DbIntParameter("productQuotaInternalId", productQuotaInternalId),
                new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                new DbIntParameter("userId", orderDraft.User.UserInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())))
            {
                if (queryResult == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(queryResult);
            }
        }

        #region External properties and methods

        public int ProductQuotaInternalId { get; }

        public string Id { get; private set; }

        public ProductQuotaType Type { get; private set; }

        public decimal Value { get; private set; }

        /// <summary>
        /// Not cached: each call asks the spending repository again, passing this quota and the
        /// stored order draft.
        /// </summary>
        public decimal GetSpentValue()
        {
            return _spendingRepository.GetSpentValueForQuota(this, _orderDraft);
        }

        public DateTime? ValidFrom { get; private set; }

        public DateTime? ValidTill { get; private set; }

        public ProductPackage DisplayUnit
        {
            get { return _productPackage.Value; }
        }

        /// <summary>
        /// Null when the quota row has no customer group; otherwise the group is built on first
        /// read.
        /// </summary>
        public CustomerGroup CustomerGroup => _customerGroup?.Value;

        public Customer CustomerHQ => _customerHQ?.Value;

        public Territory Territory => _territory?.Value;

        #endregion

        #region private methods

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null ProductId becomes 0, and that value is captured by the display-unit factory
            // below.
            var productId = dataReaderRow.GetIntValue("ProductId").GetValueOrDefault();
            Id = dataReaderRow.GetStringValue("Id", true);
            string quotaType = dataReaderRow.GetStringValue("IntType", true);
            // The text IntType column is mapped to the enum by the converter.
            Type = _productQuotaTypeToDbValueConverter.Convert(quotaType);
            ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");

            var productPackageUnit = dataReaderRow.GetStringValue("DisplayUnit", true);
            _productPackage = new Lazy<ProductPackage>(() => new ProductPackage(productId, productPackageUnit));

            var customerGroupId = dataReaderRow.GetIntValue("CustomerGroupId");
            if (customerGroupId != null)
            {
                _customerGroup = new Lazy<CustomerGroup>(() => new CustomerGroup(customerGroupId.Value));
            }

            var customerHqId = dataReaderRow.GetIntValue("CustomerHQ");
            if (customerHqId != null)
            {
                _customerHQ = new Lazy<Customer>(() => new Customer(customerHqId.Value));
            }

            var territoryInternalId = dataReaderRow.GetIntValue("TerritoryInternalId");
            // A matched territory row overrides the quota's own value. With TerritoryValue 40 and
            // Value 100 the quota is 40, and without a territory row it is 100. A null in
            // whichever column is chosen gives 0.
            Value = territoryInternalId != null ? dataReaderRow.GetDecimalValue("TerritoryValue").GetValueOrDefault(decimal.Zero) : dataReaderRow.GetDecimalValue("Value").GetValueOrDefault(decimal.Zero);

            if (territoryInternalId != null)
            {
                _territory = new Lazy<Territory>(() => new Territory(territoryInternalId.Value));
            }
        }
        #endregion
    }
}
