/*
 * Shifts a recurring task's valid-from date, and its optional valid-till and deadline, by one
 * shared number of days so their gaps are kept; null inputs stay null.
 */
namespace Ixritec.BusinessLayer.Tasks
{
  using System;

  internal static class RecurrentTaskDatesCalculator
  {
    internal static Tuple<DateTime, DateTime?, DateTime?> GetDatesForRecurrentTask(DateTime validFrom, DateTime? validTill, DateTime? deadline)
    {
      // TimeSpan.Days drops the partial day. With validFrom 3 days 5 hours ago, daysToAdd is 4, so
      // the new valid-from lands 19 hours ahead.
      var daysToAdd = DateTime.Now.Subtract(validFrom).Days + 1;
      var nextValidFrom = validFrom.AddDays(daysToAdd);
      DateTime? nextValidTill = null;
      DateTime? nextDeadline = null;
      if (validTill.HasValue)
      {
        nextValidTill = validTill.Value.AddDays(daysToAdd);  
      }

      if (deadline.HasValue)
      {
        nextDeadline = deadline.Value.AddDays(daysToAdd);
      }
      return new Tuple<DateTime, DateTime?, DateTime?>(nextValidFrom, nextValidTill, nextDeadline);
    }
  }
}
