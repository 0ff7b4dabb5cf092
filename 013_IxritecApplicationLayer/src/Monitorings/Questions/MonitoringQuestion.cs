using System;
using System.Threading.Tasks;
using BlMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.MonitoringQuestion;
using BlMonitoringQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType;
using BlDateMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DateMonitoringQuestion;
using BlDecimalMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DecimalMonitoringQuestion;
using BlImageMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.ImageMonitoringQuestion;
using BlIntegerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.IntegerMonitoringQuestion;
using BlLogicalMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion;
using BlOneFromManyMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestion;
using BlTextMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.TextMonitoringQuestion;
using BlLinearSpaceMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.LinearSpaceMonitoringQuestion;
using BlFacingsMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.FacingsMonitoringQuestion;
using BlDistributionMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DistributionMonitoringQuestion;
using BlOutOfStockMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringQuestion;
using BlShelfLevelComplianceMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.ShelfLevelComplianceMonitoringQuestion;
using BlPriceMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.PriceMonitoringQuestion;
namespace Ixritec.ApplicationLayer.Monitorings.Questions
{
    /// <summary>
    /// Monitoring question represent presentation monitoring question - must be specialized, cannot be instantiated.
    /// </summary>
    public abstract class MonitoringQuestion
    {
        /// <summary>
        /// Holds the business layer question this object wraps. Every shared property reads through
        /// it, so values always reflect the current state of that object.
        /// </summary>
        readonly BlMonitoringQuestion _monitoringQuestion;

        /// <summary>
        /// Constructor for paring BL monitoring question to AL monitoring question
        /// </summary>
        /// <param name="monitoringQuestion">BL monitoring question</param>
        internal MonitoringQuestion(BlMonitoringQuestion monitoringQuestion)
        {
            // The wrapped question is stored as given, with no null check. A null here only fails
            // later, when a property such as Id or Text is read.
            _monitoringQuestion = monitoringQuestion;
        }

        /// <summary>
        /// Gets monitoring question uniquie identifier
        /// </summary>
        public virtual string UniqueIdentifier { get { return MonitoringQuestionInternalId.ToString(); } }

        /// <summary>
        /// Gets monitoring question unique external ID
        /// </summary>
        public string Id { get { return _monitoringQuestion.Id; } }

        /// <summary>
        /// Gets monitoring question question text
        /// </summary>
        public string Text { get { return _monitoringQuestion.Text; } }

        /// <summary>
        /// Gets monitoring question note
        /// </summary>
        public string Note { get { return _monitoringQuestion.Note; } }

        /// <summary>
        /// Gets monitoring question data type
        /// </summary>
        public MonitoringQuestionDataType DataType { get { return (MonitoringQuestionDataType)_monitoringQuestion.DataType; } }

        /// <summary>
        /// Gets type of monitoring question.
        /// </summary>
        public MonitoringQuestionType Type { get { return (MonitoringQuestionType)_monitoringQuestion.Type; } }

        /// <summary>
        /// Gets information that question value can only be calculated
        /// </summary>
        public bool IsCalculated { get { return _monitoringQuestion.IsCalculated; } }

        /// <summary>
        /// Has information whether value for monitoring question must be set
        /// </summary>
        public bool IsMandatory { get { return _monitoringQuestion.IsMandatory; } }

        /// <summary>
        /// Gets monitoring question sortability
        /// </summary>
        public abstract bool IsSortable { get; }

        /// <summary>
        /// Gets whether monitoring question can contain photo fragment
        /// </summary>
        public virtual bool CanContainPhotoFragment { get { return false; } }

        /// <summary>
        /// Gets monitoring question id in database
        /// </summary>
        internal int MonitoringQuestionInternalId { get { return _monitoringQuestion.MonitoringQuestionInternalId; } }

        /// <summary>
        /// Get referenced BL monitoring question
        /// </summary>
        internal BlMonitoringQuestion BlMonitoringQuestion { get { return _monitoringQuestion; } }

        /// <summary>
        /// Returns true, if object is equal to this object, otherwise false
        /// </summary>
        /// <param name="obj">Object</param>
        public override bool Equals(object obj)
        {
            // Any object that is not a MonitoringQuestion, including null, becomes null here and
            // compares as not equal.
            MonitoringQuestion comparedQuestion = obj as MonitoringQuestion;
            // Two questions are equal when their business layer questions share the same internal
            // database id. This holds even when the two wrappers are different subclasses or
            // different instances. If either side has no wrapped question, they are never equal.
            // GetHashCode is not overridden to match.
            return comparedQuestion != null && BlMonitoringQuestion != null && comparedQuestion.BlMonitoringQuestion != null && BlMonitoringQuestion.MonitoringQuestionInternalId == comparedQuestion.BlMonitoringQuestion.MonitoringQuestionInternalId;
        }

        /// <summary>
        /// Create monitoring question of type regarding to its datatype
        /// </summary>
        /// <param name="monitoringQuestion">BL monitoring question</param>
        /// <param name="numberOfDecimalPlaces">Number of decimal places to display price values</param>
        internal static MonitoringQuestion Create(BlMonitoringQuestion monitoringQuestion, int numberOfDecimalPlaces)
        {
            // This stays null when the data type matches none of the branches below. In that case
            // Create returns null, and callers must handle that.
            MonitoringQuestion question = null;
            // Each branch casts to the business layer subclass that matches the data type. If a
            // question reports a data type that its runtime class does not match, the cast throws
            // InvalidCastException.
            if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Date)
                question = new DateMonitoringQuestion((BlDateMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Decimal)
                question = new DecimalMonitoringQuestion((BlDecimalMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Image)
                question = new ImageMonitoringQuestion((BlImageMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Integer)
                question = new IntegerMonitoringQuestion((BlIntegerMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Logical)
                question = new LogicalMonitoringQuestion((BlLogicalMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.OneFromMany)
                question = new OneFromManyMonitoringQuestion((BlOneFromManyMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Text)
                question = new TextMonitoringQuestion((BlTextMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.LinearSpace)
                question = new LinearSpaceMonitoringQuestion((BlLinearSpaceMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Facings)
                question = new FacingsMonitoringQuestion((BlFacingsMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Distribution)
                question = new DistributionMonitoringQuestion((BlDistributionMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.OutOfStock)
                question = new OutOfStockMonitoringQuestion((BlOutOfStockMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.ShelfLevelCompliance)
                question = new ShelfLevelComplianceMonitoringQuestion((BlShelfLevelComplianceMonitoringQuestion)monitoringQuestion);
            else if (monitoringQuestion.DataType == BlMonitoringQuestionDataType.Price)
                question = new PriceMonitoringQuestion((BlPriceMonitoringQuestion)monitoringQuestion, numberOfDecimalPlaces);
            // Only the price question receives numberOfDecimalPlaces. Every other type ignores it.
            return question;
        }

        /// <summary>
        /// Checks, whether the for monitoring question is answered
        /// </summary>
        /// <param name="product">Monitoring product</param>
        internal abstract Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product);
    }
}
