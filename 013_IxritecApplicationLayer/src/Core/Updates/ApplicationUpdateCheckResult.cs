/*
 * Wraps an updater check result and exposes its deadline, whether a new version exists, and
 * whether an available update's deadline has already passed by the current clock.
 */
using System;
using Ixritec.Updater.Contract;

namespace Ixritec.ApplicationLayer.Core.Updates
{
    public class ApplicationUpdateCheckResult
    {
        private readonly UpdateCheckResult _checkResult;

        internal ApplicationUpdateCheckResult(UpdateCheckResult result)
        {
            _checkResult = result;
        }

        public DateTime? DeadlineDate
        {
            get { return _checkResult.DeadlineDate; }
        }

        public bool IsDeadlineBreached
        {
            // Breached only when an update is available and a deadline is set and lies before now;
            // with no update or no deadline it is never breached.
            get { return _checkResult.IsUpdateAvailable && _checkResult.DeadlineDate != null && _checkResult.DeadlineDate < CurrentDateTime.Instance.Get(); }
        }

        public bool IsNewVersionAvailable
        {
            get { return _checkResult.IsUpdateAvailable; }
        }
    }
}
