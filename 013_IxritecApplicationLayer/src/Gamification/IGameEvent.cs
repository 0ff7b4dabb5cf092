/*
 * A gamification event, made up of its GameEventType and the DateTime attached to it.
 */
using System;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;

namespace Ixritec.ApplicationLayer.Gamification
{
    public interface IGameEvent
    {
        GameEventType GameEventType { get; }

        DateTime DateTime { get; }
    }
}
