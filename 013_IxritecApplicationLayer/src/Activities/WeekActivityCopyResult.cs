/*
 * Bundles the activities that were copied and those that failed in a week copy. Result is true
 * only when the failed collection is empty.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Activities
{
    public class WeekActivityCopyResult
    {
        public WeekActivityCopyResult(CollectionPresenter<Activity> copied, CollectionPresenter<Activity> failed)
        {
            this.CopiedActivites = copied;
            this.FailedActivites = failed;
            // A null failed collection throws NullReferenceException here.
            this.Result = failed.Count == 0;
        }

        public CollectionPresenter<Activity> CopiedActivites { get; }

        public CollectionPresenter<Activity> FailedActivites { get; }

        public bool Result { get; }
    }
}
