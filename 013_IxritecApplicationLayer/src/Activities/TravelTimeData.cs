/*
 * Immutable result of the route service for one travel slot: whether processing succeeded, an
 * optional travel time, and an optional distance in whole metres.
 */
using System;

namespace Ixritec.ApplicationLayer.Activities
{
    internal class TravelTimeData
    {
        internal TravelTimeData(bool successfullyProcessed, TimeSpan? travelTimeToActivity, int? distanceInMetersToActivity)
        {
            SuccessfullyProcessed = successfullyProcessed;
            TravelTimeToActivity = travelTimeToActivity;
            DistanceInMetersToActivity = distanceInMetersToActivity;
        }

        internal bool SuccessfullyProcessed { get; }

        internal TimeSpan? TravelTimeToActivity { get; }

        internal int? DistanceInMetersToActivity { get; }
    }
}
