/*
 * Trip length rules: single day, overnight or multiday each with or without start-day time
 * considered, or one trip per day.
 */
namespace Ixritec.ApplicationLayer.WorkingDay
{
    public enum TripMode
    {
        SingleDay,
        OvernightStartDayTimeConsidered,
        OvernightStartDayTimeNotConsidered,
        MultidayStartDayTimeConsidered,
        MultidayStartDayTimeNotConsidered,
        SingleDayOneTripPerDay
    }
}
