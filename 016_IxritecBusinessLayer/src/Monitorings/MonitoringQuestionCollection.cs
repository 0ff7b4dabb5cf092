/*
 * Holds monitoring questions keyed by MTDR_ID and ordered by MTDR_SeqNo. The generic base
 * collection is configured with the MonitoringDefRow table, a SQL filter fragment and its
 * parameters. There are three selections. The first is every allowed question of a monitoring. The
 * second narrows that to the conditional children of one parent row. The third is the calculated
 * decimal questions that follow and reference a given question. Individual items are materialised
 * by Load, which reads a row's answer type. It then routes static columns (99) and action columns
 * (101) to their own factory methods and all other types to the generic question factory.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Collection of monitoring questions
   /// </summary>
   public class MonitoringQuestionCollection:BusinessObjectCollection<Int32, MonitoringQuestion>
   {
      #region constants
      /// <summary>
      /// Reads the row's answer and init types plus, through a left join on MTDR_RelatedQuestion,
      /// the related row's answer type and flags. When there is no related row, the last two
      /// columns are NULL.
      /// </summary>
      private const String MonitoringRowStatement = @"
         select MonitoringDefRow.MTDR_AnsType as AnsType,
                MonitoringDefRow.MTDR_InitType as InitType,
                MonitoringDefRowSuperID.MTDR_AnsType as SuperIdAnsType,
                MonitoringDefRowSuperID.MTDR_Flags as ParentQuestionFlags
         from MonitoringDefRow
              left outer join MonitoringDefRow as MonitoringDefRowSuperID
                on MonitoringDefRowSuperID.MTD_ID = MonitoringDefRow.MTD_ID
               and MonitoringDefRowSuperID.MTDR_ID = MonitoringDefRow.MTDR_RelatedQuestion
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";
      /// <summary>
      /// Each filter fragment begins with AND so it can be concatenated after another condition.
      /// </summary>
      private const String OnlyMonitoringStatement = @"
         AND MTD_ID = @monitoring_id";
      /// <summary>
      /// Restricts rows to the listed answer types, including the static and action column codes.
      /// Rows with any other MTDR_AnsType are left out of the first two constructors' collections.
      /// </summary>
      private const String OnlyAllowedRowsStatement = @"
         and MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @StaticColumn, @ActionColumn, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice)";
      /// <summary>
      /// Keeps decimal rows with the Calculated init type that come after the parent in sequence.
      /// Their InitParam must contain "MonitoringAnswer." followed by the parent's real id, or
      /// contain "Custom.". A NULL parent Id makes the whole condition false, so the collection is
      /// empty. For example, with a parent Id of Q5 and SeqNo 10, a row with SeqNo 12 and InitParam
      /// "MonitoringAnswer.Q5*2" matches, but a matching row with SeqNo 8 does not.
      /// </summary>
      private const String OnlyCalculatedRowsStatement = @"
         and MonitoringDefRow.MTDR_AnsType in (@QDecimal)
         and MonitoringDefRow.MTDR_InitType = @TCalculated
         and @parentQuestionRealId is not null
         and MonitoringDefRow.MTDR_SeqNo > @parentQuestionSeqNo
         and (   MonitoringDefRow.MTDR_InitParam like ""%MonitoringAnswer."" ||  @parentQuestionRealId || ""%""
              or MonitoringDefRow.MTDR_InitParam like '%' || ""%Custom."" || '%')";
      /// <summary>
      /// Added only for the conditional-children selection; it limits rows to those whose
      /// MTDR_SuperID equals the parent's internal id.
      /// </summary>
      private const String OnlyConditionalQuestionsStatement = @"
         AND MTDR_SuperID = @parentQuestionInternalId";

      /// <summary>
      /// Answer type codes that are not MonitoringQuestionDataType members. They are bound into
      /// OnlyAllowedRowsStatement and compared against AnsType in Load.
      /// </summary>
      private const Int32 StaticColumnType = 99;
      internal const Int32 ActionColumnType = 101;
      #endregion
      /// <summary>
      /// Load uses this to query rows and to build the factory. Each constructor sets it, while the
      /// base constructor only receives it as a bound parameter.
      /// </summary>
      private readonly Int32 _monitoringId;

      /// <summary>
      /// Creates collection of all questions in one monitoring.
      /// </summary>
      /// <param name="monitoringId"></param>
      internal MonitoringQuestionCollection(Int32 monitoringId)
         : this(monitoringId, (Int32?)null)
      {}

      /// <summary>
      /// Creates collection of all contained monitoring questions. You get conditional child questions for
      /// parentQuestionInternalId. Or you get all questions in monitoring if parentQuestionInternalId is null.
      /// </summary>
      /// <param name="monitoringId"></param>
      /// <param name="parentQuestionInternalId"></param>
      internal MonitoringQuestionCollection(Int32 monitoringId, Int32? parentQuestionInternalId)
               :base("MTDR_ID", "MonitoringDefRow",
                        OnlyMonitoringStatement + OnlyAllowedRowsStatement,
                        new DbIntParameter("monitoring_id", monitoringId),
                        new DbIntParameter("@QText", (Int32)MonitoringQuestionDataType.Text),
                        new DbIntParameter("@QDecimal", (Int32)MonitoringQuestionDataType.Decimal),
                        new DbIntParameter("@QInteger", (Int32)MonitoringQuestionDataType.Integer),
                        new DbIntParameter("@QLogical", (Int32)MonitoringQuestionDataType.Logical),
                        new DbIntParameter("@QDate", (Int32)MonitoringQuestionDataType.Date),
                        new DbIntParameter("@QOneFromMany", (Int32)MonitoringQuestionDataType.OneFromMany),
                        new DbIntParameter("@QImage", (Int32)MonitoringQuestionDataType.Image),
                        new DbIntParameter("@StaticColumn", StaticColumnType),
                        new DbIntParameter("@ActionColumn", ActionColumnType),
                        new DbIntParameter("@QLinearSpace", (Int32)MonitoringQuestionDataType.LinearSpace),
                        new DbIntParameter("@QFacings", (Int32)MonitoringQuestionDataType.Facings),
                        new DbIntParameter("@QOutOfStock", (Int32)MonitoringQuestionDataType.OutOfStock),
                        new DbIntParameter("@QDistribution", (Int32)MonitoringQuestionDataType.Distribution),
                        new DbIntParameter("@QShelfLevelCompliance", (Int32)MonitoringQuestionDataType.ShelfLevelCompliance),
                        new DbIntParameter("@QPrice", (Int32)MonitoringQuestionDataType.Price))
      {
         // With a null parent id, the collection covers every allowed question in the monitoring.
         // With a value, the extra default condition narrows it to that parent's conditional
         // children.
         if (parentQuestionInternalId != null)
         {
            this.AddDefaultCondition(MonitoringQuestionCollection.OnlyConditionalQuestionsStatement,
                  new DbIntParameter("parentQuestionInternalId", parentQuestionInternalId.Value));
         }
         // Sequence order defines item order, so index-based access follows MTDR_SeqNo.
         this.SetItemsOrder(
            new SortingDescription("MTDR_SeqNo", SortingDirection.Ascending));

         this._monitoringId = monitoringId;
      }

      /// <summary>
      /// Creates a collection of calculated decimal questions that exist after last calculated question in
      /// monitoring def table. Typical use of this method is for calculated questions that depends on one or more
      /// calculated question.
      /// </summary>
      /// <param name="monitoringId"></param>
      /// <param name="parentCalculatedQuestion"></param>
      internal MonitoringQuestionCollection(Int32 monitoringId, MonitoringQuestion parentCalculatedQuestion)
         :base("MTDR_ID", "MonitoringDefRow",
                              MonitoringQuestionCollection.OnlyMonitoringStatement +
                              MonitoringQuestionCollection.OnlyCalculatedRowsStatement,
                              new DbIntParameter("monitoring_id", monitoringId),
                              new DbStringParameter("parentQuestionRealId", parentCalculatedQuestion.Id),
                              new DbIntParameter("parentQuestionSeqNo", parentCalculatedQuestion.SeqNo),
                              new DbIntParameter("QDecimal", (Int32)MonitoringQuestionDataType.Decimal),
                              new DbIntParameter("TCalculated", (Int32)MonitoringStaticColumnType.Calculated))
      {
         // Uses the same ascending MTDR_SeqNo order as the other constructors. Because this
         // constructor's filter has no OnlyAllowedRowsStatement, the decimal check in
         // OnlyCalculatedRowsStatement alone limits answer types.
         this.SetItemsOrder(
            new SortingDescription("MTDR_SeqNo", SortingDirection.Ascending));

         this._monitoringId = monitoringId;
      }

      /// <summary>
      /// Gets element with given internal id.
      /// </summary>
      /// <param name="monitoringQuestionInternalId"></param>
      /// <returns></returns>
      public MonitoringQuestion GetMonitoringQuestion(Int32 monitoringQuestionInternalId)
      {
         // The argument is the MTDR_ID key, not the question's Id string.
         return this.GetObjectByInternalId(monitoringQuestionInternalId);
      }

      /// <summary>
      /// Gets element at the given index
      /// </summary>
      /// <param name="index"></param>
      /// <returns></returns>
      public MonitoringQuestion GetMonitoringQuestionAtIndex(Int32 index)
      {
         return this.GetObjectAtIndex(index);
      }

      #region BusinessObjectCollection implementation

      /// <summary>
      /// Builds one question for the given MTDR_ID within _monitoringId and throws
      /// RecordNotFoundException if the row is absent. A new factory is created per call, bound to
      /// the same monitoring.
      /// </summary>
      protected override MonitoringQuestion Load(Int32 primaryKey)
      {
         MonitoringQuestion monitoringQuestion;

         using (DbDataReaderRow dbRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(MonitoringQuestionCollection.MonitoringRowStatement, true,
                        new DbIntParameter("@monitoring_id", this._monitoringId),
                        new DbIntParameter("@monitoringRow_id", primaryKey)))
         {
            if (dbRow != null)
            {
               MonitoringQuestionFactory monitoringQuestionFactory = new MonitoringQuestionFactory(this._monitoringId);
               // A NULL AnsType becomes 0 and is passed on as that data type value.
               MonitoringQuestionDataType ansType = (MonitoringQuestionDataType)dbRow.GetIntValue("AnsType").GetValueOrDefault();

               // Static columns also need the init type and the related row's answer type and
               // flags. A missing related row yields a null superIdAnsType and flags built from 0.
               if (ansType == (MonitoringQuestionDataType)MonitoringQuestionCollection.StaticColumnType)
               {
                  monitoringQuestion = monitoringQuestionFactory
                                          .CreateStaticColumn(
                                             monitoringRowId: primaryKey,
                                             initType: (MonitoringStaticColumnType)dbRow.GetIntValue("InitType").GetValueOrDefault(),
                                             superIdAnsType: dbRow.GetIntValue("SuperIdAnsType"),
                                             parentQuestionFlags: new Flags(dbRow.GetIntValue("ParentQuestionFlags").GetValueOrDefault()));
               }
               else if (ansType == (MonitoringQuestionDataType)MonitoringQuestionCollection.ActionColumnType)
               {
                  // Action columns take only the row id and the init type, cast to
                  // ActionColumnType.
                  monitoringQuestion = monitoringQuestionFactory
                                             .CreateActionColumn(
                                                monitoringRowId: primaryKey,
                                                initType: (ActionColumnType)dbRow.GetIntValue("InitType").GetValueOrDefault());
               }
               else
               {
                  // All remaining answer types go through the generic factory method with the
                  // row's key and answer type.
                  monitoringQuestion = monitoringQuestionFactory
                                          .CreateQuestion(primaryKey, ansType);
               }
            }
            else
            {
               throw new RecordNotFoundException();
            }
         }
         return monitoringQuestion;
      }
      #endregion
   }
}
