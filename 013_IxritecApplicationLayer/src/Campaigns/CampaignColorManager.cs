using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.ColorPalettes;

namespace Ixritec.ApplicationLayer.Campaigns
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

        #endregion
    }
}
