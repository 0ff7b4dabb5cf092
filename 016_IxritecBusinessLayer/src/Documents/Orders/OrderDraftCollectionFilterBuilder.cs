/*
 * Lets callers narrow an order draft list to drafts made by one user or on one activity. Each
 * method adds a SQL condition with its own parameter. Both conditions start with 'and' so they can
 * follow the collection's existing conditions.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Documents.Orders
{
  public class OrderDraftCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
  {
    private const string OnlyUserStatement = @"
         and Order_tab.USR_ID = @userId";

    private const string OnlyActivityStatement = @"
         and Order_tab.APP_ID = @activityId";

    public void FilterOrderDraftsCreatedByUser(User user)
    {
      AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId)));
    }
    public void FilterOrderDraftsCreatedOnActivity(CustomerActivity activity)
    {
      AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
    }
  }
}
