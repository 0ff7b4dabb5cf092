namespace Ixritec.ApplicationLayer.Activities
{
    /// <summary>
    /// Bits of the activity type codelist item's Flags.
    /// </summary>
    internal static class ActivityTypeFlags
    {
        internal const int OnLocation = 1;

        internal const int Dispatching = 2;

        internal const int ChangeCustomerPosition = 4;

        internal const int StandardCustomerActivity = 8;
    }
}
