/*
 * Describes how one depending question relates to a source question in a monitoring, loaded from
 * MonitoringDefRowDependency joined to the depending MonitoringDefRow. The constructor runs a
 * single-row query and throws when the pair is absent. The answer definition is converted
 * immediately, while the depending question itself is created only on first access through the
 * factory.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Instances come from MonitoringQuestionDependencyCollection.Load, one per depending row of a
   /// source question.
   /// </summary>
   public class MonitoringQuestionDependency
   {
      #region Constants
      /// <summary>
      /// AnsType comes from the joined depending row, not from the source one.
      /// </summary>
      private const String MonitoringQuestionDependencyStatement = @"
      select MonitoringDefRowDependency.MTDR_ID_Depending as MonitoringQuestionDependencyInternalId,
             MonitoringDefRowDependency.MTDRD_AnswerDefinition as MutualAnswerDefinition,
             MonitoringDefRow.MTDR_AnsType as AnsType
      from MonitoringDefRowDependency
           join MonitoringDefRow 
                on MonitoringDefRowDependency.MTD_ID = MonitoringDefRow.MTD_ID
               and MonitoringDefRowDependency.MTDR_ID_Depending = MonitoringDefRow.MTDR_ID
      where     MonitoringDefRowDependency.MTD_ID = @monitoringId 
            and MonitoringDefRowDependency.MTDR_ID_Source = @monitoringSourceQuestionId
            and MonitoringDefRowDependency.MTDR_ID_Depending = @monitoringDependingQuestionId";
      #endregion

      internal MonitoringQuestionDependency(Int32 monitoringId, Int32 monitoringSourceQuestionId, Int32 monitoringQuestionDependencyInternalId)
      {
         // Must be set before FillFieldsFromDataReader, which creates the question factory from
         // it.
         this._monitoringId = monitoringId;
         using (DbDataReaderRow dbRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(MonitoringQuestionDependency.MonitoringQuestionDependencyStatement, true,
                        new DbIntParameter("monitoringId", monitoringId),
                        new DbIntParameter("monitoringSourceQuestionId", monitoringSourceQuestionId),
                        new DbIntParameter("monitoringDependingQuestionId", monitoringQuestionDependencyInternalId)))
         {
            // Missing source/depending pairs, or a depending id without a matching definition row,
            // end in RecordNotFoundException.
            if (dbRow == null)
            {
               throw new RecordNotFoundException();
            }
            this.FillFieldsFromDataReader(dbRow);
         }
      }

      public Int32 MonitoringQuestionDependencyInternalId { get; private set; }
      public MonitoringQuestion Question { get { return this._question.Value; } }
      public MonitoringDependencyDefinition DependencyDefinition { get; private set; }

      /// <summary>
      /// Read fields from data reader.
      /// </summary>
      /// <param name="readerRow"></param>
      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         // Is 0 when the column is NULL. The lazy question below reads this property at creation
         // time.
         this.MonitoringQuestionDependencyInternalId = readerRow.GetIntValue("MonitoringQuestionDependencyInternalId").GetValueOrDefault();
         MonitoringQuestionFactory monitoringQuestionFactory = new MonitoringQuestionFactory(this._monitoringId);
         MonitoringQuestionDataType ansType = (MonitoringQuestionDataType)readerRow.GetIntValue("AnsType").GetValueOrDefault();

         // The depending question is built on first access, using the answer type read from the
         // depending row.
         this._question = new Lazy<MonitoringQuestion>(
               () => monitoringQuestionFactory
                        .CreateQuestion(MonitoringQuestionDependencyInternalId, ansType));

         // The stored answer definition text is converted eagerly, so an unconvertible value
         // surfaces during construction, not on first access.
         String dependencyDefinitionDbValue = readerRow.GetStringValue("MutualAnswerDefinition");
         MonitoringDependencyDefinitionToDbValueConverter dependencyDefinitionToDbValueConverter = new MonitoringDependencyDefinitionToDbValueConverter();
         this.DependencyDefinition = dependencyDefinitionToDbValueConverter.Convert(dependencyDefinitionDbValue);

      }

      private readonly Int32 _monitoringId;
      private Lazy<MonitoringQuestion> _question;
   }
}
