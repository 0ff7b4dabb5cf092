/*
 * Looks up, for one product and one customer and sales team pair, the earliest assortment row that
 * becomes valid after the current day, and reports that row's status label and color from the
 * assortment-row-status code list. GetValue and GetValueWithColor run the same parameterized
 * SQLite query and differ only in whether the color is returned. The assortment mode from
 * Configuration decides whether the product is matched by its product category or through a
 * product hierarchy of a given type. The customer's typology node is taken from a temporary change
 * request for the current answer first, then from a pending change request, then from the stored
 * assignment. For list sorting, GetSortingField returns two ORDER BY expressions built from
 * SortingStatement, a correlated copy of the query that reads the product from the outer query and
 * binds its own named parameters.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Customers.Assortment;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   /// <summary>
   /// Keeps no instance state of its own, so every value is read fresh from the database on each
   /// call and can change between calls if the data or the current day changes.
   /// </summary>
   internal class AssortmentNextStatusStaticColumn : TextStaticColumn, IStaticColumnWithColor
   {
      internal const string NextStatusStatement = @"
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
          order by AssortmentRow.ASSR_ValidFrom asc limit 1";

      /// <summary>
      /// Both ids are only forwarded to the base class.
      /// </summary>
      internal AssortmentNextStatusStaticColumn(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId)
      {
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.AssortmentNextStatus;

      internal override string GetSortingField()
      {
         // The string depends only on static data, so every instance returns the same text.
         return SortingStatementForNextStatus;
      }

      /// <summary>
      /// Returns the code-list label (CL_TParam) of the product's next upcoming assortment status
      /// for the answer's customer and sales team, or null when the query finds no qualifying row.
      /// </summary>
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         string result = null;

         // Names match the @ placeholders in the SQL below without the prefix. Customer and sales
         // team come from the answer and its monitoring definition.
         var dbParameters = new List<DbParameter>();
         dbParameters.Add(new DbIntParameter("productInternalId", product.ProductInternalId));
         dbParameters.Add(new DbIntParameter("customerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));
         dbParameters.Add(new DbIntParameter("salesTeamId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId));
         // The query wraps this value in date(), so only the calendar day counts. With today at
         // day 10 and rows valid from days 10, 15 and 20, the day-10 row fails the strict
         // greater-than and the day-15 row is returned.
         dbParameters.Add(new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()));
         // Fixes which hierarchy type the query treats as the typology hierarchy.
         dbParameters.Add(new DbIntParameter("typologyIntType", AssortmentTypology.IntType));
         // Selects the code list whose CL_KEY is matched against ASSR_AssortmentStatus to get the
         // label and color.
         dbParameters.Add(new DbIntParameter("assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus));
         // When no temporary change request carries this GUID, that outer join finds nothing and
         // the pending change request or the stored assignment decides the typology.
         dbParameters.Add(new DbGuidParameter("temporaryAnswerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId));
         // Chooses how the product is tied to the customer's assortment assignment. A null type
         // makes the query match by product category, and a hierarchy type makes it match through
         // Prod2Hierarchy in the sales team's hierarchy of that type. A mode not listed here adds
         // no hierarchyIntType parameter.
         switch (Configuration.AssortmentMode)
         {
            case AssortmentMode.ProductHierarchy:
               // Null turns on the ProdCat join and turns off the product hierarchy joins. In
               // SQLite the IS comparisons are null-safe, so only assignments whose
               // HIE_ID_Category and HIN_ID_Category are null can then match.
               dbParameters.Add(new DbIntParameter("hierarchyIntType", null));
               break;
            case AssortmentMode.BrandHierarchy:
               // Matches the product through Prod2Hierarchy in the sales team's hierarchy whose
               // HIE_IntType is ProductBrand.IntType. ProdCat.PRC_ID stays null, so matching
               // assignments must have a null PRC_ID.
               dbParameters.Add(new DbIntParameter("hierarchyIntType", ProductBrand.IntType));
               break;
            case AssortmentMode.AssortmentProductHierarchy:
               // Same path as the brand case, but through the sales team's hierarchy of type
               // AssortmentProductCategory.IntType.
               dbParameters.Add(new DbIntParameter("hierarchyIntType", AssortmentProductCategory.IntType));
               break;
         }
         // The typology node must sit directly under the customer's assortment banner node
         // (HIN_SuperID), and its HIN_ID comes from whichever source supplied the typology
         // hierarchy. An assortment counts only if it is valid today, with null bounds treated as
         // open. A row counts only if it belongs to a Consolidated header, because a missing
         // header makes ASSH_ID compare against null. WHERE ASSR_ID is not null drops combinations
         // without a future row, and ORDER BY ASSR_ValidFrom with limit 1 keeps the earliest.
         using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(@"select CodelistStatus.CL_TParam as Name,
                                     CodelistStatus.CL_Color as Color 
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
            // A null reader means no row qualified, which leaves result null. The using block
            // disposes the reader after the value is read.
            if (reader != null)
            {
               // Name is null in SQL when the row's ASSR_AssortmentStatus has no entry in the code
               // list, because that join is an outer join.
               result = reader.GetStringValue("Name", true);
            }
         }
         // Callers cannot tell from a null result whether no future row exists or no label was
         // found.
         return result;
      }

      /// <summary>
      /// Same lookup as GetValue. It returns the label as Item1 and the code-list color as Item2,
      /// or a null tuple when no upcoming row exists.
      /// </summary>
      public Tuple<string, string> GetValueWithColor(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         Tuple<string, string> result = null;

         // Binds the same values as GetValue, so for the same answer and product both methods
         // evaluate the same rows.
         var dbParameters = new List<DbParameter>();
         dbParameters.Add(new DbIntParameter("@productInternalId", product.ProductInternalId));
         dbParameters.Add(new DbIntParameter("customerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId));
         dbParameters.Add(new DbIntParameter("salesTeamId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId));
         dbParameters.Add(new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()));
         dbParameters.Add(new DbIntParameter("typologyIntType", AssortmentTypology.IntType));
         // The code-list id decides both columns read below. Label and color therefore come from
         // one code-list entry.
         dbParameters.Add(new DbIntParameter("@assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus));
         dbParameters.Add(new DbGuidParameter("temporaryAnswerId", historicalMonitoringAnswerStorageProxy.MonitoringAnswer.TemporaryAnswerInternalId));
         // Same mode-to-hierarchy-type mapping as in GetValue. The two switches have to stay in
         // step, or the two methods can settle on different assortment rows.
         switch (Configuration.AssortmentMode)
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
         // Same query text as in GetValue, with CL_Color read as well.
         using (var reader = DatabaseContext.Current.Database.ExecuteQueryTopOne(@"select CodelistStatus.CL_TParam as Name,
                                     CodelistStatus.CL_Color as Color 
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
            if (reader != null)
            {
               // Both strings come from the same code-list row, so the color always belongs to the
               // returned label, and either can be null if that outer join found no entry.
               result = new Tuple<string, string>(reader.GetStringValue("Name", true), reader.GetStringValue("Color", true));
            }
         }
         return result;
      }

      /// <summary>
      /// Correlated variant of the query for use inside ORDER BY subqueries. The product is taken
      /// from the outer query's Product.PRD_ID, and the typology hierarchy type and code-list id
      /// are written in as literals when the type is initialized. The remaining inputs use their
      /// own parameter names. Static field initializers run in textual order, so this field has to
      /// stay above SortingStatementForNextStatus. If it were moved below, it would still be null
      /// when interpolated, which yields an empty string, and the sort expressions would lose their
      /// FROM clause.
      /// </summary>
      internal static string SortingStatement = $@"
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
                     on AssortmentProduct.PRD_ID = Product.PRD_ID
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
                     on TemporaryAssortmentToCustomerChangeRequest.GuID = @monitoringAnswerTemporaryId
                    and TemporaryAssortmentToCustomerChangeRequest.PRC_ID is ProdCat.PRC_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIE_ID_Category is Prod2Hierarchy.HIE_ID
                    and TemporaryAssortmentToCustomerChangeRequest.HIN_ID_Category is Prod2Hierarchy.HIN_ID
                   join Hierarchy as TypologyHierarchy
                     on TypologyHierarchy.HIE_IntType = {AssortmentTypology.IntType}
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
                    and Coalesce(date(Assortment.ASS_ValidFrom), date(@currentDateTimeSorting)) <= date(@currentDateTimeSorting) 
                    and Coalesce(date(Assortment.ASS_ValidTill), date(@currentDateTimeSorting)) >= date(@currentDateTimeSorting)
                   left outer join AssortmentHeader
                     on AssortmentHeader.ASS_ID = Assortment.ASS_ID
                    and AssortmentHeader.ASSH_Status = 'Consolidated'
                   left outer join AssortmentRow 
                     on AssortmentRow.ASS_ID = Assortment.ASS_ID 
                    and AssortmentRow.PRD_ID = AssortmentProduct.PRD_ID
                    and AssortmentRow.HIE_ID_Typology = TypologyHierarchyNode.HIE_ID
                    and AssortmentRow.HIN_ID_Typology = TypologyHierarchyNode.HIN_ID 
                    and AssortmentRow.ASSH_ID = AssortmentHeader.ASSH_ID
                    and date(AssortmentRow.ASSR_ValidFrom) > date(@currentDateTimeSorting)
                   left outer join Codelist as CodelistStatus
                     on CodelistStatus.CL_ID = {(int)CodelistItemId.AssortmentRowStatus}
                    and CodelistStatus.CL_KEY = AssortmentRow.ASSR_AssortmentStatus
              where CustomerST.CUS_ID = @customerIdForSorting
                and CustomerST.ST_ID = @salesTeamIdForSorting
                and AssortmentRow.ASSR_ID is not null
          order by AssortmentRow.ASSR_ValidFrom asc limit 1";

      /// <summary>
      /// The first key is 1 when the upcoming status has a code-list sequence number and 0 when it
      /// has none. Sorted desc, products with a sequenced next status come first, and a product
      /// with no upcoming row yields a NULL subquery, which SQLite orders after both. The second
      /// key left-pads the sequence number to ten characters so that text order follows numeric
      /// order: 7 becomes 0000000007 and sorts before 0000000012, whereas unpadded 7 would sort
      /// after 12. Appending an underscore and the label breaks ties between equal sequence numbers
      /// by name.
      /// </summary>
      private static readonly string SortingStatementForNextStatus =
$@"
         (select (case when(CodelistStatus.CL_SeqNo is null) THEN 0
                       ELSE 1 
                  END) {SortingStatement}) desc, 
         (select substr('0000000000'||coalesce(CodelistStatus.CL_SeqNo,''), -10, 10)|| '_' || CodelistStatus.CL_TParam {SortingStatement})";
   }
}
