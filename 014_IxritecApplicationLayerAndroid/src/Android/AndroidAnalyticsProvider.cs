using Ixritec.ApplicationLayer.Infrastructure;
using System;
using System.Runtime.CompilerServices;

namespace Ixritec.ApplicationLayer.Android.Android
{
    /// <summary>
    /// Logging Managing class used for handling logging exceptions and log entries.
    /// </summary>
    internal class AndroidAnalyticsProvider : IAnalyticsProvider
    {
        /// <summary>
        /// Processes an exception; nothing is recorded on this platform.
        /// </summary>
        /// <param name="exception"></param>
        /// <param name="wasHandled"></param>
        public void ProcessException(Exception exception, bool wasHandled)
        {
        }
    }
}
