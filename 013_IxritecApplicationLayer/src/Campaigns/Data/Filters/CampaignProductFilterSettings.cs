/*
 * Stores, per signed-in user, the orderable filter choice (All or Orderable) for campaign product
 * screens in the "CampaignProductFilterSettings" settings group. Each screen type maps to a key
 * name that is suffixed with "_" and the user's internal id. The two campaign detail screens share
 * one key, so a choice made on either applies to both. SetFilters writes the choice's enum name,
 * GetFilters reads it back and falls back to All, and Reset discards the entry for every screen
 * type.
 */
using System;
using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    internal class CampaignProductFilterSettings
    {
        #region Constants

        /// <summary>
        /// Key names for the screen groups; for user id 42 the wizard products entry is stored
        /// under "campaignOrderProducts_42".
        /// </summary>
        private const string CampaignOrderDetail = "campaignOrderDetail";
        private const string CampaignOrderProducts = "campaignOrderProducts";
        private const string CampaignOrderConditionProducts = "campaignOrderConditionProducts";        

        /// <summary>
        /// Texts recognised on load; they match the enum names All and Orderable that SetFilters
        /// writes through ToString, which is how a saved choice is restored.
        /// </summary>
        private const string AllCampaignOrderableFilterValue = "All";
        private const string OrderableCampaignOrderableFilterValue = "Orderable";

        #endregion


        #region Globals

        /// <summary>
        /// Created lazily on the first read of Instance and shared after that.
        /// </summary>
        private static CampaignProductFilterSettings _instance;
        private readonly IApplicationSettings _applicationSettings;

        #endregion


        #region Properties

        internal static CampaignProductFilterSettings Instance
        {
            get { return _instance ?? (_instance = new CampaignProductFilterSettings()); }
        }

        #endregion


        #region 'Constructors'

        private CampaignProductFilterSettings()
        {
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("CampaignProductFilterSettings");
        }

        #endregion


        #region Public methods and operators

        internal void SetFilters(CampaignProductFilterScreenType campaignProductFilterScreenType, CampaignProductFilterSettingsValue filters)
        {
            // Only OrderableValue is written, stored as its enum name under the key of the
            // screen's group.
            _applicationSettings.SetSettingAsString(string.Format("{0}_{1}", GetAppSettingKeyByCampaignScreenType(campaignProductFilterScreenType), ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId), filters.OrderableValue.ToString());
        }

        internal CampaignProductFilterSettingsValue GetFilters(CampaignProductFilterScreenType campaignProductFilterScreenType)
        {
            // This initial All is replaced on the next step, and GetOrderableFilterValue itself
            // returns All when nothing usable is stored.
            CampaignProductFilterSettingsValue savedFilters = new CampaignProductFilterSettingsValue() {OrderableValue = CampaignProductOrderableFilterValueType.All };
            
            var savedAt = _applicationSettings.GetSettingAsString(string.Format("{0}_{1}", GetAppSettingKeyByCampaignScreenType(campaignProductFilterScreenType), ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId));
            savedFilters.OrderableValue = GetOrderableFilterValue(savedAt);

            return savedFilters;
        }

        internal void Reset()
        {
            // Goes over every screen type; because both detail screens map to the same key, that
            // key is discarded once for each of them.
            foreach (CampaignProductFilterScreenType screenType in Enum.GetValues(typeof (CampaignProductFilterScreenType)))
            {
                _applicationSettings.DiscardSetting(string.Format("{0}_{1}", GetAppSettingKeyByCampaignScreenType(screenType), ApplicationSessionContext.Instance.CurrentUser.BlUser.UserInternalId));
            }
        }

        #endregion


        #region Utilities

        private CampaignProductOrderableFilterValueType GetOrderableFilterValue(string savedFilterValue)
        {
            var orderableFilterValue = CampaignProductOrderableFilterValueType.All;
            // Null, empty, whitespace or unrecognised text keeps the default All; for example,
            // lower-case "orderable" yields All.
            if (!string.IsNullOrWhiteSpace(savedFilterValue))
            {
                switch (savedFilterValue)
                {
                    case AllCampaignOrderableFilterValue:
                        orderableFilterValue = CampaignProductOrderableFilterValueType.All;
                        break;
                    case OrderableCampaignOrderableFilterValue:
                        orderableFilterValue = CampaignProductOrderableFilterValueType.Orderable;
                        break;
                }
            }

            return orderableFilterValue;
        }

        private string GetAppSettingKeyByCampaignScreenType(CampaignProductFilterScreenType campaignProductFilterScreenType)
        {
            string appSettingKey = null;

            switch (campaignProductFilterScreenType)
            {
                // Both detail screen types fall through to the shared detail key.
                case CampaignProductFilterScreenType.CampaignDetailProducts:
                case CampaignProductFilterScreenType.CampaignDetailConditionProducts:
                    appSettingKey = CampaignOrderDetail;
                    break;
                case CampaignProductFilterScreenType.CampaignWizardConditionProducts:
                    appSettingKey = CampaignOrderConditionProducts;
                    break;
                case CampaignProductFilterScreenType.CampaignWizardProducts:
                    appSettingKey = CampaignOrderProducts;
                    break;
            }

            return appSettingKey;
        }

        #endregion
    }
}
