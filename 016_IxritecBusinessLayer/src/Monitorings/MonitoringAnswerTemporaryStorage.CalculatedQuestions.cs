/*
 * Builds and runs SQL that fills the temporary answer storage with initial answer rows for a
 * monitoring answer. For calculated questions, the InitParam expression is parsed into macros.
 * Each macro key is then replaced in the select template by a subquery, and the parameters those
 * subqueries need are collected without duplicate names. The resulting select part, an optional
 * join for conditional questions and an optional WHERE part are spliced into
 * InitAnswersTmpMonitoringStatement through its three macros and run after
 * InsertInitAnswersStatement. InitCalculatedQuestions and InitializeQuestionInternal share the
 * macro builder, while InitEmptyConditionQuestions inserts NULL answers for questions whose custom
 * validation checks for an empty answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.MonitoringQuestionExpressionParser;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Class preforming operations upon monitoring answer temporary storage in DB
    /// </summary>
    internal partial class MonitoringAnswerTemporaryStorage
    {
        /// <summary>
        /// Initializes answers of calculated questions for specified monitoring answer.
        /// </summary>
        private void InitCalculatedQuestions(IMonitoringAnswerInternal monitoringAnswer, int? productInternalId)
        {
            // Runs at most one insert per calculated question of the monitoring, and the using
            // disposes the reader from GetAllCalculatedQuestion once the loop ends or throws. A
            // failure while executing one question's insert is logged and the loop moves on, but
            // an exception while parsing or reading a row leaves the method.
            using ( var readerQuestion = GetAllCalculatedQuestion(monitoringAnswer.MonitoringId) )
            foreach(var questionData in readerQuestion)
            {
                string initParam = questionData.GetStringValue("InitParam", true);
                // The parsed result maps each macro key found in InitParam to its type and
                // reference, and those keys are later replaced literally in the select template.
                Dictionary<string, ExpressionParserMacroValue> parsedCalculatedQuestionMacros = monitoringAnswer.ExpressionParserRepository.ParseExpression(initParam);
                // QuestionId is read with .Value, so a row with a null QuestionId throws
                // InvalidOperationException here, outside the try block below.
                int questionId = questionData.GetIntValue("QuestionId").Value;

                //prepare additional insert statements/conditions
                List<DbParameter> questionDefinitionStatmentParameters = new List<DbParameter>();
                // Returns the select part for the automatic answer and appends the macro
                // parameters to questionDefinitionStatmentParameters, so the fixed parameters
                // added below come after them in the same list.
                string additionalCalculatedQuestionInitStatementPart = PrepareAdditionalStatementsAndParametersForCalculation(monitoringAnswer, questionId, productInternalId, parsedCalculatedQuestionMacros, initParam, questionDefinitionStatmentParameters);
                string additionalInsertInitStatementsPart = string.Empty;
                string additionalInsertInitStatementsWherePart = string.Empty;
                
                //condition
                int? superId = questionData.GetIntValue("SuperId");
                //check if calculated question is conditional question and fill all proper parameters
                if (superId.HasValue)
                {
                    // A conditional question gets the extra join to its parent row even when its
                    // Condition is empty, and the WHERE part then stays empty.
                    additionalInsertInitStatementsPart += InitAnswersTmpMonitoringRowAdditionalJoinForConditionalQuestionStatement;
                    string condition = questionData.GetStringValue("Condition", true);
                    if (!string.IsNullOrEmpty(condition))
                    {
                        // Every %PARENT_ANSWER% placeholder in the stored condition becomes the
                        // snippet that reads the parent answer value, so a condition such as
                        // "%PARENT_ANSWER% = 1" is evaluated against the parent row joined above.
                        condition = condition.Replace("%PARENT_ANSWER%", InitAnswersTmpMonitoringStatementParentAnswerValueSnippet);
                        additionalInsertInitStatementsWherePart += condition;
                    }
                }
                
                // The insert runs only when a non-empty select part came back; otherwise the
                // question is skipped with no insert and no log entry.
                if (!string.IsNullOrEmpty(additionalCalculatedQuestionInitStatementPart))
                {
                    // Every calculated insert gets these fixed parameters: the question,
                    // monitoring and temporary answer identifiers, the database identifier of the
                    // Facings target type, and the integer code of each question data type, so the
                    // statement template can compare against those codes as parameters.
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@questionId", questionId));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@mtdId", monitoringAnswer.MonitoringId));
                    questionDefinitionStatmentParameters.Add(new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId));
                    questionDefinitionStatmentParameters.Add(new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance));
                    questionDefinitionStatmentParameters.Add(new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price));
                    if (productInternalId.HasValue)
                    {
                        questionDefinitionStatmentParameters.Add(new DbIntParameter("@productId", productInternalId.Value));
                        // With a product the product condition is appended to the WHERE part, so
                        // any conditional-question predicate built above is kept for product-scoped
                        // rows.
                        additionalInsertInitStatementsWherePart = $"{additionalInsertInitStatementsWherePart} {InitAnswersTmpMonitoringRowConditionForProductStatement}";
                    }

                    try//if calculated question definition is from another monitoring or has invalid reference it can cause faults in statements
                    {
                        // The statement is the insert prefix followed by the template with its
                        // three macros replaced in turn: the automatic answer select, the join
                        // part and the WHERE part. The replacements are textual, so each inserted
                        // string must be a valid SQL fragment at its position.
                        DatabaseContext.Current.Database.ExecuteNonQuery(InsertInitAnswersStatement +
                                                        InitAnswersTmpMonitoringStatement.Replace(AutomaticAnswerInitStatementMacro, additionalCalculatedQuestionInitStatementPart)
                                                        .Replace(AdditionalJoinStatementMacro, additionalInsertInitStatementsPart)
                                                        .Replace(AdditionalWhereStatementMacro, additionalInsertInitStatementsWherePart)
                            , true, questionDefinitionStatmentParameters.ToArray());
                    }
                    catch(Exception ex)//if there is some problem with calculated question definition, log it and do nothing
                    {
                        // Only this question's insert is abandoned, and the loop continues with
                        // the next calculated question.
                        BusinessLayerStateInternal.Instance.Log("Calculation of calculated question failed. Details:" + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Produces the select statement for a calculated answer. InitParam is first placed into
        /// SelectAutomaticAnswerForCalculatedQuestionStatement, the digit and decimal place counts
        /// are filled in, and then each parsed macro key is replaced by a subquery matching its
        /// type. Parameters the subqueries need are gathered by name in a dictionary and appended
        /// to the caller's list at the end, so the caller must execute with that same list.
        /// </summary>
        private string PrepareAdditionalStatementsAndParametersForCalculation(IMonitoringAnswerInternal monitoringAnswer, int questionId, int? productId, Dictionary<string, ExpressionParserMacroValue> parsedCalculatedQuestionMacros, string initParam, List<DbParameter> parameters)
        {
            // The user and customer identifiers are read once and reused by the history, listing,
            // generic info and custom macro branches.
            int userId = monitoringAnswer.UserId;
            int customerId = monitoringAnswer.Customer.CustomerInternalId;

            // The question object is used only for its NumberOfDigits, NumberOfDecimalPlaces and
            // SeqNo values, read for the given monitoring and question identifiers.
            var integerQuestion = new DecimalMonitoringQuestion(monitoringAnswer.MonitoringId, questionId); //there is no need to have some special type of question, because of setting number of digits in SelectAutomaticAnswerForCalculatedQuestionStatement

            // InitParam must go in first so that the macro keys it contains are present in the
            // statement when the loop below replaces them.
            string calculatedAnswerSelectStatement = SelectAutomaticAnswerForCalculatedQuestionStatement.Replace(AutomaticAnswerInitStatementMacro, initParam)
                                                                                                        .Replace(NumberOfDigitsMacro, integerQuestion.NumberOfDigits.ToString())
                                                                                                        .Replace(NumberOfDecimalPlacesMacro, integerQuestion.NumberOfDecimalPlaces.ToString());

            // Keyed by parameter name, this keeps the first parameter added under each name, so
            // macros that share @userId, @cusId or @customerId produce that parameter only once.
            Dictionary<string, DbParameter> uniqueParamets = new Dictionary<string, DbParameter>();

            // A macro whose type matches no branch, or a Product or Listing macro whose reference
            // matches no listed field, leaves its key unreplaced in the statement and adds no
            // parameters.
            foreach (var calculationMacro in parsedCalculatedQuestionMacros)
            {
                // The three history branches differ only in the parameter name prefix and in the
                // column read: MLA_LastAnswer, MLA_2ndLastAnswer or MLA_3rdLastAnswer.
                if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.LastAnswer))
                {
                    // The parameter name embeds the reference, and its value is the reference
                    // itself. For a reference "12" the name is "realIdLastAnswer12" with value
                    // "12", so two macros for the same reference map to one parameter.
                    string historyExecutionIdsParameterName = "realIdLastAnswer" + calculationMacro.Value.Reference;
                    var statementTemplate = CalculatedAnswersTmpMonitoringRowWithHistoricalAnswerStatement.Replace(ParameterMacro, historyExecutionIdsParameterName);                    
                    string statement = WrapStatementToBracket(statementTemplate.Replace(FieldMacro, "MLA_LastAnswer"));

                    // string.Replace substitutes every occurrence of the macro key, so a macro
                    // used several times in InitParam is replaced everywhere by the same subquery.
                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    AddUniqueParameter(new DbIntParameter("@userId", userId), uniqueParamets);
                    AddUniqueParameter(new DbIntParameter("@cusId", customerId), uniqueParamets);
                    AddUniqueParameter(new DbStringParameter(historyExecutionIdsParameterName, calculationMacro.Value.Reference, true) , uniqueParamets);
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.Last2Answer))
                {
                    // Follows the last-answer scheme with the "realIdLast2Answer" prefix, which
                    // keeps the name distinct from a last-answer macro on the same reference.
                    string historyExecutionIdsParameterName = "realIdLast2Answer" + calculationMacro.Value.Reference;
                    var statementTemplate = CalculatedAnswersTmpMonitoringRowWithHistoricalAnswerStatement.Replace(ParameterMacro, historyExecutionIdsParameterName);
                    string statement = WrapStatementToBracket(statementTemplate.Replace(FieldMacro, "MLA_2ndLastAnswer"));

                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    AddUniqueParameter(new DbIntParameter("@userId", userId), uniqueParamets);
                    AddUniqueParameter(new DbIntParameter("@cusId", customerId), uniqueParamets);
                    AddUniqueParameter(new DbStringParameter(historyExecutionIdsParameterName, calculationMacro.Value.Reference, true), uniqueParamets);
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.Last3Answer))
                {
                    // Follows the same scheme with the "realIdLast3Answer" prefix and the
                    // third-last answer column.
                    string historyExecutionIdsParameterName = "realIdLast3Answer" + calculationMacro.Value.Reference;
                    var statementTemplate = CalculatedAnswersTmpMonitoringRowWithHistoricalAnswerStatement.Replace(ParameterMacro, historyExecutionIdsParameterName);
                    string statement = WrapStatementToBracket(statementTemplate.Replace(FieldMacro, "MLA_3rdLastAnswer"));

                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    AddUniqueParameter(new DbIntParameter("@userId", userId), uniqueParamets);
                    AddUniqueParameter(new DbIntParameter("@cusId", customerId), uniqueParamets);
                    AddUniqueParameter(new DbStringParameter(historyExecutionIdsParameterName, calculationMacro.Value.Reference, true), uniqueParamets);
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.Product))
                {
                    // Reference names are compared ignoring case, so "price" and "PRICE" both
                    // select PRD_Price. Product field subqueries add no parameters here.
                    if ("Price".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductFieldCalculatedAnswerMacro.Replace(FieldMacro, "PRD_Price"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("Price2".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductFieldCalculatedAnswerMacro.Replace(FieldMacro, "PRD_Price2"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("WidthOfProduct".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        // Width, height and depth come from the product package template rather
                        // than the product field template.
                        string statement = WrapStatementToBracket(ProductPackageFieldCalculatedAnswerMacro.Replace(FieldMacro, "PPU_Width"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("HeightOfProduct".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductPackageFieldCalculatedAnswerMacro.Replace(FieldMacro, "PPU_Height"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("DepthOfProduct".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductPackageFieldCalculatedAnswerMacro.Replace(FieldMacro, "PPU_Depth"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("Integer".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        // Integer, Integer2, Decimal and Decimal2 map to the reserved product
                        // columns PRD_LReserved, PRD_LReserved2, PRD_NReserved and PRD_NReserved2.
                        string statement = WrapStatementToBracket(ProductFieldCalculatedAnswerMacro.Replace(FieldMacro, "PRD_LReserved"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("Integer2".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductFieldCalculatedAnswerMacro.Replace(FieldMacro, "PRD_LReserved2"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("Decimal".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductFieldCalculatedAnswerMacro.Replace(FieldMacro, "PRD_NReserved"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                    else if ("Decimal2".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ProductFieldCalculatedAnswerMacro.Replace(FieldMacro, "PRD_NReserved2"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    }
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.ProductGenInfo))
                {
                    // The parameter name is the prefix plus the reference, and the reference is
                    // also its value. The appended condition ties the generic info row to the
                    // product, and ordering by GIT_ID with limit 1 makes the subquery return only
                    // the first matching row.
                    string genInfoField = "productGenInfo" + calculationMacro.Value.Reference;
                    string genInfoBasicStatement = GenInfoCalculatedAnswerMacro.Replace(ParameterMacro, genInfoField);
                    string statement = WrapStatementToBracket(genInfoBasicStatement + " and cast(GenInfo.GI_Ref as int) = TemporaryMonitoringAvailableProducts.ProductID order by GenInfoT.GIT_ID limit 1");

                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    AddUniqueParameter(new DbIntParameter("@monitoringId", monitoringAnswer.MonitoringId), uniqueParamets);
                    // @refTab carries the Product reference kind, which separates these rows from
                    // product-at-customer ones that use the same GenInfo template.
                    AddUniqueParameter(new DbIntParameter("@refTab", (int)GeneralInfo.GenInfoReference.Product), uniqueParamets);
                    AddUniqueParameter(new DbStringParameter(genInfoField, calculationMacro.Value.Reference, true), uniqueParamets);
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.ProductAtCustomerGenInfo))
                {
                    // Product-at-customer info matches the product on GI_Ref2 and the customer on
                    // GI_Ref through @customerId, which is why @customerId is registered here
                    // along with the ProductAtCustomer reference kind.
                    string genInfoField = "productAtCustomerGenInfo" + calculationMacro.Value.Reference; 
                    string genInfoBasicStatement = GenInfoCalculatedAnswerMacro.Replace(ParameterMacro, genInfoField);
                    string statement = WrapStatementToBracket(genInfoBasicStatement + " and cast(GenInfo.GI_Ref2 as int) = TemporaryMonitoringAvailableProducts.ProductID and cast(GenInfo.GI_Ref as int) = @customerId order by GenInfoT.GIT_ID limit 1");                    

                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                    AddUniqueParameter(new DbIntParameter("@monitoringId", monitoringAnswer.MonitoringId), uniqueParamets);
                    AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    AddUniqueParameter(new DbIntParameter("@refTab", (int)GeneralInfo.GenInfoReference.ProductAtCustomer), uniqueParamets);
                    AddUniqueParameter(new DbStringParameter(genInfoField, calculationMacro.Value.Reference, true), uniqueParamets);
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.Listing))
                {
                    // Each listing branch adds @customerId, so listing subqueries depend on the
                    // current customer. The three price references map to the RecommendedPriceMax,
                    // RecommendedPriceMin and RecommendedPrice columns.
                    if ("MaximumRetailPrice".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "RecommendedPriceMax"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                    else if ("MinimumRetailPrice".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "RecommendedPriceMin"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                    else if ("SuggestedRetailPrice".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "RecommendedPrice"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                    else if ("Integer".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        // Reserved listing columns follow the same mapping as for products:
                        // LReserved, LReserved2, NReserved and NReserved2.
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "LReserved"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                    else if("Integer2".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "LReserved2"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                    else if ("Decimal".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "NReserved"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                    else if ("Decimal2".Equals(calculationMacro.Value.Reference, StringComparison.OrdinalIgnoreCase))
                    {
                        string statement = WrapStatementToBracket(ListingFieldCalculatedAnswerMacro.Replace(FieldMacro, "NReserved2"));
                        calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);
                        AddUniqueParameter(new DbIntParameter("@customerId", customerId), uniqueParamets);
                    }
                }
                else if (calculationMacro.Value.Type.Is(ExpressionParserMacroType.MonitoringAnswer))
                {
                    // Refers to another answer of the current monitoring answer, and the reference
                    // is both the parameter name suffix and the value. For example, reference "7"
                    // gives "currentAnswer7" with value "7".
                    string currentAnswerParameterName = "currentAnswer" + calculationMacro.Value.Reference;
                    var statementTemplate = CalculatedAnswersTmpMonitoringRowWithCurrentAnswerStatement.Replace(ParameterMacro, currentAnswerParameterName);
                    string statement = WrapStatementToBracket(statementTemplate);

                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);

                    AddUniqueParameter(new DbStringParameter(currentAnswerParameterName, calculationMacro.Value.Reference, true), uniqueParamets);
                    // The calculated question's sequence number is passed along, and deduplication
                    // adds it once per statement even when several answer macros appear.
                    AddUniqueParameter(new DbIntParameter("calculatedQuestionSeqNo", integerQuestion.SeqNo), uniqueParamets);
                }
                else if(calculationMacro.Value.Type.Is(ExpressionParserMacroType.Custom))
                {
                    // The SQL for a custom macro is fetched from the monitoring configuration
                    // repository by reference and substituted as returned.
                    var monitoringConfigurationRepository = monitoringAnswer.GetMonitoringConfigurationRepository();
                    string statement = WrapStatementToBracket(monitoringConfigurationRepository.GetSqlStatementForCustomMonitoringCalculation(calculationMacro.Value.Reference));

                    calculatedAnswerSelectStatement = calculatedAnswerSelectStatement.Replace(calculationMacro.Key, statement);

                    AddUniqueParameter(new DbIntParameter("@cusId", customerId), uniqueParamets);
                    AddUniqueParameter(new DbIntParameter("@userId", userId), uniqueParamets);

                    // Default parameters are added after @cusId and @userId, so a default with
                    // either of those names is dropped. The same applies to a default whose name
                    // an earlier macro already registered.
                    foreach(var defaultParameter in monitoringConfigurationRepository.GetDefaultParameters(productId, questionId))
                    {
                        AddUniqueParameter(defaultParameter, uniqueParamets);
                    }
                }
            }

            // The collected parameters reach the caller's list only at this point, and items
            // already in that list are not checked for name clashes.
            parameters.AddRange(uniqueParamets.Values);

            // When InitParam holds no macros, the result is just the template with InitParam and
            // the digit settings filled in.
            return calculatedAnswerSelectStatement;
        }

        private void InitializeQuestionInternal(int questionId, int? superId, int initType, string initParam, IMonitoringAnswerInternal monitoringAnswer, int productId, string condition, List<DbParameter> initParameters)
        {
            List<DbParameter> additionalStatmentsParameters = new List<DbParameter>();

            string additionalInsertInitStatementsJoinPart, additionalInsertInitStatementsWherePart, calculatedQuestionSelectAutomaticAnswerStatmentPart;
            // Only the Calculated init type takes the calculation path, and only it has execution
            // failures logged instead of rethrown.
            bool isCalculatedQuestion = initType == (int)MonitoringStaticColumnType.Calculated;

            if(isCalculatedQuestion)
            {
                var parsedCalculatedQuestionMacros = monitoringAnswer.ExpressionParserRepository.ParseExpression(initParam);
                calculatedQuestionSelectAutomaticAnswerStatmentPart = PrepareAdditionalStatementsAndParametersForCalculation(monitoringAnswer, questionId, productId, parsedCalculatedQuestionMacros, initParam, additionalStatmentsParameters);

                additionalInsertInitStatementsWherePart = string.Empty;
                additionalInsertInitStatementsJoinPart = string.Empty;
            }
            else
            {
                // The out parameters return the select, join and WHERE parts for this init type,
                // and any parameters it needs are appended to the same list.
                PrepareAdditionalStatementsAndParametersForInitialization((MonitoringStaticColumnType)initType, initParam, monitoringAnswer, productId, out calculatedQuestionSelectAutomaticAnswerStatmentPart, out additionalInsertInitStatementsJoinPart, out additionalInsertInitStatementsWherePart, additionalStatmentsParameters);
            }

            additionalStatmentsParameters.Add(new DbIntParameter("@questionId", questionId));
            additionalStatmentsParameters.AddRange(initParameters);

            //conditional question            
            if (superId.HasValue)
            {
                // The conditional join is appended after any join part the init type produced.
                additionalInsertInitStatementsJoinPart += InitAnswersTmpMonitoringRowAdditionalJoinForConditionalQuestionStatement;
                
                if (!string.IsNullOrEmpty(condition))
                {
                    // The parent answer placeholder is resolved with the same snippet as in
                    // InitCalculatedQuestions.
                    condition = condition.Replace("%PARENT_ANSWER%", InitAnswersTmpMonitoringStatementParentAnswerValueSnippet);
                    // As in the product path above, the condition is appended with a leading
                    // space to whatever WHERE part the init type produced.
                    additionalInsertInitStatementsWherePart = $"{additionalInsertInitStatementsWherePart} {condition}";
                }
            }

            try//if some question definition is from another monitoring or has invalid reference it can cause faults in statements
            {
                // Splices the same way as InitCalculatedQuestions, but passes false instead of
                // true as the second argument.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertInitAnswersStatement +
                                                            InitAnswersTmpMonitoringStatement.Replace(AutomaticAnswerInitStatementMacro, calculatedQuestionSelectAutomaticAnswerStatmentPart)
                                                            .Replace(AdditionalJoinStatementMacro, additionalInsertInitStatementsJoinPart)
                                                            .Replace(AdditionalWhereStatementMacro, additionalInsertInitStatementsWherePart)
                                                            , false, additionalStatmentsParameters.ToArray());
            }
            catch(Exception ex)
            {
                if(isCalculatedQuestion)//if there is some problem with calculated question definition, log it and do nothing
                {
                    BusinessLayerStateInternal.Instance.Log("Calculation of calculated question failed. Details:" + ex.ToString());
                }
                else
                {
                    // For other init types the exception is rethrown with its original stack trace
                    // and propagates to the caller.
                    throw;
                }
            }
        }

        private void AddUniqueParameter(DbParameter dbParameter, Dictionary<string, DbParameter> uniqueParamets)
        {
            if (uniqueParamets.ContainsKey(dbParameter.Name) == false)
            {
                uniqueParamets.Add(dbParameter.Name, dbParameter);
            }
        }

        /// <summary>
        /// Inserts an answer row with a NULL automatic answer for each question that has a custom
        /// validation containing a partial validation with the Empty comparator. Unlike the
        /// calculated inserts, these run outside any try block, so a failing insert propagates.
        /// </summary>
        private void InitEmptyConditionQuestions(IMonitoringAnswerInternal monitoringAnswer)
        {
            // The question collection is loaded before it is filtered, so the LINQ query runs over
            // its loaded items.
            monitoringAnswer.MonitoringDefinition.MonitoringQuestions.LoadItems();
            var questionToInit = monitoringAnswer.MonitoringDefinition.MonitoringQuestions.Where(x => x.MonitoringQuestionCustomValidationDefinitions.Any(y => y.PartialValidations.Any(z => z.Comparator == MonitoringQuestionValidationComparator.Empty))); //getting all questions which has some custom validation with "Question is empty" operator (partial validation comparator is Empty)
            foreach(var question in questionToInit)
            {
                // Each matching question gets its own insert with no extra join or WHERE part, and
                // it supplies the same fixed parameter set as the calculated path without any
                // macro parameters.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertInitAnswersStatement +
                                                            InitAnswersTmpMonitoringStatement.Replace(AutomaticAnswerInitStatementMacro, "NULL")
                                                            .Replace(AdditionalJoinStatementMacro, string.Empty)
                                                            .Replace(AdditionalWhereStatementMacro, string.Empty)
                                                            , true, new DbGuidParameter("@guId", monitoringAnswer.TemporaryAnswerInternalId), new DbIntParameter("@mtdId", monitoringAnswer.MonitoringId), new DbIntParameter("@questionId", question.MonitoringQuestionInternalId), new DbStringParameter("@MtFacings", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Facings), true), new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text),
                                                            new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal), new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer), new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical), new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date), new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany),
                                                            new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image), new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace), new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock), new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                                                            new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance), new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price), new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));
            }
        }
    }
}
