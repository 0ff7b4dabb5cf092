/*
 * Activity source colors are read through one shared instance whose repository lives in the
 * "ActivitySourceColors" settings group under the "activitySourceColor" prefix. Lookups go by each
 * source's UniqueIdentifier. The clean-up compares the stored identifiers with those of the
 * current subordinates and offered calendars, and discards the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.ApplicationLayer.Core.ColorPalettes
{
    /// <summary>
    /// Gives every activity source (subordinate user or external calendar) its own color from the
    /// palette, kept in the application settings per unique identifier.
    /// </summary>
    internal class ActivitySourceColorManager
    {
        #region Constants

        private const string ActivitySourceColorPrefix = "activitySourceColor";

        #endregion

        #region Globals

        private static ActivitySourceColorManager _instance;

        private readonly ApplicationSettingsColorRepository _colorRepository;

        #endregion

        #region Properties

        internal static ActivitySourceColorManager Instance
        {
            // Created on first use, so ApplicationSessionContext.Instance and its settings factory
            // must be ready by then.
            get { return _instance ?? (_instance = new ActivitySourceColorManager()); }
        }

        #endregion

        #region 'Constructors'

        private ActivitySourceColorManager()
        {
            // Every ColorPalette member, in declaration order, is handed to the repository as the
            // set of colors to use.
            _colorRepository = new ApplicationSettingsColorRepository(
                ApplicationSessionContext.Instance.ApplicationSettingsFactory.CreateWithGroup("ActivitySourceColors"),
                ActivitySourceColorPrefix,
                Enum.GetValues(typeof(ColorPalette)).Cast<ColorPalette>().ToArray());
        }

        #endregion

        #region Methods

        internal ColorPalette GetActivitySourceColor(IActivitySource activitySource)
        {
            return _colorRepository.GetColor(activitySource.UniqueIdentifier);
        }

        /// <summary>
        /// Drops the stored colors of sources that are gone: subordinates the signed-in user no
        /// longer has and external calendars no longer offered. With no user signed in, the colors
        /// are kept.
        /// </summary>
        internal async Task RemoveOldActivitySourceFromSettingsAsync()
        {
            var currentUser = ApplicationSessionContext.Instance.CurrentUser;
            if (currentUser == null)
            {
                return;
            }

            // Subordinate identifiers come from each loaded user's ToString, so they match stored
            // keys only where that string equals the source's UniqueIdentifier.
            var sourceIdentifiers = new List<string>();
            await CustomTaskScheduler.Schedule(() =>
            {
                var filter = new UserCollectionFilterBuilder();
                filter.FilterSubordinatesOfUser(currentUser.BlUser);
                var userCollection = new UserCollection();
                sourceIdentifiers.AddRange(userCollection.LoadItems(filter).Select(x => x.ToString()));
            });

            // With external calendars switched off, no calendar identifiers are added, so any
            // stored calendar colors are discarded below.
            if (ApplicationSessionContext.Instance.ExternalCalendarSettings.AreExternalCalendarsActive)
            {
                var calendars = await ApplicationSessionContext.Instance.ExternalCalendarManager.GetCalendarsAsync();
                sourceIdentifiers.AddRange(calendars.Select(x => x.UniqueIdentifier));
            }

            // The stored identifiers are copied first, so that discarding settings inside the loop
            // does not change the sequence being enumerated.
            foreach (var identifier in _colorRepository.GetCurrentlyStoredUniqueIdentifiers().ToList())
            {
                if (!sourceIdentifiers.Contains(identifier))
                {
                    _colorRepository.DiscardSetting(identifier);
                }
            }
        }

        #endregion
    }
}
