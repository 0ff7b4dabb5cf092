using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Users;

namespace Ixritec.ApplicationLayer.Messages
{
    /// <summary>
    /// Message conversations of one user. Conversations hidden from notifications are kept in the
    /// application settings group "HiddenMessageConversationsForNotification", one key per
    /// conversation, prefixed with the user's internal id.
    /// </summary>
    public class MessageConversationPresenter
    {
        private const string HiddenConversationsGroup = "HiddenMessageConversationsForNotification";

        private readonly User _user;
        private readonly IApplicationSettings _hiddenConversationsSettings;

        internal MessageConversationPresenter(User user)
        {
            _user = user;
            _hiddenConversationsSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup(HiddenConversationsGroup);
        }

        /// <summary>
        /// After a synchronization every conversation of the user is shown in notifications again.
        /// </summary>
        internal void RemoveAllHiddenMessageConversationsForNotification()
        {
            foreach (var key in _hiddenConversationsSettings.GetSettingKeysStartingOn(GetUserPrefix()).ToList())
            {
                _hiddenConversationsSettings.DiscardSetting(key);
            }
        }

        private string GetUserPrefix()
        {
            return _user.UserInternalId + "_";
        }
    }
}
