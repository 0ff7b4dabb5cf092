/*
 * Keeps two per-monitoring-answer values in Android shared preferences: a session Guid and a scene
 * counter. Both live in separate private preference files and use the same key, built from a fixed
 * prefix plus the answer id. For example, id 42 gives the key "MonitoringAnswerId42". Every method
 * opens the preference file again through Application.Context, so separate instances with the same
 * id read and write the same stored values. ClearCache deletes both entries, so the next
 * GetSessionId call creates a new Guid and the count goes back to 0.
 */
using Android.App;
using Android.Content;

namespace AndroidRallatoService.Monitorings
{
    internal class MonitoringAnswer
    {
        private const string SessionSharedPreference = "MonitoringAnswerSession";
        private const string ScenesSharedPreference = "MonitoringAnswerScenes";
        private const string PrefixMonitoringId = "MonitoringAnswerId";
        
        /// <summary>
        /// Selects the key in both preference files; it is never changed after construction.
        /// </summary>
        private readonly int _monitoringAnswerId;

        internal MonitoringAnswer(int monitoringAnswerId)
        {
            _monitoringAnswerId = monitoringAnswerId;
        }

        /// <summary>
        /// Creates the session id on first use and persists it, so later calls with the same answer
        /// id get the same Guid until ClearCache removes it.
        /// </summary>
        internal System.Guid GetSessionId()
        {
            System.Guid sessionId;
            var sessionSharedPreference = Application.Context.GetSharedPreferences(SessionSharedPreference, FileCreationMode.Private);
            var prefixMonitoringId = PrefixMonitoringId + _monitoringAnswerId;
            if (sessionSharedPreference.Contains(prefixMonitoringId))
            {
                var sessionIdString = sessionSharedPreference.GetString(prefixMonitoringId, "");
                sessionId = new System.Guid(sessionIdString);
            }
            else
            {
                sessionId =  System.Guid.NewGuid();
                var editor = sessionSharedPreference.Edit();
                editor.PutString(prefixMonitoringId, sessionId.ToString());
                // Commit writes synchronously, so the stored id is visible to any instance created
                // right after this call.
                editor.Commit();
            }

            return sessionId;
        }
        
        /// <summary>
        /// Adds one to the stored count, which starts at 0 when the key is absent. Read, increment
        /// and write are separate steps, so concurrent callers could lose an increment.
        /// </summary>
        internal void AddScene()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ScenesSharedPreference, FileCreationMode.Private);
            var prefixMonitoringId = PrefixMonitoringId + _monitoringAnswerId;
            var numSceneValue = sharedPreferences.GetInt(prefixMonitoringId, 0);
            numSceneValue++;
            var editor = sharedPreferences.Edit();
            editor.PutInt(prefixMonitoringId, numSceneValue);
            editor.Commit();
        }

        /// <summary>
        /// Gives 0 when nothing has been stored for this answer id yet.
        /// </summary>
        internal int GetCountScenes()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ScenesSharedPreference, FileCreationMode.Private);
            var prefixMonitoringId = PrefixMonitoringId + _monitoringAnswerId;
            return sharedPreferences.GetInt(prefixMonitoringId, 0);
        }
        
        internal void ClearCache()
        {
            RemoveSessionId();
            RemoveCountScenes();
        }
        
        private void RemoveSessionId()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(SessionSharedPreference, FileCreationMode.Private);
            var prefixMonitoringId = PrefixMonitoringId + _monitoringAnswerId;
            var editor = sharedPreferences.Edit();
            editor.Remove(prefixMonitoringId);
            editor.Commit();
        }
        
        private void RemoveCountScenes()
        {
            var sharedPreferences = Application.Context.GetSharedPreferences(ScenesSharedPreference, FileCreationMode.Private);
            var prefixMonitoringId = PrefixMonitoringId + _monitoringAnswerId;
            var editor = sharedPreferences.Edit();
            editor.Remove(prefixMonitoringId);
            editor.Commit();
        }
    }
}
