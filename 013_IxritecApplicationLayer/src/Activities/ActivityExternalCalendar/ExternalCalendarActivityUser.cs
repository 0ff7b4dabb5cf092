/*
 * Abstract attendee or host of an external calendar activity, exposing only an address and a
 * display name.
 */
namespace Ixritec.ApplicationLayer.Activities.ActivityExternalCalendar
{
    internal abstract class ExternalCalendarActivityUser
    {
        #region Internal Properties

        internal abstract string Address { get; }

        internal abstract string Name { get; }

        #endregion
    }
}
