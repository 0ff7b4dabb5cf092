/*
 * Presents a business-layer user as an activity source, giving the user's internal id as its
 * unique identifier text and carrying an assignable color palette.
 */
using Ixritec.ApplicationLayer.Core.ColorPalettes;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivitySubordinateSource : Users.User, IActivitySource
    {
        private readonly BusinessLayer.Users.User _user;

        internal ActivitySubordinateSource(BusinessLayer.Users.User user) : base(user)
        {
            _user = user;
        }

        public string UniqueIdentifier => _user.UserInternalId.ToString();

        public ColorPalette Collor { get; internal set; }
    }
}
