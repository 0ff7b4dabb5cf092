/*
 * Extends Quest for KPIs scored against threshold tables and loads the threshold rows and question
 * name lazily. The first call to GetQuestionNameAsync or GetThresholdRowsAsync runs
 * InitializeThresholds on CustomTaskScheduler. That method picks a fill routine by the KPI's
 * object type, or by the question type for forms and monitorings. Each fill routine turns the
 * calculator's threshold data into one row type and sets ThresholdType to match. A question that
 * can't be found sets _questionNotFound and leaves the rows null. Object and question types
 * without a branch also leave the rows null and ThresholdType at its default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Gamification.Components;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData;
using Ixritec.ApplicationLayer.Gamification.JsonSerializableData.Get;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Gamification;
using Ixritec.BusinessLayer.Gamifications;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Gamification
{
    public class QuestThresholds : Quest
    {
        #region constants
        private static readonly string ObjectTypeForm = "form";
        private static readonly string ObjectTypeMonitoring = "monitoring";
        private static readonly string ObjectTypeOutOfStock = "outofstock";
        private static readonly string ObjectTypeDistribution = "distribution";
        private static readonly string ConfigFormQuestion = "form_question";
        private static readonly string ConfigMonitoringDefinition = "monitoring";
        private static readonly string ConfigMonitoringQuestion = "monitoring_question";
        private static readonly string ThresholdsTypeRate = "rate";
        private static readonly string LogicalValueTrue = "1";
        #endregion

        private List<QuestThresholdRow> _thresholdRows;
        private string _questionName;
        private bool _initialized;
        private bool _questionNotFound;
        
        internal QuestThresholds(GameKpi gameKpi, UserGame userGame, ActivityGameManager activityGameManager, 
            CustomerKpiManager customerKpiManager) : base(gameKpi, userGame, activityGameManager, customerKpiManager)
        {
            GameObjectType = GameObjectTypeConverter.StringToGameObjectType(GameKpi.ObjectType);
        }

        /// <summary>
        /// Rate only when ThresholdsType is exactly "rate"; this is an ordinal, case-sensitive
        /// match. Null or any other value gives Range.
        /// </summary>
        public ThresholdCalculationType ThresholdCalculationType => GameKpi.GameKpiData.Calculator.ThresholdsType != null && GameKpi.GameKpiData.Calculator.ThresholdsType.Equals(ThresholdsTypeRate) ? ThresholdCalculationType.Rate : ThresholdCalculationType.Range;

        public ThresholdType ThresholdType { get; private set; }

        public GameObjectType? GameObjectType { get; }

        public async Task<string> GetQuestionNameAsync(string distributionString, string outOfStockString, string questionNotFoundString)
        {
            await InitializeIfNeedAsync();
            string toReturn;
            // No question name is loaded for out-of-stock and distribution KPIs, so the caller's
            // label is used instead. Any other object type without a loaded name and without the
            // not-found flag also falls through to outOfStockString.
            if (_questionName == null)
            {
                if (_questionNotFound)
                {
                    toReturn = questionNotFoundString;
                }
                else
                {
                    toReturn = GameKpi.ObjectType.Equals(ObjectTypeDistribution) ? distributionString : outOfStockString;
                }
            }
            else
            {
                toReturn = _questionName;
            }

            return toReturn;
        }

        public async Task<List<QuestThresholdRow>> GetThresholdRowsAsync()
        {
            await InitializeIfNeedAsync();
            // May return null if the question was not found or no branch handled the object type
            // or question type.
            return _thresholdRows;
        }

        public override bool IsCalculatedWithThresholds()
        {
            return true;
        }

        private async Task InitializeIfNeedAsync()
        {
            // The flag is set only after the scheduled work has been awaited, so each call until
            // then schedules the initialization again.
            if (!_initialized)
            {
                await CustomTaskScheduler.Schedule(InitializeThresholds);
                _initialized = true;
            }
        }

        private void InitializeThresholds()
        {
            // Object types are matched by exact string; the out-of-stock and distribution types
            // need no question lookup and go straight to percentage rows.
            if (GameKpi.ObjectType.Equals(ObjectTypeForm))
            {
                FillFormAnswers();
            }
            else if (GameKpi.ObjectType.Equals(ObjectTypeMonitoring))
            {
                FillMonitoringAnswers();
            }
            else if (GameKpi.ObjectType.Equals(ObjectTypeOutOfStock) || GameKpi.ObjectType.Equals(ObjectTypeDistribution))
            {
                FillNumericData(ThresholdType.Percent);
            }
        }

        private void FillFormAnswers()
        {
            // The question id comes from the "form_question" additional config. First throws
            // InvalidOperationException if that config is absent, and int.Parse throws
            // FormatException on a non-integer value.
            int formQuestionId = int.Parse(GameKpi.KpiData.AdditionalConfigs.First(c => c.Id.Equals(ConfigFormQuestion)).Value);
            GamificationRepository repository = new GamificationRepository();
            FormQuestionBaseData formQuestionBaseData = repository.GetFormQuestionBaseData(formQuestionId);

            // A missing question is only flagged; the rows stay null and GetQuestionNameAsync
            // returns the caller's not-found text.
            if (formQuestionBaseData == null)
            {
                _questionNotFound = true;
                return;
            }

            _questionName = formQuestionBaseData.Name;
            if (formQuestionBaseData.Type == FormQuestionType.OneFromMany)
            {
                // Single-choice and multi-choice questions both produce text rows; the flag only
                // tells the repository which kind of answer lookup to use.
                FillStringData(repository, formQuestionBaseData.AnswerOptions, true);
            }
            else if (formQuestionBaseData.Type == FormQuestionType.ManyFromMany)
            {
                FillStringData(repository, formQuestionBaseData.AnswerOptions, false);
            }
            else if (formQuestionBaseData.Type == FormQuestionType.Numeric)
            {
                FillNumericData(ThresholdType.Decimal);
            }
            else if (formQuestionBaseData.Type == FormQuestionType.Logical)
            {
                FillLogicalData();
            }
        }

        private void FillMonitoringAnswers()
        {
            GamificationRepository repository = new GamificationRepository();
            var monitoringDefinitionConfig = GameKpi.KpiData.AdditionalConfigs.FirstOrDefault(c => c.Id.Equals(ConfigMonitoringDefinition));
            var monitoringQuestionConfigId = GameKpi.KpiData.AdditionalConfigs.FirstOrDefault(c => c.Id.Equals(ConfigMonitoringQuestion));
            // Both ids come from additional configs: the monitoring definition from "monitoring"
            // and the question from "monitoring_question".
            int monitoringDefinitionId = int.Parse(monitoringDefinitionConfig.Value);
            int monitoringQuestionId = int.Parse(monitoringQuestionConfigId.Value);
            MonitoringQuestion monitoringQuestion = repository.GetMonitoringQuestion(monitoringDefinitionId, monitoringQuestionId);

            if (monitoringQuestion == null)
            {
                _questionNotFound = true;
                return;
            }

            _questionName = monitoringQuestion.Text;
            MonitoringQuestionDataType dataType = monitoringQuestion.DataType;
            // Decimal and Integer questions differ only in the ThresholdType recorded on the rows.
            // Data types not listed here keep the question name but leave the rows null.
            switch (dataType)
            {
                case MonitoringQuestionDataType.Decimal:
                    FillNumericData(ThresholdType.Decimal);
                    break;
                case MonitoringQuestionDataType.Integer:
                    FillNumericData(ThresholdType.Integer);
                    break;
                case MonitoringQuestionDataType.OneFromMany:
                    FillOneFromManyData(monitoringQuestion);
                    break;
                case MonitoringQuestionDataType.Logical:
                    FillLogicalData();
                    break;
            }
        }

        private void FillNumericData(ThresholdType thresholdType)
        {
            List<ThresholdData> thresholds = GameKpi.GameKpiData.Calculator.GetThresholds();
            List<QuestThresholdNumericRow> numericRows = new List<QuestThresholdNumericRow>();

            foreach (var data in thresholds)
            {
                // A threshold without an operator gives a row whose operator text is null; an
                // unrecognised operator string throws InvalidDataException from the converter.
                var thOperator = data.Operator != null ? ThresholdOperatorConverter.GetOperatorFromString(data.Operator) : (ThresholdOperator?)null;
                // The value is parsed with the invariant culture, so "12.5" is read as 12.5
                // whatever the device's locale.
                QuestThresholdNumericRow row = new QuestThresholdNumericRow(thresholdType, data.Points, thOperator, decimal.Parse(data.Value, CultureInfo.InvariantCulture));
                numericRows.Add(row);
            }

            // The rows are copied into a list of the base row type, the type that
            // GetThresholdRowsAsync returns.
            _thresholdRows = new List<QuestThresholdRow>(numericRows);
            ThresholdType = thresholdType;
        }

        private void FillStringData(GamificationRepository repository, List<FormQuestionOption> answerOptions, bool isOneFromMany)
        {
            List<ThresholdData> thresholds = GameKpi.GameKpiData.Calculator.GetThresholds();
            List<QuestThresholdStringRow> stringRows = new List<QuestThresholdStringRow>();

            foreach (var data in thresholds)
            {
                // The repository turns the stored threshold value into the display text of the
                // matching answer option.
                string questionOption = repository.GetFormAnswerOption(data.Value, answerOptions, isOneFromMany);
                QuestThresholdStringRow stringRow = new QuestThresholdStringRow(data.Points, questionOption);
                stringRows.Add(stringRow);
            }

            _thresholdRows = new List<QuestThresholdRow>(stringRows);
            ThresholdType = ThresholdType.Static;
        }

        private void FillOneFromManyData(MonitoringQuestion monitoringQuestion)
        {
            List<ThresholdData> thresholds = GameKpi.GameKpiData.Calculator.GetThresholds();
            // The cast relies on a OneFromMany data type meaning the question object is a
            // OneFromManyMonitoringQuestion.
            List<OneFromManyMonitoringQuestionOption> monitoringQuestionOptions = ((OneFromManyMonitoringQuestion)monitoringQuestion).QuestionOptions.ToList();
            List<QuestThresholdStringRow> thresholdRows = new List<QuestThresholdStringRow>();

            foreach (var data in thresholds)
            {
                // The threshold value holds an option's internal id; for example, "7" selects the
                // option with id 7. First throws if no option has that id.
                OneFromManyMonitoringQuestionOption question = monitoringQuestionOptions.First(x => x.MonitoringQuestionOptionInternalId == int.Parse(data.Value, CultureInfo.InvariantCulture));
                QuestThresholdStringRow row = new QuestThresholdStringRow(data.Points, question.Value);
                thresholdRows.Add(row);
            }

            _thresholdRows = new List<QuestThresholdRow>(thresholdRows);
            ThresholdType = ThresholdType.Static;
        }

        private void FillLogicalData()
        {
            List<ThresholdData> thresholds = GameKpi.GameKpiData.Calculator.GetThresholds();
            List<QuestThresholdLogicalRow> logicalRows = new List<QuestThresholdLogicalRow>();

            foreach (var data in thresholds)
            {
                // Only the exact string "1" counts as true; "0", "true" or null all give false.
                QuestThresholdLogicalRow row = new QuestThresholdLogicalRow(data.Points, data.Value == LogicalValueTrue);
                logicalRows.Add(row);
            }

            _thresholdRows = new List<QuestThresholdRow>(logicalRows);
            ThresholdType = ThresholdType.Logical;
        }
    }
}
