/*
 * Supplies the current time through one shared instance that can be pinned to a fixed value. Get
 * gives DateTime.Now until Set stores a value, and gives that value until Reset clears it.
 */
using System;

namespace Ixritec.BusinessLayer.Infrastructure
{
    class CurrentDateTime
    {
        private DateTime? _currentDateTime;

        static CurrentDateTime _instance;
        static internal CurrentDateTime Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CurrentDateTime();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the local clock time, not UTC, when nothing was set; a set value is returned as
        /// stored, with no clock advancing from it.
        /// </summary>
        internal DateTime Get()
        {
            if (!_currentDateTime.HasValue)
            {
                return DateTime.Now;
            }
            return _currentDateTime.Value;
        }

        internal void Set(DateTime dateTime)
        {
            _currentDateTime = dateTime;
        }

        internal void Reset()
        {
            _currentDateTime = null;
        }
    }
}
