/*
 * Represents one question row of a monitoring definition, loaded by monitoring id and row id from
 * MonitoringDefRow when constructed. Subclasses supply the answer data type. The constructor reads
 * the scalar columns and the flag bits at once. The related collections and the parsed validations
 * are created lazily on first use, so building a question runs only the single-row query. The
 * conditional child questions, the dependent calculated questions, the validation definitions and
 * the answer format all derive from fields filled from that row.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Monitorings.StaticColumns;

namespace Ixritec.BusinessLayer.Monitorings
{
   #region MonitoringQuestion

   /// <summary>
   /// Base class for Monitoring
   /// </summary>
   public abstract class MonitoringQuestion
   {
      /// <summary>
      /// Reads one MonitoringDefRow by monitoring and row id. HasChildren is a correlated subquery:
      /// it yields 1 if any row in the same monitoring has this row as its SuperID, and NULL
      /// otherwise. InitType and InitParam are aliased IntType and IntParam, and
      /// FillFieldsFromDataReader reads them under those aliases.
      /// </summary>
      private const string MonitoringRowStatement = @"
         select MonitoringDefRow.MTDR_ID as MonitoringQuestionInternalId,
                MonitoringDefRow.MTDR_RealID as Id,
                MonitoringDefRow.MTDR_Name as Text,
                MonitoringDefRow.MTDR_AnsType as AnsType,
                MonitoringDefRow.MTDR_InitType as IntType,
                MonitoringDefRow.MTDR_InitParam as IntParam,
                MonitoringDefRow.MTDR_SeqNo as SeqNo,
                MonitoringDefRow.MTDR_RelatedQuestion as RelatedQuestion,
                MonitoringDefRow.MTDR_SuperID as SuperId,
                MonitoringDefRow.MTDR_Condition as Condition,
                MonitoringDefRow.CL_ID as ClId,
                MonitoringDefRow.MTDR_Validations as Validations,
                MonitoringDefRow.MTDR_Note as Note,
                MonitoringDefRow.MTDR_StopAnswer as StopAnswer,
                MonitoringDefRow.MTDR_OCRPosition as OcrPosition,
                (select 1 
                   from MonitoringDefRow as ChildMonitoringRows
                  where ChildMonitoringRows.MTD_ID = MonitoringDefRow.MTD_ID
                    and ChildMonitoringRows.MTDR_SuperID = MonitoringDefRow.MTDR_ID limit 1) as HasChildren,
                MonitoringDefRow.MTDR_Flags as Flags
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";
      /// <summary>
      /// Selects only the MTDR_AnswerByScanner column for the same monitoring and row key as
      /// MonitoringRowStatement, with the same parameter names.
      /// </summary>
      protected const string AnswerByScannerStatement = @"
         select MonitoringDefRow.MTDR_AnswerByScanner as AnswerByScanner
         from MonitoringDefRow
         where MonitoringDefRow.MTD_ID = @monitoring_id
           and MonitoringDefRow.MTDR_ID = @monitoringRow_id";
      /// <summary>
      /// These three lazies capture this. They are built only after FillFieldsFromDataReader has
      /// set Validations and MonitoringQuestionInternalId, which their factories read when first
      /// evaluated.
      /// </summary>
      private readonly Lazy<MonitoringQuestionValidationFactory> _monitoringQuestionValidationFactory;
      private readonly Lazy<MonitoringQuestionCollection> _conditionalQuestions;
      private readonly Lazy<MonitoringQuestionCollection> _calculatedQuestions;
      private readonly MonitoringQuestionRepository _monitoringQuestionRepository;

      public abstract MonitoringQuestionDataType DataType { get; }

      /// <summary>
      /// Throws RecordNotFoundException when no row matches the monitoring id and row id. The
      /// reader row is disposed before the lazies are set up.
      /// </summary>
      internal MonitoringQuestion(int monitoringId, int monitoringRowId)
      {
         using (DbDataReaderRow dbRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(MonitoringRowStatement, true,
                      new DbIntParameter("monitoring_id", monitoringId),
                      new DbIntParameter("monitoringRow_id", monitoringRowId)))
         {
            if (dbRow == null)
            {
               throw new RecordNotFoundException();
            }
            FillFieldsFromDataReader(dbRow);
         }
         // The conditional collection gets this question's internal id and so holds rows whose
         // MTDR_SuperID points here. The calculated collection gets the question itself and
         // matches later calculated rows whose InitParam references this question's Id.
         this._monitoringQuestionValidationFactory = new Lazy<MonitoringQuestionValidationFactory>(
                  () => new MonitoringQuestionValidationFactory(this.Validations));
         this._conditionalQuestions = new Lazy<MonitoringQuestionCollection>(
               () => new MonitoringQuestionCollection(monitoringId, this.MonitoringQuestionInternalId));
         this._calculatedQuestions = new Lazy<MonitoringQuestionCollection>(
               () => new MonitoringQuestionCollection(monitoringId, this));
         this._monitoringQuestionRepository = new MonitoringQuestionRepository();
      }

      /// <summary>
      /// Is 0 when the column is NULL, because GetValueOrDefault is used when it is read.
      /// </summary>
      public int     MonitoringQuestionInternalId { get; private set; }
      public string  Id { get; internal set; }
      public string  Text { get;  internal set; }
      public string  Note { get;  private set; }
      public MonitoringQuestionType Type { get; internal set; }
      public bool    PositiveValue { get; protected set; }
      /// <summary>
      /// Is false when IntType is NULL. Otherwise it is true only when IntType equals the
      /// Calculated static column type.
      /// </summary>
      public bool    IsCalculated { get { return this.IntType.HasValue ? (this.IntType.Value == (int)MonitoringStaticColumnType.Calculated) : false; } }
      public bool    IsMandatory { get; private set; }
      /// <summary>
      /// Depends on the runtime subclass implementing IStaticColumnWithColor, not on any database
      /// column.
      /// </summary>
      public bool    IsWithColor { get { return this is IStaticColumnWithColor; } }
      public int?    OcrPosition { get; private set; }

      internal int?  IntType { get; private set; }
      internal string IntParam { get;  private set; }
      internal int SeqNo { get; private set; }
      internal int? RelatedQuestion { get; private set; }
      internal int? ClId { get; private set; }
      internal string Validations { get; private set; }
      internal string StopAnswer { get; private set; }
      internal int? SuperId { get; private set; }
      internal string Condition { get; private set; }
      internal bool  HasChildren { get; private set; }

      /// <summary>
      /// Bit masks tested against MTDR_Flags: 0x001 sets IsMandatory, 0x002 sets PositiveValue and
      /// 0x004 sets IsQuestionReadOnly. Only PositiveValueFlag is visible outside this class.
      /// </summary>
      private static int IsMandatoryFlag { get { return 0x001; } }
      internal static int PositiveValueFlag { get { return 0x002; } }
      private static int ReadOnlyFlag { get { return 0x004; } }

      /// <summary>
      /// The first read triggers a database-backed collection construction. Later reads return the
      /// same instance.
      /// </summary>
      internal MonitoringQuestionCollection ConditionalQuestions { get { return this._conditionalQuestions.Value; } }
      internal MonitoringQuestionCollection CalculatedQuestions { get { return this._calculatedQuestions.Value; } }
      /// <summary>
      /// Each read calls ParseMonitoringQuestionCustomValidationDefinitions again on the one cached
      /// factory built from Validations.
      /// </summary>
      internal System.Collections.Generic.IEnumerable<MonitoringQuestionCustomValidationDefinition> MonitoringQuestionCustomValidationDefinitions { get { return this._monitoringQuestionValidationFactory.Value.ParseMonitoringQuestionCustomValidationDefinitions(); } }
      protected string AnswerFormat { get { return this._monitoringQuestionValidationFactory.Value.GetAnswerFormat(); } }
      protected bool IsQuestionReadOnly { get; private set; }
      /// <summary>
      /// Delegates entirely to the repository, passing this question and the parent's answer text.
      /// </summary>
      internal bool GetIsAvailableBasedOnParentAnswer(string parentAnswer)
      {
         return this._monitoringQuestionRepository.IsMonitoringQuestionAvailable(this, parentAnswer);
      }

      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         // Column names here are the aliases from MonitoringRowStatement, not the raw MTDR_ column
         // names.
         this.MonitoringQuestionInternalId = readerRow.GetIntValue("MonitoringQuestionInternalId").GetValueOrDefault();
         this.Id = readerRow.GetStringValue("Id");
         this.Text = readerRow.GetStringValue("Text");
         this.Note = readerRow.GetStringValue("Note");
         this.IntType = readerRow.GetIntValue("IntType");
         this.IntParam = readerRow.GetStringValue("IntParam");
         this.SeqNo = readerRow.GetIntValue("SeqNo").GetValueOrDefault();
         this.RelatedQuestion = readerRow.GetIntValue("RelatedQuestion");
         this.SuperId = readerRow.GetIntValue("SuperId");
         this.Condition = readerRow.GetStringValue("Condition");
         this.ClId = readerRow.GetIntValue("ClId");
         this.Validations = readerRow.GetStringValue("Validations");
         // The subquery returns 1 or NULL, so the mere presence of a value means at least one
         // child row exists.
         this.HasChildren = readerRow.GetIntValue("HasChildren").HasValue;
         this.StopAnswer = readerRow.GetStringValue("StopAnswer");

         // A NULL Flags column is treated as 0, leaving IsMandatory, PositiveValue and
         // IsQuestionReadOnly all false.
         Flags flags = new Flags(readerRow.GetIntValue("Flags").GetValueOrDefault());
         this.IsMandatory = flags.IsSet(MonitoringQuestion.IsMandatoryFlag);
         this.PositiveValue = flags.IsSet(MonitoringQuestion.PositiveValueFlag);
         this.IsQuestionReadOnly = flags.IsSet(MonitoringQuestion.ReadOnlyFlag);
         this.OcrPosition = readerRow.GetIntValue("OcrPosition");
      }
   }
   #endregion
}
