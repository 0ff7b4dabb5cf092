/*
 * Loads and caches the dated history of answers to a one-from-many question, one list per product,
 * and supplies SQL fragments that turn stored answer keys into codelist parameter text. GetValue
 * asks the storage proxy for a product's last stored answers. It reads each answer's text as an
 * option id and looks that id up among the options of a question built from the monitoring id and
 * RelatedQuestion. The finished list is kept in _values, so later calls for the same product
 * return the same list without querying the proxy again.
 */
using Ixritec.BusinessLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class OneFromManyHistoricalAnswerMonitoringQuestion : HistoricalAnswerMonitoringQuestion
    {
        /// <summary>
        /// Keyed by ProductInternalId. Each list holds date and option pairs in the order
        /// GetLastDbAnswers returned them. Entries are added once and never removed or refreshed
        /// here.
        /// </summary>
        private readonly Dictionary<int, List<Tuple<DateTime, OneFromManyMonitoringQuestionOption>>> _values;

        protected override string LastAnswer
        {
            get
            {
                // A correlated subquery that returns the CL_TParam of the codelist row whose CL_ID
                // matches the question definition row and whose key equals MLA_LastAnswer. The
                // next two properties differ only in the answer column they compare.
                return @"
         (select Codelist.CL_TParam from Codelist
           where Codelist.CL_ID = MonitoringDefRow.CL_ID
             and Codelist.CL_Key = MonitoringLastAnswer.MLA_LastAnswer)";
            }
        }

        protected override string SecondLastAnswer
        {
            get
            {
                return @"
         (select Codelist.CL_TParam from Codelist
           where Codelist.CL_ID = MonitoringDefRow.CL_ID
             and Codelist.CL_Key = MonitoringLastAnswer.MLA_2ndLastAnswer)";
            }
        }

        protected override string ThirdLastAnswer
        {
            get
            {
                return @"
         (select Codelist.CL_TParam from Codelist
           where Codelist.CL_ID = MonitoringDefRow.CL_ID
             and Codelist.CL_Key = MonitoringLastAnswer.MLA_3rdLastAnswer)";
            }
        }

        internal OneFromManyHistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId) : base(monitoringId, monitoringRowId, "text")
        {
            _values = new Dictionary<int, List<Tuple<DateTime, OneFromManyMonitoringQuestionOption>>>();
        }

        public override MonitoringQuestionDataType DataType
        {
            get { return MonitoringQuestionDataType.OneFromMany; }
        }

        internal List<Tuple<DateTime, OneFromManyMonitoringQuestionOption>> GetValue(Product product,
            HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
        {
            if (!_values.ContainsKey(product.ProductInternalId))
            {
                var resultSet = new List<Tuple<DateTime, OneFromManyMonitoringQuestionOption>>();

                var lastDbAnswers = historicalMonitoringAnswerStorageProxy.GetLastDbAnswers(
                    product.ProductInternalId, RelatedQuestion, IntParam);
                foreach (var answer in lastDbAnswers)
                {
                    OneFromManyMonitoringQuestionOption val = null;
                    // A blank answer leaves val null, yet the pair is still added, so the list
                    // always has one entry per stored answer.
                    if (!string.IsNullOrWhiteSpace(answer.Item2))
                    {
                        int questionOptionId;
                        // A fresh question object is built for every non-blank answer. A null
                        // RelatedQuestion is passed as id 0.
                        var question =
                            new OneFromManyMonitoringQuestion(historicalMonitoringAnswerStorageProxy.MonitoringAnswer.
                                MonitoringId, RelatedQuestion.GetValueOrDefault(0));
                        // Text that is not an integer, or an id with no matching option, leaves
                        // val null because FirstOrDefault returns null.
                        if (int.TryParse(answer.Item2, out questionOptionId))
                            val =
                                question.QuestionOptions.FirstOrDefault(
                                    x => x.MonitoringQuestionOptionInternalId == questionOptionId);
                    }

                    var resultItem = new Tuple<DateTime, OneFromManyMonitoringQuestionOption>(answer.Item1, val);
                    resultSet.Add(resultItem);
                }

                // The list is cached only after the loop completes. If the proxy or the question
                // constructor throws, nothing is stored and the next call tries again.
                _values.Add(product.ProductInternalId, resultSet);
            }

            return _values[product.ProductInternalId];
        }
    }
}
