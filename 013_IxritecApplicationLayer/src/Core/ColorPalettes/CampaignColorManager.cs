using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using BlCampaigns = Ixritec.BusinessLayer.Campaigns;

namespace Ixritec.ApplicationLayer.Core.ColorPalettes
{
    /// <summary>
    /// Gives every campaign its own color from the palette. The color is kept in the application
    /// settings per campaign internal id, so a campaign keeps its color between runs.
    /// </summary>
    internal class CampaignColorManager
    {
        #region Constants

        private const string CampaignColorPrefix = "campaignColor";

        #endregion

        #region Globals

        private static CampaignColorManager _instance;

        private readonly ApplicationSettingsColorRepository _colorRepository;

        #endregion

        #region Properties

        internal static CampaignColorManager Instance
        {
            get { return _instance ?? (_instance = new CampaignColorManager()); }
        }

        #endregion

        #region 'Constructors'

        private CampaignColorManager()
        {
            _colorRepository = new ApplicationSettingsColorRepository(
                ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("CampaignColors"),
                CampaignColorPrefix,
                Enum.GetValues(typeof(ColorPalette)).Cast<ColorPalette>().ToArray());
        }

        #endregion

        #region Methods

        internal ColorPalette GetCampaignColorType(Campaign campaign)
        {
            return _colorRepository.GetColor(campaign.CampaignInternalId.ToString());
        }

        /// <summary>
        /// Drops the stored colors of campaigns the signed-in user no longer has. With no user
        /// signed in, the colors are kept.
        /// </summary>
        internal async Task RemoveOldCampaignFromSettingsAsync()
        {
            var user = ApplicationSessionContext.Instance.CurrentUser;
            if (user == null)
            {
                return;
            }

            var campaignIds = new List<string>();
            await CustomTaskScheduler.Schedule(() => campaignIds.AddRange(new BlCampaigns.CampaignCollection(user.BlUser).LoadItems().Select(x => x.ToString())));
            foreach (var identifier in _colorRepository.GetCurrentlyStoredUniqueIdentifiers().ToList())
            {
                if (!campaignIds.Contains(identifier))
                {
                    _colorRepository.DiscardSetting(identifier);
                }
            }
        }

        #endregion
    }
}
