/*
 * Loads the sales folder documents a user may see, optionally narrowed to one customer or one
 * campaign. Each constructor joins a set of SQL filter fragments into the base collection's query
 * and binds every parameter those fragments name. All fragments share @currentDateTimeSalesFolder,
 * so validity windows and group date ranges are checked against one date taken at construction.
 * The LoadItems overloads set the row order first, either the default order or one from a sorting
 * builder, and then hand loading to the base class, with or without a filter builder. Load is the
 * override that builds a SalesFolderDocument from a primary key.
 */
using System.Collections.Generic;

using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Groups;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.SalesFolder
{
  public class SalesFolderDocumentCollection :
    BusinessObjectCollection<int, SalesFolderDocument>
  {
		/// <summary>
		/// Keeps documents whose validity window contains the current date. Both sides pass through
		/// date(), so a document whose ValidTill falls on today still passes whatever its time
		/// part. A NULL bound leaves that side open.
		/// </summary>
		internal const string OnlySalesFolderStatement = @"
         and (   (date(SalesFolderDocument.SFD_ValidTill) >= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidTill is NULL))
         and (   (date(SalesFolderDocument.SFD_ValidFrom) <= date(@currentDateTimeSalesFolder))
              or 
                 (SalesFolderDocument.SFD_ValidFrom is NULL))";

            /// <summary>
            /// A document matches the customer if any of five conditions holds: it names the
            /// customer directly; its customer group contains the customer; its campaign targets
            /// such a group; it names no customer, group or campaign at all; or it names a customer
            /// above this one in a hierarchy within a structure linked to the document. Coalesce
            /// treats a NULL GRP_From or GRP_Till as open. The hierarchy test is a path-prefix
            /// match, so a customer path "1/4/9" matches a path "1/4" and also its own path.
            /// </summary>
            internal const string OnlyCustomerStatement = @"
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

    /// <summary>
    /// Requires the customer to share at least one ST_ID with the document's SalesFolderDocumentST
    /// rows. A document with no such rows is therefore dropped.
    /// </summary>
    internal const string OnlyCustomerStStatement = @"
         and exists (select 1
                       from SalesFolderDocumentST 
                            join CustomerST
                              on CustomerST.CUS_ID = @customerId
                             and CustomerST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)";

		/// <summary>
		/// The user and user-group conditions must both hold, and a NULL in either column means no
		/// restriction on that side. The group must be active on the current date. The route
		/// fragment is appended here, so every query using this fragment also needs the
		/// SFSelectedRoute and groupTypeRoute parameters bound, as all three constructors do.
		/// </summary>
		internal const string OnlyUserStatement = @"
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
      " + OnlyRouteStatement;

    /// <summary>
    /// When no route is selected, the route check passes for every row. Otherwise the document's
    /// route must be NULL or the selected route. Its route group must be NULL or an active group of
    /// the route group type that contains the route. One of the document's ST_IDs must also be the
    /// selected route's ST_ID. The group type and date checks sit in the inner join's ON clause,
    /// which filters the same way a WHERE clause would.
    /// </summary>
    private const string OnlyRouteStatement = @"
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
             )";

    /// <summary>
    /// Same test as the customer structure fragment, but against the user's ST assignments in
    /// User_tabST.
    /// </summary>
    internal const string OnlyUserStStatement =
      @"
         and exists (select 1
                       from SalesFolderDocumentST 
                            join User_tabST
                              on User_tabST.USR_ID = @userId
                             and User_tabST.ST_ID = SalesFolderDocumentST.ST_ID
                      where SalesFolderDocumentST.SFD_ID = SalesFolderDocument.SFD_ID)";

    /// <summary>
    /// A document's customer group, if set, must be active and have at least one CusGroup row. A
    /// group with no members therefore hides the document. If the document has a campaign, that
    /// campaign's customer group must be NULL or meet the same test.
    /// </summary>
    internal const string OnlyWithNotEmptyCustomerGroupAndCampaignWithEmptyCustomerGroup =
      @"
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
								    or MarkAct.GRP_IDCus is null))))";

    /// <summary>
    /// A document tied to a campaign is kept only if some campaign row points to an existing
    /// Product row. Documents without a campaign always pass.
    /// </summary>
    internal const string OnlyCampaignWithNotEmptyProductGroup = @"
         and (   (SalesFolderDocument.MA_ID is null)
              or (exists (select 1 
                            from MarkActRow
                               join Product 
                                 on Product.PRD_ID = MarkActRow.PRD_ID
                           where MarkActRow.MA_ID = SalesFolderDocument.MA_ID)))";

    /// <summary>
    /// Limits results to one campaign; it needs the campaignId parameter that only the campaign
    /// constructor binds.
    /// </summary>
    internal const string OnlyCampaignStatement = @"
         and SalesFolderDocument.MA_ID = @campaignId";


		/// <summary>
		/// SalesFolderDocuments
		/// </summary>
		/// <param name="user"></param>
		internal SalesFolderDocumentCollection(User user)
      :base("SFD_ID",
            "SalesFolderDocument",
            OnlyUserStatement + OnlyUserStStatement +
               OnlyWithNotEmptyCustomerGroupAndCampaignWithEmptyCustomerGroup +
               OnlyCampaignWithNotEmptyProductGroup + OnlySalesFolderStatement,
            new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get()),
            new DbIntParameter("SFSelectedRoute", user.RouteInternalId), 
            new DbIntParameter("groupTypeRoute", GroupType.Route.GetHashCode()),
            new DbIntParameter("userId", user.UserInternalId))
    {
    }

		/// <summary>
		/// SalesFolderDocuments
		/// </summary>
		/// <param name="user"></param>
		/// <param name="customer"></param>
		internal SalesFolderDocumentCollection(User user, Customer customer)
      : base("SalesFolderDocument.SFD_ID",
             "SalesFolderDocument",
             OnlyUserStatement + OnlyUserStStatement + OnlyCustomerStStatement +
                OnlySalesFolderStatement + OnlyCampaignWithNotEmptyProductGroup +
                OnlyCustomerStatement,
             new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get()),
             new DbIntParameter("SFSelectedRoute", user.RouteInternalId),
             new DbIntParameter("groupTypeRoute", GroupType.Route.GetHashCode()),
             new DbIntParameter("userId", user.UserInternalId),
             new DbIntParameter("customerId", customer.CustomerInternalId))
    {
    }

		/// <summary>
		/// SalesFolderDocuments
		/// </summary>
		/// <param name="user"></param>
		/// <param name="campaign"></param>
		internal SalesFolderDocumentCollection(User user, Campaign campaign)
      : base("SFD_ID",
             "SalesFolderDocument",
             OnlyUserStatement + OnlyUserStStatement +
                OnlyWithNotEmptyCustomerGroupAndCampaignWithEmptyCustomerGroup +
                OnlySalesFolderStatement + OnlyCampaignStatement,
             new DbDateParameter("currentDateTimeSalesFolder", CurrentDateTime.Instance.Get()),
             new DbIntParameter("SFSelectedRoute", user.RouteInternalId),
             new DbIntParameter("groupTypeRoute", GroupType.Route.GetHashCode()),
             new DbIntParameter("userId", user.UserInternalId),
             new DbIntParameter("campaignId", campaign.CampaignInternalId))
    {
    }

    /// <summary>
    /// Looks up a document by key through the base collection; what happens for an unknown key is
    /// decided there.
    /// </summary>
    public SalesFolderDocument GetSalesFolderDocument(int salesFolderDocumentInternalId)
    {
      return GetObjectByInternalId(salesFolderDocumentInternalId);
    }

    /// <summary>
    /// Index-based access follows the order set by whichever LoadItems ran last.
    /// </summary>
    public SalesFolderDocument GetSalesFolderDocumentAtIndex(int index)
    {
      return GetObjectAtIndex(index);
    }

    /// <summary>
    /// Sets the default order before the base load, so a plain load returns rows in the same
    /// description-based order each time.
    /// </summary>
    public override IEnumerable<int> LoadItems()
    {
      SetDefaultSorting();
      return base.LoadItems();
    }

    /// <summary>
    /// load items with criteria and sorting
    /// </summary>
    /// <param name="filterBuilder"></param>
    /// <param name="sortingBuilder"></param>
    /// <returns></returns> 
    public IEnumerable<int> LoadItems(SalesFolderDocumentCollectionFilterBuilder filterBuilder,
                                      SalesFolderDocumentSortingBuilder sortingBuilder)
    {

      // Sorting parameters are registered before the order is set and the base load runs, because
      // the sort expressions may refer to them. Both builders are dereferenced, so neither may be
      // null.
      foreach (DbParameter dbParameter in sortingBuilder.GetDbParameters())
      {
        AddSortingParameter(dbParameter);
      }
      // Installs the builder's sort expressions in place of the default order, which this overload
      // never applies.
      SetItemsOrder(sortingBuilder.GetSortings());

      // The filter builder is passed to the base load on top of the fragments chosen by the
      // constructor.
      return base.LoadItems(filterBuilder);
    }

    /// <summary>
    /// load items with sorting
    /// </summary>
    /// <param name="sortingBuilder"></param>
    /// <returns></returns> 
    public IEnumerable<int> LoadItems(SalesFolderDocumentSortingBuilder sortingBuilder)
    {
      // Same parameter-then-order sequence as the filtered overload, but with no extra criteria.
      foreach (DbParameter dbParameter in sortingBuilder.GetDbParameters())
      {
        AddSortingParameter(dbParameter);
      }
      SetItemsOrder(sortingBuilder.GetSortings());

      // Loads with only the constructor's fragments and the builder's order.
      return base.LoadItems();
    }

    /// <summary>
    /// load items with criteria
    /// </summary>
    /// <param name="filterBuilder"></param>
    /// <returns></returns> 
    public IEnumerable<int> LoadItems(SalesFolderDocumentCollectionFilterBuilder filterBuilder)
    {
      // With no sorting builder given, falls back to the default order before filtering.
      SetDefaultSorting();
      return base.LoadItems(filterBuilder);
    }

    /// <summary>
    /// Called by the base collection for each key it needs; builds a new SalesFolderDocument from
    /// the key alone.
    /// </summary>
    protected override SalesFolderDocument Load(int primaryKey)
    {
      return new SalesFolderDocument(primaryKey);
    }

    private void SetDefaultSorting()
    {
      // Sorts ascending by description, using the file name when the description is NULL. For
      // example, a document with no description and file name "a.pdf" sorts as "a.pdf" among the
      // other descriptions.
      SetItemsOrder(new SortingDescription("coalesce(SalesFolderDocument.SFD_Description, SalesFolderDocument.SFD_FileName)",
                                            SortingDirection.Ascending));
    }
  }
}
