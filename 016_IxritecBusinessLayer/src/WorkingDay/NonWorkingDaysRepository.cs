/*
 * Decides whether a user may work on a date, combining the user's configuration with table
 * lookups. A date listed in NonWorkingDay blocks work unless an exception row matches the user's
 * id, their SR_ID, or any ST_ID linked to them. A configured weekend day blocks work unless a
 * weekend exception matches in the same way. Each lookup is a top-one query, and any returned row
 * counts as a match.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.WorkingDay;

internal class NonWorkingDaysRepository
{
    private const string NonWorkingDayStatement = @"
         select 1
           from NonWorkingDay
          where NonWorkingDay.NWD_Day = @date";
    private const string NonWorkingDayExceptionStatement = @"
         select 1
           from NonWorkingDayException
           join User_tab
             on User_tab.USR_ID = @usrId
      left join User_tabST
             on User_tabST.USR_ID = User_tab.USR_ID   
          where NonWorkingDayException.NWD_Day = @date
            and (   NonWorkingDayException.ST_ID = User_tabST.ST_ID
                 or NonWorkingDayException.USR_ID = User_tab.USR_ID
                 or NonWorkingDayException.SR_ID = User_tab.SR_ID)";
    private const string WeekendExceptionStatement = @"
         select 1
           from WeekendException
           join User_tab
             on User_tab.USR_ID = @usrId
      left join User_tabST
             on User_tabST.USR_ID = User_tab.USR_ID   
          where WeekendException.WE_WeekendDay = @weekendDay
            and (   WeekendException.ST_ID = User_tabST.ST_ID
                 or WeekendException.USR_ID = User_tab.USR_ID
                 or WeekendException.SR_ID = User_tab.SR_ID)";

    /// <summary>
    /// When the configuration allows starting trips on non-working days, the result is always true.
    /// Otherwise a listed non-working date is decided by its exceptions alone and the weekend check
    /// is skipped. For example, a Saturday that is a listed date with a matching exception returns
    /// true even without a weekend exception.
    /// </summary>
    public bool GetUserCanWorkOnDay(User user, DateTime day, bool considerWeekend, bool considerNonWorkingDays)
    {
        bool canWork = true;

        if (!user.Configuration.IsStartTripOnNonWorkingDayAllowed)
        {
            if (considerNonWorkingDays)
            {
                if (GetDayIsNonWorkingDay(day))
                {
                    canWork = GetUserCanWorkDuringNonWorkingDay(user, day);
                }
                else if (considerWeekend)
                {
                    canWork = GetUserCanWorkDuringWeekend(user, day);
                }
            }
            else if (considerWeekend)
            {
                canWork = GetUserCanWorkDuringWeekend(user, day);
            }
        }

        return canWork;
    }

    public bool GetDayIsNonWorkingDay(DateTime day)
    {
        using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(NonWorkingDayStatement, true, new DbDateParameter("date", day.Date)))
        {
            return (dataReader != null);      
        }
    }

    private bool GetUserCanWorkDuringWeekend(User user, DateTime day)
    {
        bool canWork = true;

        // Days outside WeekendDays return true without a query. The number sent is the 1-based
        // position in WeekendDays, not the DayOfWeek value: with [Saturday, Sunday], Sunday is
        // sent as 2.
        if (user.Configuration.WeekendDays.Contains(day.DayOfWeek))
        {
            using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(WeekendExceptionStatement, true, new DbIntParameter("usrId", user.UserInternalId), new DbIntParameter("weekendDay", user.Configuration.WeekendDays.IndexOf(day.DayOfWeek) + 1)))
            {
                canWork = (dataReader != null);
            }
        }

        return canWork;
    }

    private bool GetUserCanWorkDuringNonWorkingDay(User user, DateTime day)
    {
        using (var dataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(NonWorkingDayExceptionStatement, true, new DbIntParameter("usrId", user.UserInternalId), new DbDateParameter("date", day.Date)))
        {
            return (dataReader != null);      
        }
    }
}
