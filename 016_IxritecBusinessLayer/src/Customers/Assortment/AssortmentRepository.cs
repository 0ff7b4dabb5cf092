/*
 * Stores assortment typology change requests for a customer and sales team and builds a per-answer
 * assortment history snapshot, all through SQL run on DatabaseContext.Current.Database. Editing
 * goes through a scratch table keyed by a Guid: ReInitialize copies the persisted requests into
 * it, then SaveAssortmentCategory updates or appends one scratch row per category key.
 * CreateRequestChange writes changed categories straight into the persisted request table,
 * updating a matching row or inserting one with an id from the database id generator.
 * CreateAssortmentHistoryFe replaces an answer's history rows with one row per product found in a
 * consolidated, currently valid assortment row for its resolved typology. Categories are matched
 * on product category, hierarchy and hierarchy node together, compared null-safely so unused parts
 * of the key match as null.
 */
using System;

using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Devices;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Customers.Assortment
{
    internal class AssortmentRepository
    {
        internal const string AssortmentRankingStatusFinal = "Final";

        /// <summary>
        /// Same text as the literal 'Consolidated' that InsertAssortmentHistoryFeStatement compares
        /// ASSH_Status with; the SQL does not read this constant, so changing one does not change
        /// the other.
        /// </summary>
        internal const string AssortmentHeaderStatusConsolidated = "Consolidated";

        /// <summary>
        /// Finds the persisted request for one category key of a customer and sales team. The three
        /// category columns use is instead of =, so a null parameter matches a null column; a key
        /// with only PRC_ID set matches rows whose hierarchy columns are null. The aliases are read
        /// back by name in InsertUpdateChangeRequest and DeleteIfExistsChangeRequest, so renaming
        /// one, ACCHInternaId included, breaks those readers.
        /// </summary>
        private const string SelectAssortmentToCustomerChangeRequestStatement =
        @"
         select ACCH_ID as ACCHInternaId,
                HIE_ID_Typology as TypologyHierarchyId,
                HIN_ID_Typology_Old as OldTypologyHierarchyNodeId,
                HIN_ID_Typology_New as NewTypologyHierarchyNodeId
           from AssortmentToCustomerChangeRequest
          where CUS_ID = @customerId
            and ST_ID = @salesTeamId
            and PRC_ID is @productCategoryId 
            and HIE_ID_Category is @hierarchyId
            and HIN_ID_Category is @hierarchyNodeId";

        /// <summary>
        /// Inserts a persisted request with an id supplied by the caller, not by the database;
        /// InsertUpdateChangeRequest obtains it from the id generator first. Old and new typology
        /// ids may be null.
        /// </summary>
        private const string InsertChangeRequestStatement =
        @"
         insert into AssortmentToCustomerChangeRequest (
            ACCH_ID, 
            CUS_ID, 
            ST_ID, 
            PRC_ID,  
            HIE_ID_Category,
            HIN_ID_Category,
            ACCH_CreatedBy, 
            ACCH_Created, 
            HIE_ID_Typology, 
            HIN_ID_Typology_Old, 
            HIN_ID_Typology_New,
            ACCH_ReqNote)
         VALUES (
            @internalId, 
            @customerInternalId, 
            @salesTeamId, 
            @prodCatId, 
            @hierarchyId, 
            @hierarchyNodeId, 
            @userIdInternalId, 
            @created, 
            @hierarchyTypologyId,
            @oldTypologyId, 
            @newTypologyId,  
            @requestNote);";

        /// <summary>
        /// Rewrites author, time, typology and note of an existing request by id; customer, sales
        /// team and category key stay as inserted, so the row keeps matching the same lookup.
        /// </summary>
        private const string UpdateAssortmentToCustomerChangeRequestStatement =
        @"
         update AssortmentToCustomerChangeRequest 
            set ACCH_CreatedBy = @userIdInternalId, 
                ACCH_Created = @created,
                HIE_ID_Typology = @hierarchyTypologyId, 
                HIN_ID_Typology_Old = @oldTypologyId, 
                HIN_ID_Typology_New = @newTypologyId,
                ACCH_ReqNote = @requestNote
          where ACCH_ID = @internalId";

        /// <summary>
        /// Removes one persisted request by the id that DeleteIfExistsChangeRequest has just looked
        /// up.
        /// </summary>
        private const string DeleteAssortmentToCustomerChangeRequestStatement =
        @"
         delete from AssortmentToCustomerChangeRequest
          where ACCH_ID = @internalId";

        /// <summary>
        /// Clears every scratch row stored under one Guid, whatever customer or category they
        /// belong to.
        /// </summary>
        private const string DeleteTemporaryChangeRequestStatement =
        @"
         delete from TemporaryAssortmentToCustomerChangeRequest
          where GuID = @guidId";

        /// <summary>
        /// Copies all persisted requests of one customer and sales team into the scratch table
        /// under the given Guid, keeping their ACCH_ID values; author, time and note are not part
        /// of the copy.
        /// </summary>
        private const string InitTemporaryChangeRequestStatement =
        @"
         insert into TemporaryAssortmentToCustomerChangeRequest (
            GuID,
            ACCH_ID, 
            CUS_ID, 
            ST_ID, 
            PRC_ID,  
            HIE_ID_Category,
            HIN_ID_Category,
            HIE_ID_Typology, 
            HIN_ID_Typology_Old, 
            HIN_ID_Typology_New)
         select @guidId,
                ACCH_ID, 
                CUS_ID, 
                ST_ID, 
                PRC_ID,  
                HIE_ID_Category,
                HIN_ID_Category,
                HIE_ID_Typology, 
                HIN_ID_Typology_Old, 
                HIN_ID_Typology_New
           from AssortmentToCustomerChangeRequest
          where AssortmentToCustomerChangeRequest.CUS_ID = @customerId
            and AssortmentToCustomerChangeRequest.ST_ID = @salesTeamId";

        /// <summary>
        /// Finds the scratch row for one category key within a Guid; customer and sales team are
        /// not in the filter, so the Guid alone scopes the lookup.
        /// </summary>
        private const string SelectTemporaryChangeRequestStatement =
        @"
         select ACCH_ID as ACCHInternaId
           from TemporaryAssortmentToCustomerChangeRequest
          where GuID = @guidId
            and PRC_ID is @productCategoryId 
            and HIE_ID_Category is @hierarchyId
            and HIN_ID_Category is @hierarchyNodeId";

        /// <summary>
        /// Next scratch id is the largest ACCH_ID under the Guid plus one, and coalesce makes it 1
        /// when the Guid has no rows. Example: rows copied by ReInitialize with ids 4 and 9 give
        /// 10, so new rows never reuse a copied id within the Guid.
        /// </summary>
        private const string GetNextTemporaryChangeRequestStatement =
        @"
         select coalesce(max(TemporaryAssortmentToCustomerChangeRequest.ACCH_ID), 0) + 1 as NextId
           from TemporaryAssortmentToCustomerChangeRequest
          where TemporaryAssortmentToCustomerChangeRequest.GuID = @guidId";

        /// <summary>
        /// Adds one scratch row for a category key that has none under the Guid yet; the id comes
        /// from GetNextTemporaryChangeRequestId.
        /// </summary>
        private const string InsertTemporaryChangeRequestStatement =
        @"
         insert into TemporaryAssortmentToCustomerChangeRequest (
            GuID,
            ACCH_ID, 
            CUS_ID, 
            ST_ID, 
            PRC_ID,  
            HIE_ID_Category,
            HIN_ID_Category,
            HIE_ID_Typology, 
            HIN_ID_Typology_Old, 
            HIN_ID_Typology_New)
         VALUES (
            @guidId, 
            @achInternalId,  
            @customerId,
            @salesTeamId,
            @productCategoryId, 
            @hierarchyId, 
            @hierarchyNodeId, 
            @hierarchyTypologyId,
            @oldTypologyId, 
            @newTypologyId)";

        /// <summary>
        /// Changes only the new typology of an existing scratch row; the old typology recorded when
        /// the row was inserted or copied is kept.
        /// </summary>
        private const string UpdateTemporaryChangeRequestStatement =
        @"
         update TemporaryAssortmentToCustomerChangeRequest 
            set HIN_ID_Typology_New = @newTypologyId
          where GuID = @guidId
            and ACCH_ID = @acchInternalId";


        private const string InsertAssortmentHistoryFeStatement =
        @"
         insert into AssortmentHistoryFE (
            MTA_ID, 
            PRD_ID, 
            PRC_ID,  
            HIE_ID_Category,
            HIN_ID_Category,
            ASS_ID, 
            ASSH_ID, 
            HIE_ID_Typology, 
            HIN_ID_Typology,
            HIN_ID_TypologyRequest,
            AFH_AssortmentStatus)
         select @answerId,
                Product.PRD_ID as ProductID,         
                max(ProdCat.PRC_ID),
                max(Prod2Hierarchy.HIE_ID),
                max(Prod2Hierarchy.HIN_ID),
                max(AssortmentRow.ASS_ID),                
                max(AssortmentRow.ASSH_ID), 
                max(coalesce(AssortmentToCustomerChangeRequest.HIE_ID_Typology, AssortmentToCustomer.HIE_ID_Typology)),
                max(AssortmentToCustomer.HIN_ID_Typology),
                max(AssortmentToCustomerChangeRequest.HIN_ID_Typology_New),
                max(AssortmentRow.ASSR_AssortmentStatus)
         
              from CustomerST
                   left outer join ProdCat 
                     on @hierarchyIntType is null
                   left outer join Hierarchy as ProductHierarchy
                     on @hierarchyIntType is not null 
                    and ProductHierarchy.HIE_ID = (select FirstHierarchy.HIE_ID
                                                     from Hierarchy as FirstHierarchy
                                                    where FirstHierarchy.HIE_INTTYPE = @hierarchyIntType
                                                      and (   (    FirstHierarchy.HIE_IntType = @brandIntType 
                                                               and FirstHierarchy.ST_ID is null)
                                                           or (    FirstHierarchy.HIE_IntType = @assortmentProductIntType 
                                                               and FirstHierarchy.ST_ID = CustomerST.ST_ID)
                                                          )
                                                    order by FirstHierarchy.HIE_ID limit 1)
                   left outer join HierarchyNode as ProductHierarchyNode
                     on ProductHierarchyNode.HIE_ID = ProductHierarchy.HIE_ID
                    and (   ProductHierarchyNode.HIN_VALIDFROM is NULL
                         or date(ProductHierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                        )
                    and (   ProductHierarchyNode.HIN_VALIDTILL is NULL
                         or date(ProductHierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                        )
                   left outer join Prod2Hierarchy
                     on Prod2Hierarchy.HIE_ID = ProductHierarchyNode.HIE_ID
                    and Prod2Hierarchy.HIN_ID = ProductHierarchyNode.HIN_ID
                    and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                         or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime)
                        )
                    and (   Prod2Hierarchy.P2H_ValidTill is NULL
                         or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)
                        )
                   join Product 
                     on (   Product.PRD_ID = Prod2Hierarchy.PRD_ID                     
                         or Product.PRC_ID = ProdCat.PRC_ID)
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
                    and (   TypologyHierarchyNode.HIN_VALIDFROM is NULL
                         or date(TypologyHierarchyNode.HIN_VALIDFROM) <= date(@currentDateTime)
                        )
                    and (   TypologyHierarchyNode.HIN_VALIDTILL is NULL
                         or date(TypologyHierarchyNode.HIN_VALIDTILL) >= date(@currentDateTime)
                        )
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
                    and AssortmentRow.PRD_ID = Product.PRD_ID
                    and AssortmentRow.HIE_ID_Typology = TypologyHierarchyNode.HIE_ID
                    and AssortmentRow.HIN_ID_Typology = TypologyHierarchyNode.HIN_ID 
                    and AssortmentRow.ASSH_ID = AssortmentHeader.ASSH_ID
                    and (   AssortmentRow.ASSR_ValidFrom is NULL
                         or date(AssortmentRow.ASSR_ValidFrom) <= date(@currentDateTime)
                        )
                    and (   AssortmentRow.ASSR_ValidTill is NULL
                         or date(AssortmentRow.ASSR_ValidTill) >= date(@currentDateTime)
                        )
              where CustomerST.CUS_ID = @customerId
                and CustomerST.ST_ID = @salesTeamId
                and AssortmentRow.ASSR_ID is not null
         group by Product.PRD_ID";

        /// <summary>
        /// Removes all history rows of one answer; CreateAssortmentHistoryFe runs it before the
        /// insert so a repeated call replaces the snapshot instead of adding to it.
        /// </summary>
        private const string DeleteAssortmentHistoryFeStatement =
        @"
         delete from AssortmentHistoryFE
          where MTA_ID = @answerId";

        /// <summary>
        /// Resets the scratch rows of guid to a copy of the customer's persisted requests for that
        /// sales team. The delete must run first: without it, rows left under the Guid by an
        /// earlier call would remain beside the new copies and still count in
        /// GetNextTemporaryChangeRequestId.
        /// </summary>
        internal void ReInitialize(Guid guid, CustomerSTData customerStData)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryChangeRequestStatement, true,
                new DbGuidParameter("guidId", guid));

            DatabaseContext.Current.Database.ExecuteNonQuery(InitTemporaryChangeRequestStatement, true,
                new DbIntParameter("customerId", customerStData.Customer.CustomerInternalId),
                new DbIntParameter("salesTeamId", customerStData.SalesTeam.SalesTeamInternalId),
                new DbGuidParameter("guidId", guid));
        }

        internal void SaveAssortmentCategory(EditableMonitoringAnswer editableMonitoringAnswer, AssortmentCategory assortmentCategory)
        {
            // Stays null when no scratch row exists for this category key, which selects the
            // insert branch below.
            int? achInternalId = null;

            // Looks up by the answer's temporary Guid plus the category key; the row is disposed
            // at the end of the using block, after its id has been read.
            using (var achRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectTemporaryChangeRequestStatement, true,
                    new DbGuidParameter("guidId", editableMonitoringAnswer.TemporaryAnswerInternalId),
                    new DbIntParameter("productCategoryId", assortmentCategory.ProductCategoryInternalId),
                    new DbIntParameter("hierarchyId", assortmentCategory.HierarchyInternalId),
                    new DbIntParameter("hierarchyNodeId", assortmentCategory.HierarchyNodeInternalId))
                )
            {
                if (achRow != null)
                {
                    achInternalId = achRow.GetIntValue("ACCHInternaId");
                }
            }

            // Existing scratch row: only the new typology is written, so the old typology captured
            // when the row was created is kept. A null AssortmentTypology writes a null id.
            if (achInternalId != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTemporaryChangeRequestStatement, true,
                    new DbIntParameter("newTypologyId", assortmentCategory.AssortmentTypology?.AssortmentTypologyInternalId),
                    new DbGuidParameter("guidId", editableMonitoringAnswer.TemporaryAnswerInternalId),
                    new DbIntParameter("acchInternalId", achInternalId));
            }
            else
            {
                // Example: if the Guid holds ids 2 and 7 the new row gets 8; with no rows it gets
                // 1.
                achInternalId = GetNextTemporaryChangeRequestId(editableMonitoringAnswer.TemporaryAnswerInternalId);

                // The old typology is InitialAssortmentTypology, the value the category started
                // with, and the sales team comes from MonitoringSalesTeamId rather than from a
                // SalesTeam object.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryChangeRequestStatement, true,
                    new DbGuidParameter("guidId", editableMonitoringAnswer.TemporaryAnswerInternalId),
                    new DbIntParameter("achInternalId", achInternalId),
                    new DbIntParameter("customerId", editableMonitoringAnswer.Customer.CustomerInternalId),
                    new DbIntParameter("salesTeamId", editableMonitoringAnswer.MonitoringSalesTeamId),
                    new DbIntParameter("productCategoryId", assortmentCategory.ProductCategoryInternalId),
                    new DbIntParameter("hierarchyId", assortmentCategory.HierarchyInternalId),
                    new DbIntParameter("hierarchyNodeId", assortmentCategory.HierarchyNodeInternalId),
                    new DbIntParameter("hierarchyTypologyId", assortmentCategory.TypologyHierarchyInternalId),
                    new DbIntParameter("oldTypologyId", assortmentCategory.InitialAssortmentTypology?.AssortmentTypologyInternalId),
                    new DbIntParameter("newTypologyId", assortmentCategory.AssortmentTypology?.AssortmentTypologyInternalId));
            }
        }


        /// <summary>
        /// Writes a persisted change request for each category of the banner whose typology differs
        /// from its initial value, then makes the current value the new initial one, so a second
        /// call with no further edits writes nothing.
        /// </summary>
        internal void CreateRequestChange(
            Device device,
            User user,
            Customer customer,
            SalesTeam salesTeam,
            AssortmentBanner assortmentBanner,
            string note)
        {
            // Banner-level check first; when it reports no change, no category is inspected or
            // written.
            if (assortmentBanner.IsTypologiesChanged())
            {
                foreach (var assortmentCategory in assortmentBanner.AssortmentCategories)
                {
                    // && binds tighter than ||: a category counts as changed when it gains a
                    // typology (initial null, current set) or when an initial typology exists and
                    // CompareAssortmentTypology says it differs from the current one. Both null is
                    // skipped.
                    if (   assortmentCategory.InitialAssortmentTypology == null 
                        && assortmentCategory.AssortmentTypology != null 
                        || assortmentCategory.InitialAssortmentTypology != null 
                        && !assortmentCategory.InitialAssortmentTypology.CompareAssortmentTypology(assortmentCategory.AssortmentTypology))
                    {
                        InsertUpdateChangeRequest(device, user, customer, salesTeam, assortmentCategory, note);

                        // Resetting the initial value makes this category compare equal on the
                        // next call, so it is not written again until it changes.
                        assortmentCategory.InitialAssortmentTypology = assortmentCategory.AssortmentTypology;
                    }
                }
            }
        }
         

        /// <summary>
        /// Rebuilds the assortment history rows of a monitoring answer.
        /// Configuration.AssortmentMode picks the source of the products: a null type makes the
        /// query use product categories, a type id makes it use the nodes of a hierarchy of that
        /// type.
        /// </summary>
        internal void CreateAssortmentHistoryFe(EditableMonitoringAnswer editableMonitoringAnswer)
        {
            // Delete first so the insert below replaces rather than appends.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAssortmentHistoryFeStatement, true,
                new DbIntParameter("answerId", editableMonitoringAnswer.MonitoringAnswerInternalId));

            int? assortmentIntType;
            // ProductHierarchy and any unlisted mode give null, which joins every ProdCat row and
            // leaves the product hierarchy joins empty; the other two modes pass the type id used
            // to pick the product hierarchy.
            switch (Configuration.AssortmentMode)
            {
                case AssortmentMode.ProductHierarchy:
                    assortmentIntType = null;
                    break;
                case AssortmentMode.BrandHierarchy:
                    assortmentIntType = ProductBrand.IntType;
                    break;
                case AssortmentMode.AssortmentProductHierarchy:
                    assortmentIntType = AssortmentProductCategory.IntType;
                    break;
                default:
                    assortmentIntType = null;
                    break;
            }
            // brandIntType and assortmentProductIntType are passed whatever the mode: the query
            // accepts a brand hierarchy only without a sales team and an assortment-product
            // hierarchy only for the customer's sales team. currentDateTime is compared through
            // date(), so validity is checked per calendar day. Assortment rows under a header that
            // is not Consolidated fail the ASSH_ID match and are dropped by the ASSR_ID filter.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAssortmentHistoryFeStatement, true,
                new DbIntParameter("answerId", editableMonitoringAnswer.MonitoringAnswerInternalId),
                new DbIntParameter("customerId", editableMonitoringAnswer.Customer.CustomerInternalId),
                new DbIntParameter("typologyIntType", AssortmentTypology.IntType),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get()),
                new DbIntParameter("hierarchyIntType", assortmentIntType),
                new DbIntParameter("brandIntType", ProductBrand.IntType),
                new DbIntParameter("assortmentProductIntType", AssortmentProductCategory.IntType),
                new DbGuidParameter("temporaryAnswerId", Guid.Empty),
                new DbIntParameter("salesTeamId", editableMonitoringAnswer.MonitoringSalesTeamId));
        }

        /// <summary>
        /// Deletes the persisted request for one category key of the customer and sales team if
        /// there is one; nothing happens when the lookup returns no row.
        /// </summary>
        private void DeleteIfExistsChangeRequest(
            Customer customer,
            SalesTeam salesTeam,
            AssortmentCategory assortmentCategory)
        {
            using (var achRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectAssortmentToCustomerChangeRequestStatement, true,
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                new DbIntParameter("productCategoryId", assortmentCategory.ProductCategoryInternalId),
                new DbIntParameter("hierarchyId", assortmentCategory.HierarchyInternalId),
                new DbIntParameter("hierarchyNodeId", assortmentCategory.HierarchyNodeInternalId))
            )
            {
                if (achRow != null)
                {
                    // The id read back from the lookup is the only key the delete uses.
                    int? achInternalId = achRow.GetIntValue("ACCHInternaId");

                    DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAssortmentToCustomerChangeRequestStatement, true,
                        new DbIntParameter("internalId", achInternalId));
                }
            }
        }

        /// <summary>
        /// Upserts the persisted request for one category key. Unlike SaveAssortmentCategory, the
        /// old typology written here is DefaultAssortmentTypology, not InitialAssortmentTypology.
        /// </summary>
        private void InsertUpdateChangeRequest(
            Device device,
            User user,
            Customer customer,
            SalesTeam salesTeam,
            AssortmentCategory assortmentCategory,
            string note)
        {
            // All four stay null when no request exists, which selects the insert branch.
            int? acchInternalId = null;
            int? typologyHierarchyId = null;
            int? oldTypologyHierarchyNodeId = null;
            int? newTypologyHierarchyNodeId = null;

            using (var achRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectAssortmentToCustomerChangeRequestStatement, true,
                new DbIntParameter("customerId", customer.CustomerInternalId),
                new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                new DbIntParameter("productCategoryId", assortmentCategory.ProductCategoryInternalId),
                new DbIntParameter("hierarchyId", assortmentCategory.HierarchyInternalId),
                new DbIntParameter("hierarchyNodeId", assortmentCategory.HierarchyNodeInternalId))
            )
            {
                if (achRow != null)
                {
                    acchInternalId = achRow.GetIntValue("ACCHInternaId");
                    typologyHierarchyId = achRow.GetIntValue("TypologyHierarchyId");
                    oldTypologyHierarchyNodeId = achRow.GetIntValue("OldTypologyHierarchyNodeId");
                    newTypologyHierarchyNodeId = achRow.GetIntValue("NewTypologyHierarchyNodeId");
                }
            }

            if (acchInternalId != null)
            {
                // Nullable comparisons treat null and null as equal. Example: the stored row has
                // typology hierarchy 7, old 3, new 5 and the category has hierarchy 7, default 3,
                // current 5, so nothing is written and the stored author and time are kept; a
                // current typology of 6 instead would update the row.
                if (   assortmentCategory.TypologyHierarchyInternalId == typologyHierarchyId
                    && assortmentCategory.DefaultAssortmentTypology?.AssortmentTypologyInternalId == oldTypologyHierarchyNodeId
                    && assortmentCategory.AssortmentTypology?.AssortmentTypologyInternalId == newTypologyHierarchyNodeId)
                {
                    return;
                }

                // The update also replaces author, time and note, so the row reflects the latest
                // change rather than the first.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAssortmentToCustomerChangeRequestStatement, true,
                    new DbIntParameter("internalId", acchInternalId),
                    new DbIntParameter("userIdInternalId", user.UserInternalId),
                    new DbDateTimeParameter("created", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("hierarchyTypologyId", assortmentCategory.TypologyHierarchyInternalId),
                    new DbIntParameter("oldTypologyId", assortmentCategory.DefaultAssortmentTypology?.AssortmentTypologyInternalId),
                    new DbIntParameter("newTypologyId", assortmentCategory.AssortmentTypology?.AssortmentTypologyInternalId),
                    new DbStringParameter("requestNote", note, true));
            }
            else
            {
                // A new id comes from the database id generator for this device and table; the
                // insert needs it because the statement supplies ACCH_ID explicitly.
                var idGenerator = new Infrastructure.Database.IdGenerator.DatabaseIdGenerator(device);
                acchInternalId = idGenerator.GenerateTabId(Infrastructure.Database.IdGenerator.DatabaseTable.AssortmentToCustomerChangeRequest);

                DatabaseContext.Current.Database.ExecuteNonQuery(InsertChangeRequestStatement, true,
                    new DbIntParameter("internalId", acchInternalId),
                    new DbIntParameter("customerInternalId", customer.CustomerInternalId),
                    new DbIntParameter("salesTeamId", salesTeam.SalesTeamInternalId),
                    new DbIntParameter("prodCatId", assortmentCategory.ProductCategoryInternalId),
                    new DbIntParameter("hierarchyId", assortmentCategory.HierarchyInternalId),
                    new DbIntParameter("hierarchyNodeId", assortmentCategory.HierarchyNodeInternalId),
                    new DbIntParameter("userIdInternalId", user.UserInternalId),
                    new DbDateTimeParameter("created", CurrentDateTime.Instance.Get()),
                    new DbIntParameter("hierarchyTypologyId", assortmentCategory.TypologyHierarchyInternalId),
                    new DbIntParameter("oldTypologyId", assortmentCategory.DefaultAssortmentTypology?.AssortmentTypologyInternalId),
                    new DbIntParameter("newTypologyId", assortmentCategory.AssortmentTypology?.AssortmentTypologyInternalId),
                    new DbStringParameter("requestNote", note, true));
            }
        }

        /// <summary>
        /// ExecuteScalar&lt;int&gt; can take the result directly because the coalesce in the
        /// statement keeps it from being null.
        /// </summary>
        private int GetNextTemporaryChangeRequestId(Guid guid)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int>(GetNextTemporaryChangeRequestStatement, true,
                new DbGuidParameter("guidId", guid));
        }
    }
}
