/*
 * Trip length model: single day, overnight or multiday, with overnight and multiday each split by
 * whether the start-day time counts.
 */
namespace Ixritec.BusinessLayer.Configurations
{
    public enum TripMode
    {
        SingleDay = 0,
        OvernightStartDayTimeConsidered = 1,
        OvernightStartDayTimeNotConsidered = 2,
        MultidayStartDayTimeConsidered = 3,
        MultidayStartDayTimeNotConsidered = 4,
        SingleDayOneTripPerDay = 5,
    }
}
