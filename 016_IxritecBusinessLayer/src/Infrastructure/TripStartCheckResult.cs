/*
 * Carries the outcome of the checks made before a trip starts; the flags are set only inside this
 * assembly and callers read them.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
   public class TripStartCheckResult
   {
      /// <summary>
      /// True only when all five flags are false, so a freshly created instance counts as OK.
      /// </summary>
      public bool IsEverythingOk => !this.AnotherTripIsAlreadyRunning && !this.TripHasBeenStartedAlready && !this.InProgressDriversLogIsMandatory && !this.TripStartIsNotAllowedForCurrentDay && !this.NextTripIsNotAllowedForCurrentDay;
      public bool AnotherTripIsAlreadyRunning { get; internal set; }
      public bool TripHasBeenStartedAlready { get; internal set; }
      public bool InProgressDriversLogIsMandatory { get; internal set; }
      public bool TripStartIsNotAllowedForCurrentDay { get; internal set; }
      public bool NextTripIsNotAllowedForCurrentDay { get; internal set; }   
   }
}
