/*
 * Keeps the current user's gamification data in memory, loads it from local storage, replaces it
 * with server downloads, and recomputes it when an appointment or other game object changes. One
 * semaphore serializes the invalidate, recalculate and apply-download paths, so the in-memory
 * data, the update calculator's last values and the stored copy change together. Every replacement
 * goes through SetUserGamificationData, which passes the data on to the calculator, filter
 * provider, activity and KPI managers and games presenter. A recalculation builds an update event,
 * applies it, stores the result and its timeline events, uploads KPIs and raises
 * GainedPointsUpdated on the UI context.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.Filters;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.ApplicationLayer.Gamification.Repositories;

namespace Ixritec.ApplicationLayer.Gamification
{
    /// <summary>
    /// Singleton class that manages the gamification data.
    /// </summary>
    public class GamificationManager
    {
        /// <summary>
        /// Count of one, so only one holder at a time changes _gamificationData, the calculator's
        /// last values and the database together.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;
        
        /// <summary>
        /// Created lazily by Instance on first access.
        /// </summary>
        private static GamificationManager _instance;

        private readonly UserGamificationDataRepository _userGamificationDataRepository;

        /// <summary>
        /// Not readonly so SetNetworkManager can replace it after construction.
        /// </summary>
        private IGamificationNetworkManager _gamificationNetworkManager;
        private readonly GamificationUpdateCalculator _gamificationUpdateCalculator;
        private readonly ActivityGameManager _activityGameManager;
        private readonly CustomerKpiManager _customerKpiManager;

        /// <summary>
        /// Null until data is loaded, and after a stored copy that could not be deserialized.
        /// </summary>
        private UserGamificationData _gamificationData;
        /// <summary>
        /// MinValue keeps GetGamificationDataShouldBeUpdated true until the first applied download
        /// sets it.
        /// </summary>
        private DateTime _lastUpdateTime = DateTime.MinValue;        
        private bool _isInitialized;

        private GamificationManager()
        {
            _semaphore = new SemaphoreSlim(1);

            _userGamificationDataRepository = new UserGamificationDataRepository();
            var gamificationKpiLastValueRepository = new GamificationKpiLastValueRepository();

            SetNetworkManager(new GamificationNetworkManager());

            // The calculator and the presenter both get these same instances, so they must exist
            // before either is built, and invalidating them affects both.
            _activityGameManager = new ActivityGameManager();
            _customerKpiManager = new CustomerKpiManager();
            _gamificationUpdateCalculator = new GamificationUpdateCalculator(gamificationKpiLastValueRepository, _activityGameManager, _customerKpiManager);

            CustomerFilterProvider = new CustomerFilterProvider();
            GamesManager = new GamesPresenter(CustomerFilterProvider, _activityGameManager, this, _customerKpiManager);
        }

        public static GamificationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new GamificationManager();
                }

                return _instance;
            }
        }

        internal void SetNetworkManager(IGamificationNetworkManager networkManager)
        {
            _gamificationNetworkManager = networkManager;
        }

        internal CustomerFilterProvider CustomerFilterProvider { get; }
        public GamesPresenter GamesManager { get; }

        /// <summary>
        /// Does not take the semaphore. _isInitialized is set only after both awaits finish, so an
        /// exception in them leaves GetLeaderboardForGameAsync throwing.
        /// </summary>
        internal async Task InitializeAsync()
        {
            var gamificationDataFromDb = await LoadGamificationDataFromDbAsync();
            await SetUserGamificationData(gamificationDataFromDb, fullInvalidate: true);

            _isInitialized = true;
        }

        /// <summary>
        /// False when the data is null, Games is null or Games is empty.
        /// </summary>
        public bool IsGamificationAvailable => _gamificationData?.Games?.Any() == true;

        /// <summary>
        /// Example: after an update at 10:00 this turns true once the local time is later than
        /// 10:30.
        /// </summary>
        public bool GetGamificationDataShouldBeUpdated() => _lastUpdateTime.AddMinutes(30) < DateTime.Now;

        public async Task UpdateGamificationDataAsync()
        {
            // UpdateGamificationData returns void, so this task's completion does not include the
            // upload and download it starts.
            UpdateGamificationData();
        }

        /// <summary>
        /// Two passes, each taking and releasing the semaphore separately: first as a plain object
        /// change for the appointment, then with the appointment as the finishing activity.
        /// </summary>
        internal async Task RecalculateOnActivityFinished(int activityId)
        {
            await RecalculateObjectAsync(GameObjectType.Appointment, activityId);
            await RecalculateAsync(GameObjectType.Appointment, finishingActivityId: activityId, objectId: null);
        }

        internal async Task RecalculateObjectAsync(GameObjectType objectType, int? objectId)
        {
            await RecalculateAsync(objectType, finishingActivityId: null, objectId: objectId);
        }

        /// <summary>
        /// Throws NotSupportedException until InitializeAsync has completed.
        /// </summary>
        internal async Task<System.Collections.Generic.IEnumerable<JsonSerializableData.Get.LeaderboardPlayer>> GetLeaderboardForGameAsync(Game game)
        {
            ThrowNotSupportedExceptionIfNotInitialized();
            return await _gamificationNetworkManager.LoadLeaderboardForGameAsync(game);
        }

        #region Private Methods
        /// <summary>
        /// Call this when this instance is no longer valid
        /// </summary>
        /// <remarks>Not calling this when this class is no longer valid can cause the gamification data of
        /// the last user to be corrupted, leading to user specific loss of gamification data.</remarks>
        internal async Task InvalidateAsync()
        {
            await _semaphore.WaitAsync();
            try
            {
                // May be null if the stored JSON could not be read; the null is passed on to the
                // dependants.
                var gamificationData = await LoadGamificationDataFromDbAsync();
                await SetUserGamificationData(gamificationData, fullInvalidate: true);
                await _gamificationUpdateCalculator.InitializeLastValuesFull(gamificationData);

                // Started while the semaphore is still held; its own wait only happens after
                // network calls and resolves once the finally below releases.
                UpdateGamificationData();
            }
            catch(Exception ex)
            {
                // Errors are logged and not rethrown, so callers cannot tell the reload failed.
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync(ex.ToString());
            }
            finally
            {
                _semaphore.Release();
            }
        }

        internal async Task ClearAllGamificationDataAsync()
        {
            await _userGamificationDataRepository.ClearTableAsync();
        }

        private async Task RecalculateAsync(GameObjectType? objectType, int? finishingActivityId, int? objectId)
        {
            await _semaphore.WaitAsync();
            try
            {
                // With no games nothing is calculated, stored or raised.
                if (IsGamificationAvailable)
                {
                    var updateEvent = await _gamificationUpdateCalculator.GenerateUpdateEvent(_gamificationData, objectType, finishingActivityId, objectId);
                    if (!updateEvent.IsEmpty())
                    {
                        var oldGamificationData = _gamificationData;

                        // The activity game manager gets the old data and the event before the
                        // updated data is built.
                        await _activityGameManager.ApplyUpdatesAsync(oldGamificationData, updateEvent);

                        var newGamificationData = oldGamificationData.ApplyUpdates(updateEvent);

                        await SetUserGamificationData(newGamificationData, fullInvalidate: false);
                        // Receives both new and old data so last values can be set from the change
                        // between them.
                        await _gamificationUpdateCalculator.InitializeLastValues(newGamificationData, oldGamificationData);

                        await SaveGamificationDataToDbAsync(newGamificationData);
                        await GamificationTimelineManager.Instance.SaveEventsToDatabaseAsync(updateEvent.GameEvents);

                        // Not awaited; the KPI upload can still be running after the semaphore is
                        // released.
                        _gamificationNetworkManager.SendKpiUpdateRequestAsync(newGamificationData);
                        // Raised only when the update event was not empty.
                        OnGainedPointsUpdated();
                    }
                }
            }
            catch(Exception ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogErrorAsync(ex.ToString());
            }
            finally
            {
                _semaphore.Release();
            }
        }

        /// <summary>
        /// Uploads KPIs first and downloads only when that upload reports success; the semaphore is
        /// held just while applying a download, so network waits do not block recalculation.
        /// </summary>
        private async void UpdateGamificationData()
        {
            if (await _gamificationNetworkManager.SendKpiUpdateRequestAsync(_gamificationData))
            {
                // Updated is compared as a tick count against the current UTC ticks.
                if (_gamificationData == null /* No gamification data downloaded before */
                    || _gamificationData.Updated < DateTime.UtcNow.Ticks /* Data changed server side */)
                {
                    var downloadedData = await _gamificationNetworkManager.LoadGamificationDataFromNetworkAsync();
                    // A null download leaves the data and _lastUpdateTime unchanged, so the next
                    // staleness check still asks for an update.
                    if (downloadedData != null)
                    {
                        await _semaphore.WaitAsync();
                        try
                        {
                            await SetUserGamificationData(downloadedData, fullInvalidate: true);
                            await _gamificationUpdateCalculator.InitializeLastValuesFull(downloadedData);

                            await SaveGamificationDataToDbAsync(downloadedData);

                            // Skipped when any step above throws, so a failed apply is retried on
                            // the next check.
                            _lastUpdateTime = DateTime.Now;
                        }
                        catch(Exception ex) 
                        {
                            await ApplicationSessionContext.Instance.Logger.LogWarningAsync(ex.ToString());
                        }
                        finally 
                        {
                            _semaphore.Release(); 
                        }
                    }
                }
            }
        }

        /// <summary>
        /// fullInvalidate is true for loads and downloads and false for incremental recalculation;
        /// the field is set before the dependants are told, and the presenter is awaited last.
        /// </summary>
        private async Task SetUserGamificationData(UserGamificationData newGamificationData, bool fullInvalidate)
        {
            _gamificationData = newGamificationData;
            
            _gamificationUpdateCalculator.Invalidate(fullInvalidate);
            CustomerFilterProvider.Invalidate(newGamificationData, fullInvalidate);
            _activityGameManager.Invalidate(fullInvalidate);
            _customerKpiManager.Invalidate(fullInvalidate);

            await GamesManager.InvalidateAsync(newGamificationData);
        }

        private async Task SaveGamificationDataToDbAsync(UserGamificationData userGamificationData)
        {
            // Stored under whichever user is current at the moment of the call.
            await _userGamificationDataRepository.SaveUserGamificationDataAsync(ApplicationSessionContext.Instance.CurrentUser, userGamificationData);
        }

        private async Task<UserGamificationData> LoadGamificationDataFromDbAsync()
        {
            // Only JsonException is caught; the returned null makes IsGamificationAvailable false.
            try { return await _userGamificationDataRepository.LoadUserGamificationDataAsync(ApplicationSessionContext.Instance.CurrentUser); }
            catch(JsonException ex)
            {
                await ApplicationSessionContext.Instance.Logger.LogWarningAsync($"Could not deserialize gamification data: {ex}");
                return null;
            }
        }

        private void ThrowNotSupportedExceptionIfNotInitialized()
        {
            if (!_isInitialized)
            {
                throw new NotSupportedException("GamificationManager not initialized");
            }
        }

        public event EventHandler GainedPointsUpdated;
        private void OnGainedPointsUpdated()
        {
            // Copying the handler first means an unsubscribe after the null check cannot cause a
            // null invoke.
            var eventHandler = GainedPointsUpdated;
            if (eventHandler != null)
            {
                // Event handlers expected to be executed on the UI thread
                ApplicationSessionContext.Instance.PostInUiContext(() => eventHandler.Invoke(this, EventArgs.Empty));
            }
        }
        #endregion Private Methods
    }
}
