/*
 * Base for static monitoring columns, plus three factories that turn business-layer questions into
 * concrete column objects. One factory expands a historical-answer question into one column per
 * stored item. Another builds a single such column for a given index, and the third builds a
 * single product-info column with the subclass chosen from the question's data type. Each factory
 * casts the question to the type its data type implies, so a question whose runtime type does not
 * match its data type throws InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Monitorings;

namespace Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns
{
    using MonitoringQuestion = Ixritec.BusinessLayer.Monitorings.MonitoringQuestion;
    using MonitoringQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType;
    using DateMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.DateMonitoringQuestion;
    using ImageMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.ImageMonitoringQuestion;
    using IntegerMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.IntegerMonitoringQuestion;
    using LogicalMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.LogicalMonitoringQuestion;
    using OneFromManyMonitoringQuestion = Ixritec.BusinessLayer.Monitorings.OneFromManyMonitoringQuestion;

    /// <summary>
    /// Static columns report AdditionalColumnType.Static and are sortable by default. The image and
    /// barcode subclasses turn sorting off.
    /// </summary>
    public abstract class StaticColumn : AdditionalColumn
    {
        public abstract StaticColumnType StaticColumnType { get; }

        internal StaticColumn(MonitoringQuestion monitoringQuestion) : base(monitoringQuestion)
        {
        }
        public override AdditionalColumnType AdditionalColumnType => AdditionalColumnType.Static;
        public override bool IsSortable => true;

        /// <summary>
        /// Static columns never count as answered. The method returns an already completed task
        /// holding false, so no work is scheduled.
        /// </summary>
        internal override Task<bool> IsAnsweredAsync(HistoricalMonitoringProduct product)
        {
            return Task.FromResult(false);  
        }

        /// <summary>
        /// Creates one column per stored historical answer, numbered from 1 up to MaxCountItems
        /// inclusive. For example, MaxCountItems of 3 gives columns with indices 1, 2 and 3 in that
        /// order. A value of 0 or less gives an empty list rather than an error.
        /// </summary>
        internal static IEnumerable<StaticColumn> CreateStaticColumnsFromHistoricalAnswers(MonitoringQuestion monitoringQuestion)
        {
            var result = new List<StaticColumn>();
            // There is no Image case here. An image question falls to the default branch and
            // throws NotSupportedException before any column is created.
            switch (monitoringQuestion.DataType)
            {
                case MonitoringQuestionDataType.Date:
                    // The cast assumes the Date data type always comes with the historical-answer
                    // subclass. Every case below assumes the same kind of pairing for its own
                    // type.
                    var dateQuestion = (DateHistoricalAnswerMonitoringQuestion)monitoringQuestion;
                    for (int i = 1; i <= dateQuestion.MaxCountItems; i++)
                    {
                        result.Add(new HistoricalAnswerInfoDateStaticColumn(dateQuestion, i));
                    }
                    break;
                case MonitoringQuestionDataType.Decimal:
                    var decimalQuestion = (DecimalHistoricalAnswerMonitoringQuestion)monitoringQuestion;
                    for (int i = 1; i <= decimalQuestion.MaxCountItems; i++)
                    {
                        result.Add(new HistoricalAnswerInfoDecimalStaticColumn(decimalQuestion, i));
                    }
                    break;
                case MonitoringQuestionDataType.Integer:
                    var integerQuestion = (IntegerHistoricalAnswerMonitoringQuestion)monitoringQuestion;
                    for (int i = 1; i <= integerQuestion.MaxCountItems; i++)
                    {
                        result.Add(new HistoricalAnswerInfoIntegerStaticColumn(integerQuestion, i));
                    }
                    break;
                case MonitoringQuestionDataType.Logical:
                    var logicalQuestion = (LogicalHistoricalAnswerMonitoringQuestion)monitoringQuestion;
                    for (int i = 1; i <= logicalQuestion.MaxCountItems; i++)
                    {
                        result.Add(new HistoricalAnswerInfoLogicalStaticColumn(logicalQuestion, i));
                    }
                    break;
                case MonitoringQuestionDataType.OneFromMany:
                    var oneFromManyQuestion = (OneFromManyHistoricalAnswerMonitoringQuestion)monitoringQuestion;
                    for (int i = 1; i <= oneFromManyQuestion.MaxCountItems; i++)
                    {
                        result.Add(new HistoricalAnswerInfoOneFromManyStaticColumn(oneFromManyQuestion, i));
                    }
                    break;
                case MonitoringQuestionDataType.Text:
                    var textQuestion = (TextHistoricalAnswerMonitoringQuestion)monitoringQuestion;
                    for (int i = 1; i <= textQuestion.MaxCountItems; i++)
                    {
                        result.Add(new HistoricalAnswerInfoTextStaticColumn(textQuestion, i));
                    }
                    break;
                default:
                    throw new NotSupportedException("Not supported monitoring historical answer info static column type :" + monitoringQuestion.DataType);
            }
            return result;
        }

        /// <summary>
        /// Builds one historical-answer column for an index chosen by the caller, without checking
        /// it against MaxCountItems. It supports the same data types as the list factory, and an
        /// Image question also throws here.
        /// </summary>
        internal static StaticColumn CreateHistoricalAnswerInfoStaticColumn(MonitoringQuestion question, int index)
        {
            StaticColumn result;
            switch (question.DataType)
            {
                case MonitoringQuestionDataType.Date:
                    result = new HistoricalAnswerInfoDateStaticColumn((DateHistoricalAnswerMonitoringQuestion)question, index);
                    break;
                case MonitoringQuestionDataType.Decimal:
                    result = new HistoricalAnswerInfoDecimalStaticColumn((DecimalHistoricalAnswerMonitoringQuestion)question, index);
                    break;
                case MonitoringQuestionDataType.Integer:
                    result = new HistoricalAnswerInfoIntegerStaticColumn((IntegerHistoricalAnswerMonitoringQuestion)question, index);
                    break;
                case MonitoringQuestionDataType.Logical:
                    result = new HistoricalAnswerInfoLogicalStaticColumn((LogicalHistoricalAnswerMonitoringQuestion)question, index);
                    break;
                case MonitoringQuestionDataType.OneFromMany:
                    result = new HistoricalAnswerInfoOneFromManyStaticColumn((OneFromManyHistoricalAnswerMonitoringQuestion)question, index);
                    break;
                case MonitoringQuestionDataType.Text:
                    result = new HistoricalAnswerInfoTextStaticColumn((TextHistoricalAnswerMonitoringQuestion)question, index);
                    break;
                default:
                    throw new NotSupportedException("Not supported monitoring historical answer info static column type :" + question.DataType);
            }
            return result;
        }

        /// <summary>
        /// Builds the column that shows a product's own value for a question. numberOfDecimalPlaces
        /// is used only for decimal columns of certain static column types, and every other column
        /// ignores it.
        /// </summary>
        internal static StaticColumn CreateProductInfoStaticColumn(MonitoringQuestion question, int numberOfDecimalPlaces)
        {
            StaticColumn result;
            switch (question.DataType)
            {
                case MonitoringQuestionDataType.Date:
                    result = new ProductInfoDateStaticColumn((DateMonitoringQuestion)question);
                    break;
                case MonitoringQuestionDataType.Decimal:
                    var decimalStaticColumn = (BusinessLayer.Monitorings.StaticColumns.DecimalStaticColumn)question;
                    int? decimalNumberOfDecimalPlaces = null;
                    // Only realized quantity, realized value, shelf quantity, shelf value and cold
                    // value get the caller's precision. For example, with numberOfDecimalPlaces 2,
                    // a ShelfValue column shows 2 places and ShowAllDecimalPlaces is true. Any
                    // other decimal column passes null and falls back to the question's own
                    // NumberOfDecimalPlaces.
                    if (decimalStaticColumn.StaticColumnType == MonitoringStaticColumnType.RealizedQuantity
                        || decimalStaticColumn.StaticColumnType == MonitoringStaticColumnType.RealizedValue
                        || decimalStaticColumn.StaticColumnType == MonitoringStaticColumnType.ShelfQuantity
                        || decimalStaticColumn.StaticColumnType == MonitoringStaticColumnType.ShelfValue
                        || decimalStaticColumn.StaticColumnType == MonitoringStaticColumnType.ColdValue

                        )
                    {
                        decimalNumberOfDecimalPlaces = numberOfDecimalPlaces;
                    }
                    result = new ProductInfoDecimalStaticColumn(decimalStaticColumn, decimalNumberOfDecimalPlaces);
                    break;
                case MonitoringQuestionDataType.Image:
                    result = new ProductInfoImageStaticColumn((ImageMonitoringQuestion)question);
                    break;
                case MonitoringQuestionDataType.Integer:
                    result = new ProductInfoIntegerStaticColumn((IntegerMonitoringQuestion)question);
                    break;
                case MonitoringQuestionDataType.Logical:
                    result = new ProductInfoLogicalStaticColumn((LogicalMonitoringQuestion)question);
                    break;
                case MonitoringQuestionDataType.OneFromMany:
                    result = new ProductInfoOneFromManyStaticColumn((OneFromManyMonitoringQuestion)question);
                    break;
                case MonitoringQuestionDataType.Text:
                    var textStaticColumn = (BusinessLayer.Monitorings.StaticColumns.TextStaticColumn)question;
                    // Both product code types become barcode columns, which add image generation
                    // and turn sorting off. All other text columns stay plain text columns.
                    if (textStaticColumn.StaticColumnType == MonitoringStaticColumnType.ProductCode2 || textStaticColumn.StaticColumnType == MonitoringStaticColumnType.ProductCode)
                    {
                        result = new ProductInfoBarcodeStaticColumn(textStaticColumn);
                    }
                    else
                    {
                        result = new ProductInfoTextStaticColumn(textStaticColumn);
                    }
                    break;
                // Any data type without a case throws NotSupportedException naming that type, so
                // callers never get a null column back.
                default:
                    throw new NotSupportedException("Not supported monitoring product info static column type :" + question.DataType);
            }
            return result;
        }
    }
}
