/*
 * Sums the numeric answers given for one question within one stored monitoring answer. The object
 * is bound to a HistoricalMonitoringAnswer at construction. GetMonitoringAnswerSum then runs a
 * scalar query keyed by that answer's id, its definition's id and the question's real id.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class MonitoringStatistics
    {
        private readonly HistoricalMonitoringAnswer _monitoringAnswer;

        /// <summary>
        /// Each row adds its manual answer, or the automatic answer when the manual one is null.
        /// Rows whose answer type is not in the listed kinds are left out of the sum.
        /// </summary>
        private const string SumMonitoringAnswerStatement = @"
         select sum(coalesce(MTAR_Answer, MTAR_AutomaticAnswer))
         from MonitoringAnsRow 
               join MonitoringDefRow 
                 on     MonitoringDefRow.MTDR_ID = MonitoringAnsRow.MTDR_ID 
                    and MonitoringDefRow.MTD_ID = @monitoringDefId                      
                    and MonitoringDefRow.MTDR_RealId = @questionRealId
                    and MonitoringDefRow.MTDR_AnsType in (@QDecimal, @QInteger, @QLogical, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice)
      where mta_id = @monitoringAnswerId";

        internal MonitoringStatistics(HistoricalMonitoringAnswer monitoringAnswer)
        {
            _monitoringAnswer = monitoringAnswer;
        }

        /// <summary>
        /// Every definition row of this definition that carries the given MTDR_RealId and a listed
        /// answer type adds to the sum.
        /// </summary>
        public decimal GetMonitoringAnswerSum(string questionRealId)
        {
            // The allowed answer types are passed as parameters built from
            // MonitoringQuestionDataType. The SQL therefore follows the enum's numeric values.
            decimal sum = DatabaseContext.Current.Database.ExecuteScalar<decimal>(
                SumMonitoringAnswerStatement,
                true,
                new DbIntParameter("monitoringAnswerId", _monitoringAnswer.MonitoringAnswerInternalId),
                new DbIntParameter("monitoringDefId", _monitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId),
                new DbStringParameter("questionRealId", questionRealId, true),
                new DbIntParameter("QDecimal", (int)MonitoringQuestionDataType.Decimal),
                new DbIntParameter("QInteger", (int)MonitoringQuestionDataType.Integer),
                new DbIntParameter("QLogical", (int)MonitoringQuestionDataType.Logical),
                new DbIntParameter("QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                new DbIntParameter("QFacings", (int)MonitoringQuestionDataType.Facings),
                new DbIntParameter("QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock),
                new DbIntParameter("QDistribution", (int)MonitoringQuestionDataType.Distribution),
                new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance),
                new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price));
            
            return sum;
        }
    }
}
