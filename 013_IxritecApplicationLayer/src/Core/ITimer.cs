/*
 * Timer with a settable Interval; Start takes the action to run, Stop ends it.
 */
using System;

namespace Ixritec.ApplicationLayer.Core
{
    public interface ITimer
    {
        TimeSpan Interval { get; set; }
        void Start(Action action);
        void Stop();
    }
}
