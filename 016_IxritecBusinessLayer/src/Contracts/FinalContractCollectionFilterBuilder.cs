using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Contracts
{
  /// <summary>
  /// Filter na kolekci dokončených smluv.
  /// </summary>
  public class FinalContractCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
  {
    /// <summary>
    /// Keeps only contracts that have a form answer recorded on the given activity; the condition
    /// is appended to the base query with "and".
    /// </summary>
    private const string OnlyActivityStatement = @"
         and exists (select 1
                       from FormAnswer
                      where FormAnswer.APP_ID = @activityId
                        and FormAnswer.CNT_ID = Contract.CNT_ID)";

    /// <summary>
    /// Nastavi filtrovani vraceni pouze dokončených v rámci aktivity.
    /// </summary>
    /// <param name="activity">Business object aktivity.</param>
    public void FilterFinalContractsCreatedOnActivity(CustomerActivity activity)
    {
      // Each call adds one more filter; calling it for two activities keeps only contracts that
      // match both.
      AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
    }
  }
}
