/*
 * Holds the activity whose removability changed, for handlers of that change.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public class CanRemoveActivityChangedEventArgs
    {
        internal CanRemoveActivityChangedEventArgs(Activity activity)
        {
            Activity = activity;
        }

        public Activity Activity { get; }
    }
}
