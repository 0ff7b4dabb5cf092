/*
 * Carries the outcome of the checks made before a trip may end. IsEverythingOk is true only if the
 * trip is running, no mandatory form or task is left unfilled, no activity is in progress or
 * opened, and no drivers log is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Cars;
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.BusinessLayer.WorkingDay
{
   public class TripEndCheckResult
   {
      public bool IsEverythingOk => IsTripRunning && !MandatoryFormsNotFilled.Any() && !MandatoryTasksNotFilled.Any() && InProgressActivities.Count <= 0 && OpenedActivities.Count <= 0 && InProgressDriversLog == null;
      public bool IsTripRunning { get; internal set; }
      public IEnumerable<FormDefinition> MandatoryFormsNotFilled { get; internal set; }
      public IEnumerable<Tasks.Task> MandatoryTasksNotFilled { get; internal set; }
      public ActivityCollection InProgressActivities { get; internal set; }
      public ActivityCollection OpenedActivities { get; internal set; }
      public InProgressDriversLog InProgressDriversLog { get; internal set; }
   }
}
