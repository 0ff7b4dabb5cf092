/*
 * Loads one product's minimum must-list terms for a customer from MinimumMustListProductsInternal,
 * restricted to the given sales teams. The constructor calls ListedProducts.InsertListedProducts
 * for each team, appends the team filter and grouping to the base query and reads a single row. It
 * then copies Seqno and the validity dates from that row. A missing row raises
 * RecordNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductMinimumMustListData
    {
        /// <summary>
        /// Merging the rows of several teams yields the lowest Seqno, the earliest ValidFrom and
        /// the latest ValidTill, so the dates cover every matched team row.
        /// </summary>
        private const string MinimumMustListStatement = @"
         select MinimumMustListProductsInternal.CustomerId as CustomerId,
                MinimumMustListProductsInternal.ProductId as ProductId,
                min(MinimumMustListProductsInternal.Seqno) as Seqno,
                min(MinimumMustListProductsInternal.ValidFrom) as ValidFrom,
                max(MinimumMustListProductsInternal.ValidTill) as ValidTill
         from MinimumMustListProductsInternal
        where MinimumMustListProductsInternal.ProductId = @prdId
          and MinimumMustListProductsInternal.CustomerId = @InCusID";

        internal ProductMinimumMustListData(int productId, int customerId, IEnumerable<SalesTeam> salesTeams)
        {
            var database = DatabaseContext.Current.Database;

            // Runs once per team before the query; with no teams nothing runs here.
            foreach (var salesTeam in salesTeams)
            {
                ListedProducts.InsertListedProducts(customerId, salesTeam.SalesTeamInternalId);
            }

            #region Загрузка данных по минимальным обязательным товарам
            var salesTeamIds = salesTeams.Aggregate("", (current, salesTeam) => current + (salesTeam.SalesTeamInternalId.ToString() + ","));
            // Team ids 2 and 5 become " and MinimumMustListProductsInternal.SalesTeamId in (2,5)
            // group by CustomerId, ProductId" after the trailing comma is removed. An empty team
            // list appends nothing.
            salesTeamIds = salesTeamIds != string.Empty ? $" and MinimumMustListProductsInternal.SalesTeamId in ({salesTeamIds.Remove(salesTeamIds.Length - 1)}) group by CustomerId, ProductId" : string.Empty;
            var statement = MinimumMustListStatement + salesTeamIds;

            using (
                var dataReaderRow =
                    database.ExecuteQueryTopOne(statement, true,
                        new DbIntParameter("prdId", productId), new DbIntParameter("InCusID", customerId)))
            {
                if (dataReaderRow == null) throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
            #endregion
        }

        #region Свойства о обязательных для заказа товарах и их параметры
        public int? Seqno { get; private set; }
        public DateTime? ValidFrom { get; private set; }
        public DateTime? ValidTill { get; private set; }
        #endregion

        #region Метод для заполнения полей, на основе входных данных
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            Seqno = dataReaderRow.GetIntValue("Seqno");
            ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
        }
        #endregion
    }
}
