/*
 * Gives the current local date and time through one shared instance created on first use.
 */
using System;

namespace Ixritec.ApplicationLayer.Core
{
    /// <summary>
    /// Current local date and time for the application layer.
    /// </summary>
    internal class CurrentDateTime
    {
        private static CurrentDateTime _instance;

        internal static CurrentDateTime Instance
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

        internal DateTime Get()
        {
            // Local time of the device, read anew on each call; nothing is cached.
            return DateTime.Now;
        }
    }
}
