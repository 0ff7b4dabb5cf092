/*
 * Builds lists of sales folder tag ids (label nodes) that a user may currently see, optionally
 * narrowed to one customer or one campaign, or lists the tags of a single document. Each
 * user-based constructor inserts a document where-clause into JoinDataSourceStatement by text
 * replacement. It then hands the result and its parameters to the base collection as a join
 * condition and sets the sort order. The base is given "distinct SFT_ID" over
 * SalesFolderTag_withFullTagView. LoadItems and GetLabelNodeByInternalId pass through to the base
 * class, and Load is the override that turns an id into a SalesFolderLabelNode.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.SalesFolder
{
   /// <summary>
   /// Items are keyed by the int tag id SFT_ID.
   /// </summary>
   public class SalesFolderLabelNodeCollection : BusinessObjectCollection<int, SalesFolderLabelNode>
   {
      #region JoinConditionStatements
      /// <summary>
      /// The inner query collects each distinct SFT_IDPath of tags linked through
      /// SalesFolderDocumentTag to a document that passes the inserted condition. The outer join
      /// then keeps every view row whose own SFT_IDPath is a leading part of such a path, so parent
      /// tags of used tags are listed too. For example, a used path 'abc' keeps rows with paths
      /// 'a', 'ab' and 'abc'. One tag can match several used paths, hence the distinct selection in
      /// the base call. The where 1=1 lets the inserted clause begin with and.
      /// </summary>
      private const string JoinDataSourceStatement =
         @"
         join 
           (select distinct sft.SFT_IDPath as Path
           from SalesFolderTag_withFullTagView sft
           join SalesFolderDocumentTag sfdt
             on sfdt.SFT_ID = sft.SFT_ID
           join (select SalesFolderDocument.SFD_ID 
                   from SalesFolderDocument 
                  where 1=1 %SALES_FOLDER_DOCUMENT_CONDITION%) as sfd 
             on sfd.SFD_ID = sfdt.SFD_ID) as distinctSFT
           on distinctSFT.Path like SFT_IDPath || '%'";

      /// <summary>
      /// Replaced by plain string Replace, so the inserted text must begin with and to follow where
      /// 1=1.
      /// </summary>
      private const string SalesFolderDocumentConditionMacro = "%SALES_FOLDER_DOCUMENT_CONDITION%";

      /// <summary>
      /// Extra condition for the single-document constructor; the parameter name
      /// salesFolderDocumenId must stay identical to the one passed there.
      /// </summary>
      private const string OnlySalesFolderDocumentStatement =
         @"
         and SalesFolderDocumentTag.SFD_ID = @salesFolderDocumenId";
      #endregion

      #region ctor

      /// <summary>
      /// Lists the tags of all documents the user may currently see, whatever their customer or
      /// campaign.
      /// </summary>
      internal SalesFolderLabelNodeCollection(User user)
         : base("distinct SFT_ID", "SalesFolderTag_withFullTagView")
      {
         // All parts are joined by and. The document's user and user group are either unset or
         // match the user, and the group must be valid today. When the user has a route, the
         // document's route and route group must be unset or match, and the document must share an
         // ST_ID with that route. The document shares an ST_ID with the user's User_tabST rows.
         // Any customer group, and any campaign's customer group, must be valid today. A campaign
         // must have at least one row whose product exists. Today must lie within the optional
         // SFD_ValidFrom and SFD_ValidTill.
         var salesFolderWhereClause = @"
      and (   ( SalesFolderDocument.USR_ID is null 
                or SalesFolderDocument.USR_ID = @userId) 
          and (SalesFolderDocument.GRP_IDUsr is null
                or SalesFolderDocument.GRP_IDUsr in (select UserGroup.GRP_ID 
                                                         from UserGroup
                                                         join GroupDefinition 
                                                           on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                                        where UserGroup.USR_ID = @userId
                                                          and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                          and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))))
      
         and (   (@SFSelectedRoute is null)
              or (    (   SalesFolderDocument.ROU_ID is null 
                       or SalesFolderDocument.ROU_ID = @SFSelectedRoute)
                  and (   SalesFolderDocument.GRP_IDRoute is null
                       or (SalesFolderDocument.GRP_IDRoute in (select RouteGroup.GRP_ID
                                                                 from RouteGroup
                                                                      join GroupDefinition
                                                                        on GroupDefinition.GRP_ID = RouteGroup.GRP_ID
                                                                       and GroupDefinition.GRP_IntType = @groupTypeRoute
                                                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder)
                                                                where RouteGroup.ROU_ID = @SFSelectedRoute)
                          )
                       )
                  and exists (select 1
                                from SalesFolderDocumentST
                                     join Route
                                       on Route.ST_ID = SalesFolderDocumentST.ST_ID
                               where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID
                                 and Route.ROU_ID = @SFSelectedRoute
                              )
                  )
             )
         and exists (select 1
                       from SalesFolderDocumentST 
                            join User_tabST
                              on User_tabST.USR_ID = @userId
                             and User_tabST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)
         and (SalesFolderDocument.GRP_IDCus is null 
             
                or  (exists (select CusGroup.GRP_ID 
                     from CusGroup
                     join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                    where CusGroup.GRP_ID = SalesFolderDocument.GRP_IDCus
                      and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                      and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))))
                
          
         and (SalesFolderDocument.MA_ID is null
          
              or (exists (select MA_ID 
                          from MarkAct 
                          where MA_ID = SalesFolderDocument.MA_ID 
                          and (exists (select CusGroup.GRP_ID 
                                      from CusGroup
                                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                     where CusGroup.GRP_ID = MarkAct.GRP_IDCus
                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))
									    or MarkAct.GRP_IDCus is null))))
         and (   (SalesFolderDocument.MA_ID is null)
              or (exists (select 1 
                            from MarkActRow
                               join Product 
                                 on Product.PRD_ID = MarkActRow.PRD_ID
                           where MarkActRow.MA_ID = SalesFolderDocument.MA_ID)))
         and (   (date(SalesFolderDocument.SFD_ValidTill) >= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidTill is NULL))
         and (   (date(SalesFolderDocument.SFD_ValidFrom) <= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidFrom is NULL))";

         // Every date check goes through date(), so only the day counts and both bounds are
         // inclusive. A null GRP_From or GRP_Till is coalesced to today, which leaves that bound
         // open. Example: with GRP_From null and GRP_Till today, the group is valid today but not
         // tomorrow. A null route parameter makes the whole route block true. Each @name used in
         // the clause has a parameter of the same name here, written without the @.
         SetJoinConditionStatement(
            JoinDataSourceStatement.Replace(SalesFolderDocumentConditionMacro, salesFolderWhereClause),
             new DbIntParameter("userId", user.UserInternalId),
             new DbIntParameter("SFSelectedRoute", user.RouteInternalId),
             new DbIntParameter("groupTypeRoute", (int)GroupType.Route),
             new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get()));

         // Sorts by the view's full tag text, ascending.
         SetItemsOrder(new SortingDescription("SalesFolderTag_withFullTagView.SFT_FullTag", SortingDirection.Ascending));
      }
      /// <summary>
      /// Lists the tags of visible documents that also apply to the given customer. The clause
      /// keeps the user, route, user-ST, product and validity rules of the user-only clause. It
      /// drops that clause's customer-group and campaign-group checks and instead requires the
      /// document to share an ST_ID with the customer's CustomerST rows.
      /// </summary>
      internal SalesFolderLabelNodeCollection(User user, Customer customer)
         : base("distinct SFT_ID", "SalesFolderTag_withFullTagView")
      {
         // The last block accepts a document when any one of these holds: its CUS_ID is the
         // customer; its customer group contains the customer and is valid today; its campaign
         // targets such a group; it has no CUS_ID, GRP_IDCus or MA_ID at all; or its CUS_ID is a
         // customer whose CST_IDPath is a leading part of the given customer's path in an ST_ID
         // the document also uses. Example: if the given customer's path is 'ab', customers with
         // paths 'a' or 'ab' in that ST match, including the customer itself.
         var salesFolderWhereClause = @"
      and (   ( SalesFolderDocument.USR_ID is null 
                or SalesFolderDocument.USR_ID = @userId) 
          and (SalesFolderDocument.GRP_IDUsr is null
                or SalesFolderDocument.GRP_IDUsr in (select UserGroup.GRP_ID 
                                                         from UserGroup
                                                         join GroupDefinition 
                                                           on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                                        where UserGroup.USR_ID = @userId
                                                          and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                          and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))))
      
         and (   (@SFSelectedRoute is null)
              or (    (   SalesFolderDocument.ROU_ID is null 
                       or SalesFolderDocument.ROU_ID = @SFSelectedRoute)
                  and (   SalesFolderDocument.GRP_IDRoute is null
                       or (SalesFolderDocument.GRP_IDRoute in (select RouteGroup.GRP_ID
                                                                 from RouteGroup
                                                                      join GroupDefinition
                                                                        on GroupDefinition.GRP_ID = RouteGroup.GRP_ID
                                                                       and GroupDefinition.GRP_IntType = @groupTypeRoute
                                                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder)
                                                                where RouteGroup.ROU_ID = @SFSelectedRoute)
                          )
                       )
                  and exists (select 1
                                from SalesFolderDocumentST
                                     join Route
                                       on Route.ST_ID = SalesFolderDocumentST.ST_ID
                               where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID
                                 and Route.ROU_ID = @SFSelectedRoute
                              )
                  )
             )
         and exists (select 1
                       from SalesFolderDocumentST 
                            join User_tabST
                              on User_tabST.USR_ID = @userId
                             and User_tabST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)
         and exists (select 1
                       from SalesFolderDocumentST 
                            join CustomerST
                              on CustomerST.CUS_ID = @customerId
                             and CustomerST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)
         and (   (date(SalesFolderDocument.SFD_ValidTill) >= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidTill is NULL))
         and (   (date(SalesFolderDocument.SFD_ValidFrom) <= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidFrom is NULL))
         and (   (SalesFolderDocument.MA_ID is null)
              or (exists (select 1 
                            from MarkActRow
                               join Product 
                                 on Product.PRD_ID = MarkActRow.PRD_ID
                           where MarkActRow.MA_ID = SalesFolderDocument.MA_ID)))
         and (   (SalesFolderDocument.CUS_ID = @customerId) 
              or (SalesFolderDocument.GRP_IDCus in (select CusGroup.GRP_ID 
                                                      from CusGroup
                                                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                     where CusGroup.CUS_ID = @customerId
                                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))) 
              or (SalesFolderDocument.MA_ID in (select MarkAct.MA_ID 
                                                  from MarkAct
                                                 where MarkAct.GRP_IDCus in (select CusGroup.GRP_ID 
                                                                               from CusGroup
                                                                               join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                                                              where CusGroup.CUS_ID = @customerId
                                                                                and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                                                and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder)))) 
              or (    SalesFolderDocument.CUS_ID is null 
                  and SalesFolderDocument.GRP_IDCus is null 
                  and SalesFolderDocument.MA_ID is null)
              or (SalesFolderDocument.CUS_ID in (select CustomerHieST.CUS_ID
                                                from CustomerST as CusST1
                                                join CustomerST as CustomerHieST
                                                on CustomerHieST.ST_ID = CusST1.ST_ID
                                                and CusST1.CST_IDPath like CustomerHieST.CST_IDPath || '%'
                                                where CusST1.CUS_ID = @customerId
                                                and CusST1.ST_ID in (select SalesFolderDocumentST.ST_ID
                                                from SalesFolderDocumentST
                                                where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID) 
                                                 ))
                 )";

         // The parameters are listed in a different order than in the first constructor;
         // customerId is added, and each name still matches an @name in the clause.
         SetJoinConditionStatement(
            JoinDataSourceStatement.Replace(SalesFolderDocumentConditionMacro, salesFolderWhereClause),
             new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get()),
             new DbIntParameter("SFSelectedRoute", user.RouteInternalId),
             new DbIntParameter("groupTypeRoute", (int)GroupType.Route),
             new DbIntParameter("customerId", customer.CustomerInternalId),
             new DbIntParameter("userId", user.UserInternalId));

         SetItemsOrder(new SortingDescription("SalesFolderTag_withFullTagView.SFT_FullTag", SortingDirection.Ascending));
      }

      /// <summary>
      /// Lists the tags of visible documents that belong to one campaign.
      /// </summary>
      internal SalesFolderLabelNodeCollection(User user, Campaign campaign)
         : base("distinct SFT_ID", "SalesFolderTag_withFullTagView")
      {
         // The text is the user-only clause with the product-row check left out. Its last line
         // requires MA_ID to equal the campaign id, so documents without a campaign never qualify,
         // because comparing null with the id is not true. The earlier MA_ID rule then only checks
         // that this campaign's customer group is unset or valid today.
         var salesFolderWhereClause = @"
      and (   ( SalesFolderDocument.USR_ID is null 
                or SalesFolderDocument.USR_ID = @userId) 
          and (SalesFolderDocument.GRP_IDUsr is null
                or SalesFolderDocument.GRP_IDUsr in (select UserGroup.GRP_ID 
                                                         from UserGroup
                                                         join GroupDefinition 
                                                           on GroupDefinition.GRP_ID = UserGroup.GRP_ID
                                                        where UserGroup.USR_ID = @userId
                                                          and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                          and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))))
      
         and (   (@SFSelectedRoute is null)
              or (    (   SalesFolderDocument.ROU_ID is null 
                       or SalesFolderDocument.ROU_ID = @SFSelectedRoute)
                  and (   SalesFolderDocument.GRP_IDRoute is null
                       or (SalesFolderDocument.GRP_IDRoute in (select RouteGroup.GRP_ID
                                                                 from RouteGroup
                                                                      join GroupDefinition
                                                                        on GroupDefinition.GRP_ID = RouteGroup.GRP_ID
                                                                       and GroupDefinition.GRP_IntType = @groupTypeRoute
                                                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder)
                                                                where RouteGroup.ROU_ID = @SFSelectedRoute)
                          )
                       )
                  and exists (select 1
                                from SalesFolderDocumentST
                                     join Route
                                       on Route.ST_ID = SalesFolderDocumentST.ST_ID
                               where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID
                                 and Route.ROU_ID = @SFSelectedRoute
                              )
                  )
             )
         and exists (select 1
                       from SalesFolderDocumentST 
                            join User_tabST
                              on User_tabST.USR_ID = @userId
                             and User_tabST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)
         and (SalesFolderDocument.GRP_IDCus is null 
             
                or  (exists (select CusGroup.GRP_ID 
                     from CusGroup
                     join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                    where CusGroup.GRP_ID = SalesFolderDocument.GRP_IDCus
                      and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                      and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))))
                
          
         and (SalesFolderDocument.MA_ID is null
          
              or (exists (select MA_ID 
                          from MarkAct 
                          where MA_ID = SalesFolderDocument.MA_ID 
                          and (exists (select CusGroup.GRP_ID 
                                      from CusGroup
                                      join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                                     where CusGroup.GRP_ID = MarkAct.GRP_IDCus
                                       and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeSalesFolder)) <= date(@currentDateTimeSalesFolder) 
                                       and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeSalesFolder)) >= date(@currentDateTimeSalesFolder))
									    or MarkAct.GRP_IDCus is null))))
         and (   (date(SalesFolderDocument.SFD_ValidTill) >= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidTill is NULL))
         and (   (date(SalesFolderDocument.SFD_ValidFrom) <= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidFrom is NULL))
         and SalesFolderDocument.MA_ID = @campaignId";

         // campaign.CampaignInternalId fills @campaignId; the other parameters match the remaining
         // user-based constructors.
         SetJoinConditionStatement(
            JoinDataSourceStatement.Replace(SalesFolderDocumentConditionMacro, salesFolderWhereClause),
             new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get()),
             new DbIntParameter("SFSelectedRoute", user.RouteInternalId),
             new DbIntParameter("groupTypeRoute", (int)GroupType.Route),
             new DbIntParameter("campaignId", campaign.CampaignInternalId),
             new DbIntParameter("userId", user.UserInternalId));

         SetItemsOrder(new SortingDescription("SalesFolderTag_withFullTagView.SFT_FullTag", SortingDirection.Ascending));
      }

      /// <summary>
      /// Selects SFT_ID straight from SalesFolderDocumentTag under
      /// OnlySalesFolderDocumentStatement, with no join to the tag view. Only tags linked directly
      /// to this document are listed, parent tags are not added, and no sort order is set.
      /// </summary>
      internal SalesFolderLabelNodeCollection(SalesFolderDocument salesFolderDocument)
         : base("SFT_ID", "SalesFolderDocumentTag", OnlySalesFolderDocumentStatement,
            new DbIntParameter("salesFolderDocumenId", salesFolderDocument.SalesFolderDocumentInternalId))
      { }

      #endregion

      #region Methods

      /// <summary>
      /// Exposes the inherited loader typed to this collection's own filter builder and returns the
      /// ids of the matching tags.
      /// </summary>
      public IEnumerable<int> LoadItems(SalesFolderLabelNodeCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }

      /// <summary>
      /// Looks up the node for an id through the base collection's GetObjectByInternalId.
      /// </summary>
      public SalesFolderLabelNode GetLabelNodeByInternalId(int internalId)
      {
         return GetObjectByInternalId(internalId);
      }

      #endregion

      #region Implementations

      /// <summary>
      /// Builds the node from its id alone; no query runs here, and any loading is left to the
      /// SalesFolderLabelNode constructor.
      /// </summary>
      protected override SalesFolderLabelNode Load(int salesFolderLabelNodeInternalId)
      {
         return new SalesFolderLabelNode(salesFolderLabelNodeInternalId);
      }

      #endregion
   }
}
