/*
 * Holds the business-layer user group it was built with and returns that same instance through the
 * internal BlUserGroup; the class has no public members.
 */
namespace Ixritec.ApplicationLayer.Groups
{
    /// <summary>
    /// Wraps a business-layer user group.
    /// </summary>
    public class UserGroup
    {
        private readonly BusinessLayer.Groups.UserGroup _userGroup;

        internal UserGroup(BusinessLayer.Groups.UserGroup userGroup)
        {
            _userGroup = userGroup;
        }

        internal BusinessLayer.Groups.UserGroup BlUserGroup
        {
            get { return _userGroup; }
        }
    }
}
