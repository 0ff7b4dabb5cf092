/*
 * Gives a monitoring column the customer-specific code of a product within a sales team. One SQL
 * text is run per product to read the value, and another is handed to an outer query over Product
 * as an ordering expression. Both pick the code by the same rule: among sales-team customers whose
 * path is a prefix of the target customer's path and who have a code for the product, the one with
 * the longest path wins. Values read are cached per product for the life of the instance.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductCodeStaticColumn : TextStaticColumn
   {
      private const string ProductCodeStatementForSorting = @"
         (select CustomerProductCode.CPC_VALUE 
           from CustomerST as CustST 
                join CustomerProductCode
                  on (    CustomerProductCode.PRD_ID = Product.PRD_ID
                      and CustomerProductCode.CUS_ID = CustST.CUS_ID) 
          where CustST.ST_ID = @salesTeamIdForSorting 
            and (select CustomerST.CST_IDPath 
                   from Customer as Customer
                        left outer join CustomerST as CustomerST
                          on CustomerST.CUS_ID = Customer.CUS_ID
                         and CustomerST.ST_ID = @salesTeamIdForSorting
                  where Customer.CUS_DISTRIB = 0 
                    and Customer.CUS_ID = @customerIdForSorting) like CustST.CST_IDPath || '%' 
                   order by length(CustST.CST_IDPath) desc limit 1)";

      private const string SortingStatementForProductCode = @"
      (case when(
         (select CustomerProductCode.CPC_VALUE 
           from CustomerST as CustST 
                join CustomerProductCode
                  on (    CustomerProductCode.PRD_ID = Product.PRD_ID
                      and CustomerProductCode.CUS_ID = CustST.CUS_ID) 
          where CustST.ST_ID = @salesTeamIdForSorting 
            and (select CustomerST.CST_IDPath 
                   from Customer as Customer
                        left outer join CustomerST as CustomerST
                          on CustomerST.CUS_ID = Customer.CUS_ID
                         and CustomerST.ST_ID = @salesTeamIdForSorting
                  where Customer.CUS_DISTRIB = 0 
                    and Customer.CUS_ID = @customerIdForSorting) like CustST.CST_IDPath || '%' 
                   order by length(CustST.CST_IDPath) desc limit 1) is null) THEN 1 ELSE 0 END), 
         (select CustomerProductCode.CPC_VALUE 
           from CustomerST as CustST 
                join CustomerProductCode
                  on (    CustomerProductCode.PRD_ID = Product.PRD_ID
                      and CustomerProductCode.CUS_ID = CustST.CUS_ID) 
          where CustST.ST_ID = @salesTeamIdForSorting 
            and (select CustomerST.CST_IDPath 
                   from Customer as Customer
                        left outer join CustomerST as CustomerST
                          on CustomerST.CUS_ID = Customer.CUS_ID
                         and CustomerST.ST_ID = @salesTeamIdForSorting
                  where Customer.CUS_DISTRIB = 0 
                    and Customer.CUS_ID = @customerIdForSorting) like CustST.CST_IDPath || '%' 
                   order by length(CustST.CST_IDPath) desc limit 1)";

      /// <summary>
      /// The inner select reads the target customer's path in the sales team, limited to customers
      /// with CUS_DISTRIB = 0. The outer select keeps sales-team rows whose path is a prefix of
      /// that path and that have a code for the product. Example: with matching prefix rows of path
      /// lengths 2 and 4, ordering by length descending with limit 1 returns the length-4 row's
      /// code. If the customer has no path in the team, the like test is null, no row matches and
      /// the result is null.
      /// </summary>
      private const string ProductCodeStatement = @"
         select CustomerProductCode.CPC_VALUE 
           from CustomerST as CustST 
                join CustomerProductCode
                  on (    CustomerProductCode.PRD_ID = @prdId
                      and CustomerProductCode.CUS_ID = CustST.CUS_ID) 
          where CustST.ST_ID = @salesTeamId 
            and (select CustomerST.CST_IDPath 
                   from Customer as Customer
                        left outer join CustomerST as CustomerST
                          on CustomerST.CUS_ID = Customer.CUS_ID
                         and CustomerST.ST_ID = @salesTeamId 
                  where Customer.CUS_DISTRIB = 0 
                    and Customer.CUS_ID = @customerId) like CustST.CST_IDPath || '%' 
                   order by length(CustST.CST_IDPath) desc limit 1";

      /// <summary>
      /// Codes keyed by product internal id. Null results are stored too, so a product without a
      /// code is queried only once.
      /// </summary>
      private readonly Dictionary<int, string> _values;

      public override MonitoringStaticColumnType StaticColumnType
      {
         get { return MonitoringStaticColumnType.ProductCode; }
      }

      internal override string GetSortingField()
      {
         return SortingStatementForProductCode;
      }

      internal ProductCodeStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
         _values = new Dictionary<int, string>();
      }

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // The key holds only the product id, so later calls for the same product return the first
         // stored code, whatever customer or sales team the answer proxy carries.
         if (!_values.ContainsKey(product.ProductInternalId))
         {
            string barCode = DatabaseContext.Current.Database.ExecuteScalar<string>(
               ProductCodeStatement, true,
               new DbIntParameter("@prdId", product.ProductInternalId),
               new DbIntParameter("@salesTeamId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId),
               new DbIntParameter("@customerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));

            _values.Add(product.ProductInternalId, barCode);
         }

         return _values[product.ProductInternalId];
      }
   }
}
