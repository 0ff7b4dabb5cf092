/*
 * Restricts a product query to products found in a customerProductCodeRow common table expression:
 * products that carry a given customer product code, belong to the given sales team, and whose
 * code is owned by the requested customer or one of its ancestors in that team's customer tree.
 */
namespace Ixritec.BusinessLayer.Products.Filters
{
    using Infrastructure;
    using Infrastructure.Database.DbWrappers;

    /// <summary>
    /// Represents the instance that allows to filter product by their associated customer code.
    /// </summary>
    internal class CustomerCodeFilter : Filter
    {
        internal const string ProductsWithCustomerCodeWithStatement = @"
                        WITH customerProductCodeRow(Prd_Id) AS 
                        (
                              SELECT DISTINCT CustomerProductCode.PRD_ID as ProductInternalId
                              FROM CustomerProductCode
                              JOIN Product AS Main ON Main.PRD_ID = CustomerProductCode.PRD_ID
                              JOIN ProductST ON ProductST.PRD_ID = Main.PRD_ID
                                  AND ProductST.ST_ID = @salesTeamId 
                              WHERE CustomerProductCode.CPC_Value = @customerProductCode
                                  AND EXISTS (
                                      SELECT 1
                                      FROM CustomerST AS RequestedCustomerST
                                      JOIN CustomerST AS ParentCustomerST ON CustomerProductCode.CUS_ID = ParentCustomerST.CUS_ID
                                      WHERE RequestedCustomerST.ST_ID = @salesTeamId 
                                          AND RequestedCustomerST.CUS_ID = @customerId
                                          AND RequestedCustomerST.CST_IDPATH LIKE ParentCustomerST.CST_IDPATH || '%'
                                          AND ParentCustomerSt.ST_ID = RequestedCustomerST.ST_ID
                                      )
                              ORDER BY PRD_NAME
                        )";

        /// <summary>
        /// Creates new instance of CustomerCodeFilter class.
        /// </summary>
        internal CustomerCodeFilter(string primaryKeyField) : base(
            $@" and {primaryKeyField} in (select customerProductCodeRow.Prd_Id from customerProductCodeRow)")
        {

        }
    }
}
