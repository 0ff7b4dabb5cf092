/*
 * Decides whether a monitoring question is available. One without SuperId always is. One with
 * SuperId is available only when its SQL Condition, run with the parent's answer, returns a row,
 * and a null Condition makes it unavailable.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
    internal class MonitoringQuestionRepository
    {
        private const string TemplateStatement = @"
         select 1 where 1 = 1 ";

        internal const string MacroParentAnswer = "%PARENT_ANSWER%";

        internal bool IsMonitoringQuestionAvailable(MonitoringQuestion monitoringQuestion, string parentAnswer)
        {
            var retVal = false;

            if (!monitoringQuestion.SuperId.HasValue)
            {
                retVal = true;
            }
            else if (monitoringQuestion.Condition != null)
            {
                // Condition is appended after where 1 = 1, so "and %PARENT_ANSWER% = 'Y'" becomes
                // "select 1 where 1 = 1 and @param = 'Y'", with the answer bound as a parameter.
                var statement = TemplateStatement + monitoringQuestion.Condition.Replace(MacroParentAnswer, "@param");
                using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(statement, true,
                    new DbStringParameter("@param", parentAnswer, true)))
                    retVal = row != null;
            }

            return retVal;
        }
    }
}
