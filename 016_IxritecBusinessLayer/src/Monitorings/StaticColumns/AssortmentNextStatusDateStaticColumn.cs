/*
 * Provides a date-typed monitoring column that, for one product in a monitoring answer, holds the
 * start date of the earliest assortment row beginning after today. GetValue runs a single-row
 * query to get the value shown for each product. GetSortingField returns an SQL fragment that
 * orders product lists by that same date. GetValue depends on the customer, sales team and
 * temporary answer id taken from the historical answer proxy, on the configured assortment mode,
 * and on the current date.
 */
using System;
using System.Collections.Generic;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers.Assortment;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
    internal class AssortmentNextStatusDateStaticColumn : DateStaticColumn
    {
        internal AssortmentNextStatusDateStaticColumn(int monitoringId, int monitoringRowId)
            : base(monitoringId, monitoringRowId)
        {
        }

        /// <summary>
        /// Builds two ORDER BY keys. The first is 1 when the subquery yields no date and 0
        /// otherwise, so in ascending order products with an upcoming date come before those
        /// without. The second is the date itself.
        /// AssortmentNextStatusStaticColumn.SortingStatement is appended right after the select
        /// list, so it has to supply the rest of each subquery, and the subquery is written out
        /// once per key.
        /// </summary>
        private static readonly string SortingStatementForNextStatus = @"
      (case when((select AssortmentRow.ASSR_ValidFrom " + AssortmentNextStatusStaticColumn.SortingStatement + @") is null) THEN 1 ELSE 0 END), (select AssortmentRow.ASSR_ValidFrom " + AssortmentNextStatusStaticColumn.SortingStatement + ")";

        internal override MonitoringStaticColumnType StaticColumnType
        {
            get { return MonitoringStaticColumnType.AssortmentNextStatusDate; }
        }

        internal override string GetSortingField()
        {
            return SortingStatementForNextStatus;
        }

        /// <summary>
        /// Returns the ValidFrom of the earliest assortment row that starts strictly after today
        /// for this product, customer and sales team, or null when no such row exists.
        /// </summary>
        internal override Nullable<DateTime> GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            Nullable<DateTime> assortmentRowValidFrom = null;
            List<DbParameter> dbParameters = new List<DbParameter>();
            dbParameters.Add(new DbIntParameter("productInternalId", product.ProductInternalId));
            dbParameters.Add(new DbIntParameter("customerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));
            dbParameters.Add(new DbIntParameter("salesTeamId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId));
            // Dates are compared by day only in the query, so the time of day of the current
            // moment does not affect which rows count as upcoming.
            dbParameters.Add(new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()));
            dbParameters.Add(new DbIntParameter("typologyIntType", AssortmentTypology.IntType));
            dbParameters.Add(new DbIntParameter("assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus));
            dbParameters.Add(new DbGuidParameter("temporaryAnswerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId));

            // The assortment mode decides how the product is linked to an assortment category. A
            // null hierarchyIntType makes the query match on the product's category (ProdCat). A
            // non-null value makes it match on the product's node in the hierarchy of that type
            // instead.
            AssortmentMode assortmentMode = Configuration.AssortmentMode;
            switch (assortmentMode)
            {
                case AssortmentMode.ProductHierarchy:
                    dbParameters.Add(new DbIntParameter("hierarchyIntType", null));
                    break;
                case AssortmentMode.BrandHierarchy:
                    dbParameters.Add(new DbIntParameter("hierarchyIntType", ProductBrand.IntType));
                    break;
                case AssortmentMode.AssortmentProductHierarchy:
                    dbParameters.Add(new DbIntParameter("hierarchyIntType", AssortmentProductCategory.IntType));
                    break;
            }

            // Walks from the customer's sales-team record to the product's category or hierarchy
            // node, then to the customer's typology for that category. The typology comes from
            // this answer's temporary change request first, then a pending change request, then
            // the base assignment, and its node must sit under the customer's assortment banner.
            // Only assortments valid today, with missing bounds treated as open, and rows of
            // consolidated headers starting after today qualify. The IS comparisons treat two
            // nulls as equal, so the category columns match on either path. Example: today is the
            // 10th and rows start on the 10th, 12th and 15th; the 12th is returned.
            using (DbDataReaderRow reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
        @"select AssortmentRow.ASSR_ValidFrom as DateFrom 
              from CustomerST
                   left outer join ProdCat 
                     on @hierarchyIntType is null
                   left outer join Hierarchy as ProductHierarchy
                     on @hierarchyIntType is not null 
                    and ProductHierarchy.HIE_IntType = @hierarchyIntType
                    and ProductHierarchy.ST_ID = CustomerST.ST_ID     
                   left outer join HierarchyNode as ProductHierarchyNode
                     on ProductHierarchyNode.HIE_ID = ProductHierarchy.HIE_ID
                   left outer join Prod2Hierarchy
                     on Prod2Hierarchy.HIE_ID = ProductHierarchyNode.HIE_ID
                    and Prod2Hierarchy.HIN_ID = ProductHierarchyNode.HIN_ID
                   join Product as AssortmentProduct
                     on AssortmentProduct.PRD_ID = @productInternalId
                    and (   AssortmentProduct.PRD_ID = Prod2Hierarchy.PRD_ID                     
                         or AssortmentProduct.PRC_ID = ProdCat.PRC_ID)
                   left outer join AssortmentToCustomer
                     on AssortmentToCustomer.ST_ID = CustomerST.ST_ID
		              and AssortmentToCustomer.CUS_ID = CustomerST.CUS_ID
                    and AssortmentToCustomer.PRC_ID is ProdCat.PRC_ID
                    and AssortmentToCustomer.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and AssortmentToCustomer.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   left outer join AssortmentToCustomerChangeRequest
                     on AssortmentToCustomerChangeRequest.ST_ID = CustomerST.ST_ID
		              and AssortmentToCustomerChangeRequest.CUS_ID = CustomerST.CUS_ID
                    and AssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and AssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and AssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   left outer join TemporaryAssortmentToCustomerChangeRequest
                     on TemporaryAssortmentToCustomerChangeRequest.GuID = @temporaryAnswerId
                    and TemporaryAssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   join Hierarchy as TypologyHierarchy
                     on TypologyHierarchy.HIE_IntType = @typologyIntType
                    and TypologyHierarchy.ST_ID = CustomerST.ST_ID
                    and TypologyHierarchy.HIE_ID = coalesce(TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology, 
                                                            AssortmentToCustomerChangeRequest.HIE_ID_Typology, 
                                                            AssortmentToCustomer.HIE_ID_Typology)
                   join HierarchyNode as TypologyHierarchyNode
                     on TypologyHierarchyNode.HIE_ID = TypologyHierarchy.HIE_ID
                    and TypologyHierarchyNode.HIE_ID = CustomerST.HIE_ID_AssortmentBanner
                    and TypologyHierarchyNode.HIN_SuperID = CustomerST.HIN_ID_AssortmentBanner
                    and TypologyHierarchyNode.HIN_ID = (case when TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                               then TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                             when AssortmentToCustomerChangeRequest.HIE_ID_Typology is not null
                                                               then AssortmentToCustomerChangeRequest.HIN_ID_Typology_New
                                                             else AssortmentToCustomer.HIN_ID_Typology
                                                        end) 
                   join Assortment
                     on Assortment.ST_ID = CustomerST.ST_ID
                    and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTime)) <= date(@currentDateTime) 
                    and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTime)) >= date(@currentDateTime)
                   left outer join AssortmentHeader
                     on AssortmentHeader.ASS_ID = Assortment.ASS_ID
                    and AssortmentHeader.ASSH_Status = 'Consolidated'
                   left outer join AssortmentRow 
                     on AssortmentRow.ASS_ID = Assortment.ASS_ID 
                    and AssortmentRow.PRD_ID = AssortmentProduct.PRD_ID
                    and AssortmentRow.HIE_ID_Typology = TypologyHierarchyNode.HIE_ID
                    and AssortmentRow.HIN_ID_Typology = TypologyHierarchyNode.HIN_ID 
                    and AssortmentRow.ASSH_ID = AssortmentHeader.ASSH_ID
                    and date(AssortmentRow.ASSR_ValidFrom) > date(@currentDateTime)
                   left outer join Codelist as CodelistStatus
                     on CodelistStatus.CL_ID = @assortmentRowStatus
                    and CodelistStatus.CL_KEY = AssortmentRow.ASSR_AssortmentStatus
              where CustomerST.CUS_ID = @customerId
                and CustomerST.ST_ID = @salesTeamId
                and AssortmentRow.ASSR_ID is not null
          order by AssortmentRow.ASSR_ValidFrom asc limit 1", true, dbParameters.ToArray()))
            {
                // A null reader means no row qualified, so the method returns null unchanged.
                if (reader != null)
                {
                    assortmentRowValidFrom = reader.GetDateTimeValue("DateFrom");
                }
            }
            return assortmentRowValidFrom;
        }
    }
}
