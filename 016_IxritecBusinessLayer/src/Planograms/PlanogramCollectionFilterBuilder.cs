/*
 * Collects optional SQL fragments for PlanogramCollection.LoadItems; each public method adds one
 * filter whose text starts with "and", so it can follow an existing condition.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Planograms {
  public class PlanogramCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder {
    private const string OnlyValidPlanogramsStatement =
      @"
         and (PLG_ValidFrom is null or PLG_ValidFrom <= date(@today))
         and (PLG_ValidTill is null or PLG_ValidTill >= date(@today))";

    private const string OnlyPlanogramsCheckedOnActivity =
      @"
         and exists (select 1 
                     from PlanogramFulfillment
                     where PlanogramFulFillment.PLG_ID = Planogram.PLG_ID
                           and PlanogramFulFillment.APP_ID = @checkActivityInternalId)";

    /// <summary>
    /// Like the checked filter, but also requires a non-null PLGF_Status in the activity's
    /// fulfillment row, so planograms that were checked but not edited are left out.
    /// </summary>
    private const string OnlyEditedPlanogramsOnActivity =
      @"
         and exists (select 1 
                     from PlanogramFulfillment
                     where PlanogramFulFillment.PLG_ID = Planogram.PLG_ID
                           and PlanogramFulFillment.APP_ID = @checkActivityInternalId
                           and PlanogramFulFillment.PLGF_Status not null)";

    public void FilterOnlyValid() {
      // Today is taken from CurrentDateTime when the filter is added, not when the query runs.
      var today = CurrentDateTime.Instance.Get();

      AddFilter(new Filter(OnlyValidPlanogramsStatement, new DbDateParameter("today", today)));
    }

    public void FilterOnlyPlanogramsCheckedOnActivity(CustomerActivity activity) {
      AddFilter(
        new Filter(OnlyPlanogramsCheckedOnActivity,
          new DbIntParameter("checkActivityInternalId", activity.ActivityInternalId)));
    }

    public void FilterOnlyEditedPlanogramsOnActivity(CustomerActivity activity) {
      AddFilter(
        new Filter(OnlyEditedPlanogramsOnActivity,
          new DbIntParameter("checkActivityInternalId", activity.ActivityInternalId)));
    }
  }
}
