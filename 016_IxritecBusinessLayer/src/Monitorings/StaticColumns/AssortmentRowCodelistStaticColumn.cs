/*
 * Builds a text monitoring column whose value is a codelist entry's CL_TParam, chosen by the
 * codelist ID and the key SQL text given to the constructor. Both the sorting SQL and the
 * per-product lookup query are made by putting those two values in place of the macro tokens. A
 * value is looked up only when a TemporaryAssortmentProductRow exists for the product and for the
 * answer's customer and sales team. Otherwise the result is null.
 */
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal abstract class AssortmentRowCodelistStaticColumn : TextStaticColumn
    {
        private const string MacroForCodelistsClId = "%MACRO_CLID_CODELSITS%";
        private const string MacroForCodelistsClKey = "%MACRO_CLKEY_CODELSITS%";

        /// <summary>
        /// The first expression yields 1 when the codelist lookup is null and 0 otherwise, so an
        /// ascending sort puts rows without a value after rows with one. The second expression then
        /// orders by the value itself, e.g. "B", null, "A" becomes "A", "B", null.
        /// </summary>
        private const string SortingStatement = @"
         (case when((select Codelist.CL_TParam 
                       from Codelist
                      where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
                        and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%) is null) THEN 1 ELSE 0 END), 
         (select Codelist.CL_TParam 
            from Codelist
           where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
             and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%)";

        /// <summary>
        /// The codelist subquery is evaluated for the matching assortment row. Because the key text
        /// is substituted inside this statement, it can refer to TemporaryAssortmentProductRow
        /// columns in scope.
        /// </summary>
        private const string AssortmentowStatement = @"
         select (select Codelist.CL_TParam 
                   from Codelist
                  where Codelist.CL_ID = %MACRO_CLID_CODELSITS%
                    and Codelist.CL_Key = %MACRO_CLKEY_CODELSITS%) as CodelistValue
           from TemporaryAssortmentProductRow
          where TemporaryAssortmentProductRow.ProductId =  @productInternalId
            and TemporaryAssortmentProductRow.CustomerId = @customerInternalId
            and TemporaryAssortmentProductRow.SalesTeamId = @salesTeamInternalId";

        private readonly int _codelistItemId;
        /// <summary>
        /// Raw SQL text inserted verbatim as the CL_Key comparison in both statements, so it must
        /// be a valid SQL expression, not a bare value.
        /// </summary>
        private readonly string _codelistItemStatement;

        internal AssortmentRowCodelistStaticColumn(int monitoringId, int monitoringRowId, int codelistItemId, string codelistItemStatement) :
            base(monitoringId, monitoringRowId)
        {
            _codelistItemId = codelistItemId;
            _codelistItemStatement = codelistItemStatement;
        }

        public override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentRowCodelist1; }
        }

        internal override string GetSortingField()
        {
            // For example, a codelist ID of 5 turns "CL_ID = %MACRO_CLID_CODELSITS%" into "CL_ID =
            // 5". The key macro gets the stored SQL text unchanged.
            return SortingStatement.Replace(MacroForCodelistsClId, _codelistItemId.ToString()).
                Replace(MacroForCodelistsClKey, _codelistItemStatement);
        }

        internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            string retVal = null;
            // Product, customer and sales team are bound as parameters taken from the product and
            // the monitoring answer. Only the first result row is used, and it is disposed when
            // the block ends.
            using (var assortmentRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(AssortmentowStatement.
                Replace(MacroForCodelistsClId, _codelistItemId.ToString()).
                Replace(MacroForCodelistsClKey, _codelistItemStatement),
                true, new DbIntParameter("@productInternalId", product.ProductInternalId),
                new DbIntParameter("@customerInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId),
                new DbIntParameter("@salesTeamInternalId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId)))
            {
                // A missing assortment row leaves null, the same result as a row whose codelist
                // lookup found no entry.
                if (assortmentRow != null)
                {
                    retVal = assortmentRow.GetStringValue("CodelistValue", true);
                }
            }
            return retVal;
        }
    }
}
