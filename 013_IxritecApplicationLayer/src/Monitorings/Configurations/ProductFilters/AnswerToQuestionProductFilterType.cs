/*
 * Builds the product filters that come from monitoring questions, in editable or historical form.
 * Both override methods ignore the filter parameter, customer and sales team. Each passes the
 * questions to one generic routine along with a factory, so the same selection rules produce
 * either kind of filter. A logical-style question gets a logical filter. A one-from-many question
 * gets an option filter when it has options. A text product-info column of the assortment-status
 * kind gets a codelist filter, at most once per call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Monitorings.Filters;
using Ixritec.ApplicationLayer.Monitorings.Questions;
using Ixritec.ApplicationLayer.Monitorings.Questions.StaticColumns;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Monitorings;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Monitorings.Configurations.ProductFilters
{
    using BusinessCodelists = BusinessLayer.Codelists;
    using MonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.MonitoringQuestion;
    using OneFromManyMonitoringQuestion = Ixritec.ApplicationLayer.Monitorings.Questions.OneFromManyMonitoringQuestion;

    internal class AnswerToQuestionProductFilterType : ConfigurationProductFilterType
    {
        internal AnswerToQuestionProductFilterType() : base("AnswerToLogicalQuestions")
        {
        }

        internal override IEnumerable<EditableMonitoringProductFilter> GetEditableFilters(string filterParameter, 
            Customer customer, SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            return GetFilters(questions, new EditableMonitoringQuestionFilterFactory());
        }

        internal override IEnumerable<HistoricalMonitoringProductFilter> GetHistoricalFilters(string filterParameter, 
            Customer customer, SalesTeam salesTeam, IEnumerable<MonitoringQuestion> questions)
        {
            return GetFilters(questions, new HistoricalMonitoringQuestionFilterFactory());
        }



        /// <summary>
        /// The method is generic so that one pass over the questions serves both filter families,
        /// and the factory picks the concrete filter class. Filters come out in the order of the
        /// questions that produced them. An empty question sequence gives an empty list.
        /// </summary>
        private static IEnumerable<TFilter> GetFilters<TFilter>(IEnumerable<MonitoringQuestion> questions, 
            IMonitoringQuestionFilterFactory<TFilter> filterFactory)
        {
            List<TFilter> filters = new List<TFilter>();

            // Records the static column types already turned into a filter during this call.
            // Repeated assortment-status columns then yield one filter instead of one each. It is
            // local, so every call starts empty.
            HashSet<MonitoringStaticColumnType> createdStaticColumns = new HashSet<MonitoringStaticColumnType>();

            foreach (MonitoringQuestion question in questions)
            {
                // An entry that is neither a Question nor a ProductInfo entry with Text data
                // produces no filter.
                if (question.Type == MonitoringQuestionType.Question)
                {
                    // These four data types share the logical filter. A Question with any other
                    // data type, apart from OneFromMany, produces nothing.
                    if (question.DataType == MonitoringQuestionDataType.Logical ||
                        question.DataType == MonitoringQuestionDataType.Distribution ||
                        question.DataType == MonitoringQuestionDataType.OutOfStock ||
                        question.DataType == MonitoringQuestionDataType.ShelfLevelCompliance)
                    {
                        filters.Add(filterFactory.CreateLogicalQuestionFilter(question));
                    }
                    else if (question.DataType == MonitoringQuestionDataType.OneFromMany)
                    {
                        // The cast assumes that the OneFromMany data type always comes on a
                        // OneFromManyMonitoringQuestion. Any other object throws
                        // InvalidCastException here.
                        OneFromManyMonitoringQuestion oneFromManyMonitoringQuestion = (OneFromManyMonitoringQuestion) question;
                        List<Questions.OneFromManyMonitoringQuestionOption> options = new List<Questions.OneFromManyMonitoringQuestionOption>();
                        // Wraps each business-layer option in the application-layer option type
                        // that the factory expects.
                        foreach (BusinessLayer.Monitorings.OneFromManyMonitoringQuestionOption option in
                            oneFromManyMonitoringQuestion.BlOneFromManyMonitoringQuestion.QuestionOptions)
                        {
                            options.Add(new Questions.OneFromManyMonitoringQuestionOption(option));
                        }

                        // A question with zero options yields no filter, because there would be
                        // nothing to choose.
                        if (options.Any())
                        {
                            filters.Add(
                                filterFactory.CreateOneFromManyQuestionFilter(oneFromManyMonitoringQuestion, options));
                        }
                    }
                }
                else
                {
                    if (question.Type == MonitoringQuestionType.ProductInfo && question.DataType == MonitoringQuestionDataType.Text)
                    {
                        // The cast assumes that ProductInfo with Text data is always a
                        // ProductInfoTextStaticColumn; anything else throws.
                        ProductInfoTextStaticColumn productionInfo = (ProductInfoTextStaticColumn) question;

                        if (productionInfo.BlTextStaticColumn.StaticColumnType == MonitoringStaticColumnType.AssortmentStatus)
                        {
                            // The possible values are loaded for every matching column, even after
                            // the filter for this column type already exists.
                            BusinessCodelists.CodelistItemCollection allItemsInCodelist = BusinessLayer.Monitorings.StaticColumns.TextStaticColumn.AssortmentStatusPossibleValues;
                            allItemsInCodelist.LoadItems();

                            List<CodelistItem> relevantCodelistItems = allItemsInCodelist.Select(x => new CodelistItem(x)).ToList();

                            // Both conditions must hold. An empty codelist gives no filter, and
                            // after the first assortment-status filter later matching columns are
                            // skipped. For example, two such columns among the questions give one
                            // filter, built from the first column.
                            if (relevantCodelistItems.Any() && !createdStaticColumns.Contains(MonitoringStaticColumnType.AssortmentStatus))
                            {
                                filters.Add(filterFactory.CreateTextStaticColumnFilter(productionInfo, relevantCodelistItems));
                                createdStaticColumns.Add(MonitoringStaticColumnType.AssortmentStatus);
                            
                            }
                        }
                    }
                }
            }

            return filters;
        }
    }
}
