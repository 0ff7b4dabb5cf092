/*
 * Collects the dependencies of one source question, keyed by the depending row id within
 * MonitoringDefRowDependency. Its filter limits rows to that monitoring and source, and Load
 * builds each MonitoringQuestionDependency from the stored ids.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class MonitoringQuestionDependencyCollection : BusinessObjectCollection<Int32, MonitoringQuestionDependency>
   {
      private const String OnlySourceQuestionDependencyStatement = @"
         and MonitoringDefRowDependency.MTD_ID = @monitoringId
         and MonitoringDefRowDependency.MTDR_ID_Source = @sourceQuestionId";
      private readonly Int32 _monitoringId;
      private readonly Int32 _monitoringSourceQuestionId;

      internal MonitoringQuestionDependencyCollection(Int32 monitoringId, MonitoringQuestion sourceQuestion)
         :base("MTDR_ID_Depending", "MonitoringDefRowDependency", 
                  MonitoringQuestionDependencyCollection.OnlySourceQuestionDependencyStatement,
                  new DbIntParameter("monitoringId", monitoringId),
                  new DbIntParameter("sourceQuestionId", sourceQuestion.MonitoringQuestionInternalId))
      {
         // The base constructor has already run when this check executes. Sources of any data type
         // other than Logical, Distribution, OutOfStock or ShelfLevelCompliance are rejected with
         // InvalidOperationException.
         if (sourceQuestion.DataType != MonitoringQuestionDataType.Logical
             && sourceQuestion.DataType != MonitoringQuestionDataType.Distribution
             && sourceQuestion.DataType != MonitoringQuestionDataType.OutOfStock
             && sourceQuestion.DataType != MonitoringQuestionDataType.ShelfLevelCompliance)
         {
            throw new InvalidOperationException();
         }
         this._monitoringId = monitoringId;
         this._monitoringSourceQuestionId = sourceQuestion.MonitoringQuestionInternalId;
      }

      /// <summary>
      /// The primary key is an MTDR_ID_Depending value, combined with the stored monitoring and
      /// source ids.
      /// </summary>
      protected override MonitoringQuestionDependency Load(Int32 primaryKey)
      {
         return new MonitoringQuestionDependency(this._monitoringId, this._monitoringSourceQuestionId, primaryKey);
      }
   }
}
