/*
 * Loads one product's listing terms for one customer into read-only properties, merging the
 * ListedProducts rows of the given sales teams into one row. The constructor first runs a
 * preparation step: either on the monitoring answer, or through ListedProducts for each sales
 * team. It then appends a team filter and grouping to ListingStatement, runs the query for a
 * single row and copies the columns into the properties. Static label properties supply the
 * display captions for the six generic reserved fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductListingData
    {
        /// <summary>
        /// The aggregates take the earliest ValidFrom, the latest ValidTill, the lowest
        /// RecommendedPriceMin and the highest RecommendedPriceMax, so the merged row spans all
        /// matched team rows. MustList takes its maximum and the other columns their minimum. The
        /// text ends open so that the team clause can be appended.
        /// </summary>
        private const string ListingStatement = @"
         select ListedProducts.CustomerId as CustomerId,
                ListedProducts.ProductId as ProductId,
                min(ListedProducts.RecommendedPrice) as RecommendedPrice,
                min(ListedProducts.Seqno) as Seqno,
                min(ListedProducts.RecommendedPriceMin) as RecommendedPriceMin,
                max(ListedProducts.RecommendedPriceMax) as RecommendedPriceMax,
                min(ListedProducts.NReserved) as NReserved,
                min(ListedProducts.LReserved) as LReserved,
                min(ListedProducts.TReserved) as TReserved,
                min(ListedProducts.NReserved2) as NReserved2,
                min(ListedProducts.LReserved2) as LReserved2,
                min(ListedProducts.TReserved2) as TReserved2,
                min(ListedProducts.ValidFrom) as ValidFrom,
                max(ListedProducts.ValidTill) as ValidTill,
                max(ListedProducts.MustList) as MustList,
                min(ListedProducts.Note) as Note
         from ListedProducts
        where ListedProducts.ProductId = @prdId
          and ListedProducts.CustomerId = @InCusID";

        internal ProductListingData(int productId, int customerId, IEnumerable<SalesTeam> salesTeams, IMonitoringAnswerInternal monitoringAnswer)
        {
            var database = DatabaseContext.Current.Database;

            // With a monitoring answer, the per-team ListedProducts step is skipped and the
            // answer's own step runs instead. Either step runs before the query is issued.
            if (monitoringAnswer != null)
            {
                monitoringAnswer.SetListedProductsForMonitorings(false);
            }
            else
            {
                foreach (var salesTeam in salesTeams)
                {
                    ListedProducts.InsertListedProducts(customerId, salesTeam.SalesTeamInternalId);
                }
            }

            #region Загрузка данных по листингу
            // Joins the team ids with a trailing comma, so teams 3 and 7 give "3,7,". The next
            // line drops the last comma and wraps the list, giving " and
            // ListedProducts.SalesTeamId in (3,7) group by CustomerId, ProductId". With no teams
            // the string stays empty, and neither the filter nor the grouping is added.
            var salesTeamIds = salesTeams.Aggregate("", (current, salesTeam) => current + (salesTeam.SalesTeamInternalId.ToString() + ","));
            salesTeamIds = salesTeamIds != string.Empty ? $" and ListedProducts.SalesTeamId in ({salesTeamIds.Remove(salesTeamIds.Length - 1)}) group by CustomerId, ProductId" : string.Empty;
            var statement = ListingStatement + salesTeamIds;

            using (
                var dataReaderRow =
                    database.ExecuteQueryTopOne(statement, true,
                        new DbIntParameter("prdId", productId), new DbIntParameter("InCusID", customerId)))
            {
                // No matching row is reported as RecordNotFoundException, so the properties are
                // only ever set from a found row.
                if (dataReaderRow == null) throw new RecordNotFoundException();
                FillFieldsFromDataReader(dataReaderRow);
            }
            #endregion
        }

        #region Свойства о товарах и их параметры
        public decimal? RecommendedPrice { get; private set; }
        public int? Seqno { get; private set; }
        public decimal? RecommendedPriceMin { get; private set; }
        public decimal? RecommendedPriceMax { get; private set; }
        public DateTime? ValidFrom { get; private set; }
        public DateTime? ValidTill { get; private set; }
        public bool? MustList { get; private set; }
        public decimal? DecimalField1 { get; private set; }
        public decimal? DecimalField2 { get; private set; }
        public int? IntegerField1 { get; private set; }
        public int? IntegerField2 { get; private set; }
        public string TextField1 { get; private set; }
        public string TextField2 { get; private set; }
        public string Note { get; private set; }
        #endregion

        #region Лейблы товаров
        /// <summary>
        /// Each label is looked up again on every get and pairs with the generic field of the same
        /// name and number.
        /// </summary>
        public static string TextField1Label => CustomLabelLoader.GetLabel(CustomLabel.ProductListingDataCustomText);
        public static string TextField2Label => CustomLabelLoader.GetLabel(CustomLabel.ProductListingDataCustomText2);
        public static string DecimalField1Label => CustomLabelLoader.GetLabel(CustomLabel.ProductListingDataCustomDecimal);
        public static string DecimalField2Label => CustomLabelLoader.GetLabel(CustomLabel.ProductListingDataCustomDecimal2);
        public static string IntegerField1Label => CustomLabelLoader.GetLabel(CustomLabel.ProductListingDataCustomInteger);
        public static string IntegerField2Label => CustomLabelLoader.GetLabel(CustomLabel.ProductListingDataCustomInteger2);
        #endregion

        #region Метод для заполнения полей, на основе входных данных
        /// <summary>
        /// Copies the aggregated columns into the properties. The reserved columns land under
        /// generic names: NReserved and NReserved2 as decimals, LReserved and LReserved2 as
        /// integers, and TReserved and TReserved2 as text.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            RecommendedPrice = dataReaderRow.GetDecimalValue("RecommendedPrice");
            Seqno = dataReaderRow.GetIntValue("Seqno");
            RecommendedPriceMin = dataReaderRow.GetDecimalValue("RecommendedPriceMin");
            RecommendedPriceMax = dataReaderRow.GetDecimalValue("RecommendedPriceMax");
            ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
            MustList = dataReaderRow.GetBoolValue("MustList");
            DecimalField1 = dataReaderRow.GetDecimalValue("NReserved");
            DecimalField2 = dataReaderRow.GetDecimalValue("NReserved2");
            IntegerField1 = dataReaderRow.GetIntValue("LReserved");
            IntegerField2 = dataReaderRow.GetIntValue("LReserved2");
            TextField1 = dataReaderRow.GetStringValue("TReserved", true);
            TextField2 = dataReaderRow.GetStringValue("TReserved2", true);
            Note = dataReaderRow.GetStringValue("Note", true);
        }
        #endregion
    }
}
