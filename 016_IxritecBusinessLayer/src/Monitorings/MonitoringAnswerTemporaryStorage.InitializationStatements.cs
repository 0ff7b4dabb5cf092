/*
 * Picks, for one static column initialization type, the SQL fragments and parameters used to
 * pre-fill answers of a temporary monitoring row. A single switch maps the type to a shared SQL
 * template, puts a column or codelist name into that template's macro, and passes it with the
 * optional product id to InitializeQuestion. The answer statement and extra where condition come
 * from InitializeQuestion's result. The method appends parameters to a list the caller owns, so
 * the caller must combine the three out strings and that list into one command. Historical answers
 * also depend on the configured LastAnswerFollow mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Class that handles saving answers in temporary table, calculations of default values and so on.
    /// </summary>
    internal partial class MonitoringAnswerTemporaryStorage
    {
        /// <summary>
        /// Builds the pieces for one answer column without running anything: the out strings carry
        /// SQL text and parameters gets the values those fragments reference. The list is only
        /// appended to, never cleared, so anything already in it stays. An initType not handled
        /// below returns three empty strings and adds no parameters. When productInternalId is
        /// null, the product field and listing cases still call InitializeQuestion, but with no
        /// product id, and that method's result decides the where condition.
        /// </summary>
        private void PrepareAdditionalStatementsAndParametersForInitialization(MonitoringStaticColumnType initType, string initParam, IMonitoringAnswerInternal monitoringAnswer,
                                                                               int? productInternalId, out string automaticAnswerStatement, out string additionalJoinStatement, out string additionalWhereStatement, List<DbParameter> parameters)
        {
            // Both ids are read before the switch, so monitoringAnswer and its Customer must be
            // non-null for every initType, even for cases that never use the ids.
            var userId = monitoringAnswer.UserId;
            // customerId is later bound as @cusId in the historical case and as @customerId in the
            // listing and product-at-customer cases, matching the placeholder names in the
            // different templates.
            var customerId = monitoringAnswer.Customer.CustomerInternalId;
            // C# requires out parameters to be assigned on every path. Starting them empty also
            // means that cases which set only some of them return empty text for the rest.
            automaticAnswerStatement = string.Empty;
            additionalWhereStatement = string.Empty;
            // The join fragment is set only in the Constant case, so every other type returns an
            // empty join.
            additionalJoinStatement = string.Empty;
            // Each case stores its InitializeQuestion result in its own local and then copies
            // Statement and AdditionalWhereStatement out of it. None of these values outlive the
            // call.
            InitializationQuestionData resultC, resultD, resultDat, resultI, resultL, resultM, resultN, resultO, resultP, resultQ, resultS, resultT, resultU, resultV, resultX,
                                      resultTReserved, resultTReserved2, resultPrice, RPrice, resultNReserved, resultNReserved2, resultLReserved,
                                      resultListTReserved, resultListTReserved2, resultListLReserved, resultListLReserved2, resultListNReserved, resultListNReserved2,
                                      resultListMaxRPrice, resultListMinRPrice, resultListRPrice;

            // There is no default branch. An unknown or new enum value leaves all outputs empty
            // instead of throwing, so a new column type needs its own case here.
            switch (initType)
            {
                // A constant answer uses fixed statement and join constants and adds no parameters
                // of its own.
                case MonitoringStaticColumnType.Constant:
                    {
                        automaticAnswerStatement = InitAnswerWithConstantStatement;
                        additionalJoinStatement = AdditionalJoinStatementMacroWithConstatInitStatement;
                        // The product row condition is added only when a product id is given.
                        // Without one, the constant statement runs with no extra where text.
                        if (productInternalId.HasValue)
                        {
                            additionalWhereStatement = InitAnswersTmpMonitoringRowConditionForProductStatement;
                        }
                        break;
                    }

                // A historical answer reuses an earlier answer. Which statement template is used,
                // and what is substituted into it, depends on the configured follow mode and on
                // initParam.
                case MonitoringStaticColumnType.HistoricalAnswer:
                    {
                        // Only User and Customer are handled. Any other configured value leaves
                        // automaticAnswerStatement empty, but the where condition and the @cusId
                        // and @userId parameters below are still added.
                        switch (Configuration.LastAnswerFollow)
                        {
                            // In User mode, the macro is replaced by the name of the column that
                            // holds the chosen earlier answer.
                            case LastAnswerFollow.User:
                                // initParam is trimmed before it is compared with "3". For
                                // example, " 3 " becomes "3" and selects MLA_3rdLastAnswer.
                                if (!string.IsNullOrEmpty(initParam) && initParam.Trim() == "3")
                                {
                                    // The FieldMacro token in the template is swapped for the
                                    // column name. The template constant itself is not changed,
                                    // because string.Replace returns a new string.
                                    automaticAnswerStatement = InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowUserStatement.Replace(FieldMacro, "MLA_3rdLastAnswer");
                                }
                                else if (!string.IsNullOrEmpty(initParam) && initParam == "2")
                                {
                                    automaticAnswerStatement = InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowUserStatement.Replace(FieldMacro, "MLA_2ndLastAnswer");
                                }
                                else
                                {
                                    // A null or empty initParam, or any value other than the two
                                    // above (for example "1" or "5"), uses MLA_LastAnswer.
                                    automaticAnswerStatement = InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowUserStatement.Replace(FieldMacro, "MLA_LastAnswer");
                                }
                                break;
                            // In Customer mode, the macro receives a short literal text instead of
                            // a column name, and which text is used depends on the same initParam
                            // test.
                            case LastAnswerFollow.Customer:
                                // As in User mode, "3" is matched after trimming.
                                if (!string.IsNullOrEmpty(initParam) && initParam.Trim() == "3")
                                {
                                    // initParam "3" puts the text 2,1 into the Customer template.
                                    automaticAnswerStatement = InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowCustomerStatement.Replace(FieldMacro, "2,1");
                                }
                                else if (!string.IsNullOrEmpty(initParam) && initParam == "2")
                                {
                                    // initParam exactly "2" puts the text 1,1 into the template. A
                                    // padded " 2" falls through to the else branch.
                                    automaticAnswerStatement = InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowCustomerStatement.Replace(FieldMacro, "1,1");
                                }
                                else
                                {
                                    // Null, empty or any other initParam puts the text 1 into the
                                    // template.
                                    automaticAnswerStatement = InitAnswersTmpMonitoringRowWithHistoricalAnswerFollowCustomerStatement.Replace(FieldMacro, "1");
                                }
                                break;
                        }
                        // The product condition is applied in both follow modes whenever a product
                        // id is present.
                        if (productInternalId.HasValue)
                        {
                            additionalWhereStatement = InitAnswersTmpMonitoringRowConditionForProductStatement;
                        }

                        // Both parameters are added in every historical case, whatever the follow
                        // mode, so either template can find its placeholder. The name here is
                        // @cusId, unlike @customerId used in other cases.
                        parameters.Add(new DbIntParameter("@cusId", customerId));
                        parameters.Add(new DbIntParameter("@userId", userId));
                        break;
                    }

                // The product field cases share one pattern. A PRD_ column name goes into
                // ProductFieldInitAnswerMacro, and productInternalId is passed on so that
                // InitializeQuestion can produce the where condition. No parameters are added
                // here.
                case MonitoringStaticColumnType.ProductTReserved:
                    {
                        resultTReserved = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_TReserved"), productInternalId);
                        // The answer statement and where condition come straight from
                        // InitializeQuestion's result. The join stays empty.
                        automaticAnswerStatement = resultTReserved.Statement;
                        additionalWhereStatement = resultTReserved.AdditionalWhereStatement;
                    }
                    break;

                // Same pattern as the previous case, reading column PRD_TReserved2.
                case MonitoringStaticColumnType.ProductTReserved2:
                    {
                        resultTReserved2 = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_TReserved2"), productInternalId);
                        automaticAnswerStatement = resultTReserved2.Statement;
                        additionalWhereStatement = resultTReserved2.AdditionalWhereStatement;
                    }
                    break;

                // The product price answer is read from column PRD_Price.
                case MonitoringStaticColumnType.ProductPrice:
                    {
                        resultPrice = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_Price"), productInternalId);
                        automaticAnswerStatement = resultPrice.Statement;
                        additionalWhereStatement = resultPrice.AdditionalWhereStatement;
                    }
                    break;

                // This case reads column PRD_Price2, not a column named after the enum value.
                case MonitoringStaticColumnType.ProductRPrice:
                    {
                        RPrice = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_Price2"), productInternalId);
                        automaticAnswerStatement = RPrice.Statement;
                        additionalWhereStatement = RPrice.AdditionalWhereStatement;
                    }
                    break;

                // The codelist cases use ProductCodelistInitAnswerMacro and replace
                // CodelistFieldMacro, not FieldMacro. They pass null instead of the product id, so
                // any product condition comes from InitializeQuestion handling a null id.
                case MonitoringStaticColumnType.ProductCodelist1:
                    {
                        resultC = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist1Field), null);
                        // The template expects @codelistId, bound to the int value of the matching
                        // CodelistItemId member. For example, ProductCodelist1 substitutes
                        // Codelist1Field and binds (int)CodelistItemId.ProductCodelist1.
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist1));
                        automaticAnswerStatement = resultC.Statement;
                        additionalWhereStatement = resultC.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 2 follows the same steps: Codelist2Field goes into the template, and
                // @codelistId carries ProductCodelist2.
                case MonitoringStaticColumnType.ProductCodelist2:
                    {
                        resultD = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist2Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist2));
                        automaticAnswerStatement = resultD.Statement;
                        additionalWhereStatement = resultD.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 3 pairs Codelist3Field with CodelistItemId.ProductCodelist3. The field
                // constant and the enum id must refer to the same codelist, or the answer would
                // resolve against the wrong list.
                case MonitoringStaticColumnType.ProductCodelist3:
                    {
                        resultDat = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist3Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist3));
                        automaticAnswerStatement = resultDat.Statement;
                        additionalWhereStatement = resultDat.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 4 uses the same field-plus-id pairing.
                case MonitoringStaticColumnType.ProductCodelist4:
                    {
                        resultI = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist4Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist4));
                        automaticAnswerStatement = resultI.Statement;
                        additionalWhereStatement = resultI.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 5 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist5:
                    {
                        resultL = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist5Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist5));
                        automaticAnswerStatement = resultL.Statement;
                        additionalWhereStatement = resultL.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 6 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist6:
                    {
                        resultM = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist6Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist6));
                        automaticAnswerStatement = resultM.Statement;
                        additionalWhereStatement = resultM.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 7 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist7:
                    {
                        resultN = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist7Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist7));
                        automaticAnswerStatement = resultN.Statement;
                        additionalWhereStatement = resultN.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 8 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist8:
                    {
                        resultO = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist8Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist8));
                        automaticAnswerStatement = resultO.Statement;
                        additionalWhereStatement = resultO.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 9 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist9:
                    {
                        resultP = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist9Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist9));
                        automaticAnswerStatement = resultP.Statement;
                        additionalWhereStatement = resultP.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 10 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist10:
                    {
                        resultQ = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist10Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist10));
                        automaticAnswerStatement = resultQ.Statement;
                        additionalWhereStatement = resultQ.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 11 uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist11:
                    {
                        resultS = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist11Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist11));
                        automaticAnswerStatement = resultS.Statement;
                        additionalWhereStatement = resultS.AdditionalWhereStatement;
                    }
                    break;

                // Codelist 12 is the last codelist case and uses the same pairing.
                case MonitoringStaticColumnType.ProductCodelist12:
                    {
                        resultT = InitializeQuestion(ProductCodelistInitAnswerMacro.Replace(CodelistFieldMacro, Codelist12Field), null);
                        parameters.Add(new DbIntParameter("@codelistId", (int)CodelistItemId.ProductCodelist12));
                        automaticAnswerStatement = resultT.Statement;
                        additionalWhereStatement = resultT.AdditionalWhereStatement;
                    }
                    break;

                // The reserved product field cases go back to ProductFieldInitAnswerMacro with the
                // product id and add no parameters. This one reads PRD_NReserved.
                case MonitoringStaticColumnType.ProductNReserved:
                    {
                        resultU = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_NReserved"), productInternalId);
                        automaticAnswerStatement = resultU.Statement;
                        additionalWhereStatement = resultU.AdditionalWhereStatement;
                    }
                    break;

                // Reads column PRD_NReserved2 through the same product field template.
                case MonitoringStaticColumnType.ProductNReserved2:
                    {
                        resultNReserved = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_NReserved2"), productInternalId);
                        automaticAnswerStatement = resultNReserved.Statement;
                        additionalWhereStatement = resultNReserved.AdditionalWhereStatement;
                    }
                    break;

                // Reads column PRD_LReserved. The result local's name does not match the column,
                // but only the column string decides what is read.
                case MonitoringStaticColumnType.ProductLReserved:
                    {
                        resultNReserved2 = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_LReserved"), productInternalId);
                        automaticAnswerStatement = resultNReserved2.Statement;
                        additionalWhereStatement = resultNReserved2.AdditionalWhereStatement;
                    }
                    break;

                // Reads column PRD_LReserved2.
                case MonitoringStaticColumnType.ProductLReserved2:
                    {
                        resultLReserved = InitializeQuestion(ProductFieldInitAnswerMacro.Replace(FieldMacro, "PRD_LReserved2"), productInternalId);
                        automaticAnswerStatement = resultLReserved.Statement;
                        additionalWhereStatement = resultLReserved.AdditionalWhereStatement;
                    }
                    break;

                // General info for a product is built from an inline query, not a shared template.
                // The query references @monitoringId and @refTab, which are added below.
                case MonitoringStaticColumnType.ProductGenInfo:
                    {
                        // The query finds the first GenInfoT definition whose GIT_TYP equals the
                        // row's MTDR_InitParam, ordered by group and then description, and limited
                        // to @refTab. It joins that definition's GenInfo value whose GI_Ref, cast
                        // to int, equals the available product. For a 'CMB' type, a recursive CTE
                        // splits the text after 'CMB:' on ';' into numbered options and returns
                        // the one whose index is the position of the first '1' in GI_Info. For
                        // example, 'A';'B' yields option 1 = A and option 2 = B, and GI_Info 01
                        // gives B. For 'DAT', the dots are removed, so a.b becomes ab. Otherwise
                        // GI_Info is returned unchanged.
                        resultV = InitializeQuestion("select case \r\n                                                            when substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'CMB' then \r\n                                                            (  /* subquery to parse out text value of selected option */\r\n                                                               with options(Value, SourceString, DelimiterIndex, ValueIndex) AS \r\n                                                                     (\r\n                                                                           values(null, \r\n                                                                                 replace(GenInfoT.GIT_Ans,'CMB:',''),\r\n                                                                                 1,\r\n                                                                                 0)\r\n                                                                           UNION ALL SELECT\r\n                                                                              substr(SourceString, 2,\r\n                                                                                 case when instr(SourceString, ';')\r\n                                                                           then instr(SourceString, ';')-3\r\n                                                                              else length(SourceString)-2 end),\r\n                                                                           ltrim(substr(SourceString, instr(SourceString, ';')), ';'),\r\n                                                                           instr(SourceString, ';'),\r\n                                                                           ValueIndex+1\r\n                                                                           FROM options\r\n                                                                           WHERE DelimiterIndex > 0\r\n                                                                     )\r\n                                                               SELECT Value FROM options WHERE ValueIndex = instr(GI_Info, '1') \r\n                                                            )\r\n                                                            when substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'DAT' \r\n                                                               then replace(GI_Info, '.', '') \r\n                                                            else GenInfo.GI_Info\r\n                                                            end\r\n                                                      from MonitoringDefRow\r\n                                                        left join GenInfoT\r\n                                                          on GenInfoT.GIT_ID = (select GenInfoDefition.GIT_ID \r\n                                                                                  from GenInfoT as GenInfoDefition\r\n                                                                                 where GenInfoDefition.GIT_TYP = MonitoringDefRow.MTDR_InitParam\r\n                                                                              order by GenInfoDefition.GIT_Group asc, GenInfoDefition.GIT_Desc asc limit 1)\r\n                                                         and GenInfoT.GIT_RefTab = @refTab\r\n                                                        left join GenInfo \r\n                                                          on GenInfo.GIT_ID = GenInfoT.GIT_ID\r\n                                                      where MonitoringDefRow.MTDR_ID = TemporaryMonitoringDefRow.MTDR_ID\r\n                                                            and MonitoringDefRow.MTD_ID = @monitoringId and cast(GenInfo.GI_Ref as int) = TemporaryMonitoringAvailableProducts.ProductID order by GenInfoT.GIT_ID limit 1", productInternalId);
                        automaticAnswerStatement = resultV.Statement;
                        additionalWhereStatement = resultV.AdditionalWhereStatement;
                        // @monitoringId ties the row definition to the current monitoring, so that
                        // MTDR_InitParam is read from this monitoring's definition.
                        parameters.Add(new DbIntParameter("@monitoringId", monitoringAnswer.MonitoringId));
                        // @refTab limits the definitions to those that reference products, cast to
                        // int because the template compares it as a number.
                        parameters.Add(new DbIntParameter("@refTab", (int)GeneralInfo.GenInfoReference.Product));
                    }
                    break;

                // Same query as the product general info case, but it is keyed on both product and
                // customer.
                case MonitoringStaticColumnType.ProductAtCustomerGenInfo:
                    {
                        // The difference from the previous query is in the final filter. GI_Ref2
                        // must match the available product and GI_Ref must match @customerId. The
                        // CMB option parsing, DAT dot removal and the first-row limit by GIT_ID
                        // work exactly as in the product case.
                        resultX = InitializeQuestion("select case \r\n                                                            when substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'CMB' then \r\n                                                            (  /* subquery to parse out text value of selected option */\r\n                                                               with options(Value, SourceString, DelimiterIndex, ValueIndex) AS \r\n                                                                     (\r\n                                                                           values(null, \r\n                                                                                 replace(GenInfoT.GIT_Ans,'CMB:',''),\r\n                                                                                 1,\r\n                                                                                 0)\r\n                                                                           UNION ALL SELECT\r\n                                                                              substr(SourceString, 2,\r\n                                                                                 case when instr(SourceString, ';')\r\n                                                                           then instr(SourceString, ';')-3\r\n                                                                              else length(SourceString)-2 end),\r\n                                                                           ltrim(substr(SourceString, instr(SourceString, ';')), ';'),\r\n                                                                           instr(SourceString, ';'),\r\n                                                                           ValueIndex+1\r\n                                                                           FROM options\r\n                                                                           WHERE DelimiterIndex > 0\r\n                                                                     )\r\n                                                               SELECT Value FROM options WHERE ValueIndex = instr(GI_Info, '1') \r\n                                                            )\r\n                                                            when substr(GenInfoT.GIT_Ans, 1, instr(GenInfoT.GIT_Ans, ':') - 1) = 'DAT' \r\n                                                               then replace(GI_Info, '.', '') \r\n                                                            else GenInfo.GI_Info\r\n                                                            end\r\n                                                      from MonitoringDefRow\r\n                                                        left join GenInfoT\r\n                                                          on GenInfoT.GIT_ID = (select GenInfoDefition.GIT_ID \r\n                                                                                  from GenInfoT as GenInfoDefition\r\n                                                                                 where GenInfoDefition.GIT_TYP = MonitoringDefRow.MTDR_InitParam\r\n                                                                              order by GenInfoDefition.GIT_Group asc, GenInfoDefition.GIT_Desc asc limit 1)\r\n                                                         and GenInfoT.GIT_RefTab = @refTab\r\n                                                        left join GenInfo \r\n                                                          on GenInfo.GIT_ID = GenInfoT.GIT_ID\r\n                                                      where MonitoringDefRow.MTDR_ID = TemporaryMonitoringDefRow.MTDR_ID\r\n                                                            and MonitoringDefRow.MTD_ID = @monitoringId and cast(GenInfo.GI_Ref2 as int) = TemporaryMonitoringAvailableProducts.ProductID and cast(GenInfo.GI_Ref as int) = @customerId order by GenInfoT.GIT_ID limit 1", productInternalId);
                        automaticAnswerStatement = resultX.Statement;
                        additionalWhereStatement = resultX.AdditionalWhereStatement;
                        // Three parameters are needed here, because the customer id takes part in
                        // the filter alongside the monitoring and the reference table.
                        parameters.Add(new DbIntParameter("@monitoringId", monitoringAnswer.MonitoringId));
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                        // The reference table is ProductAtCustomer instead of Product, so this
                        // case draws on a different set of general info definitions.
                        parameters.Add(new DbIntParameter("@refTab", (int)GeneralInfo.GenInfoReference.ProductAtCustomer));
                    }
                    break;

                // The listing cases put a bare column name, without the PRD_ prefix, into
                // ListingFieldInitAnswerMacro and pass the product id. Each one adds @customerId
                // because listing values belong to a customer.
                case MonitoringStaticColumnType.ListingTReserved:
                    {
                        resultListTReserved = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "TReserved"), productInternalId);
                        automaticAnswerStatement = resultListTReserved.Statement;
                        additionalWhereStatement = resultListTReserved.AdditionalWhereStatement;
                        // This parameter is added after InitializeQuestion has been called. That
                        // works because the statement is only prepared here, and the parameters
                        // are bound when the caller runs it.
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The listing TReserved2 column uses the same customer-bound pattern.
                case MonitoringStaticColumnType.ListingTReserved2:
                    {
                        resultListTReserved2 = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "TReserved2"), productInternalId);
                        automaticAnswerStatement = resultListTReserved2.Statement;
                        additionalWhereStatement = resultListTReserved2.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The listing LReserved column uses the same customer-bound pattern.
                case MonitoringStaticColumnType.ListingLReserved:
                    {
                        resultListLReserved = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "LReserved"), productInternalId);
                        automaticAnswerStatement = resultListLReserved.Statement;
                        additionalWhereStatement = resultListLReserved.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The listing LReserved2 column uses the same customer-bound pattern.
                case MonitoringStaticColumnType.ListingLReserved2:
                    {
                        resultListLReserved2 = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "LReserved2"), productInternalId);
                        automaticAnswerStatement = resultListLReserved2.Statement;
                        additionalWhereStatement = resultListLReserved2.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The listing NReserved column uses the same customer-bound pattern.
                case MonitoringStaticColumnType.ListingNReserved:
                    {
                        resultListNReserved = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "NReserved"), productInternalId);
                        automaticAnswerStatement = resultListNReserved.Statement;
                        additionalWhereStatement = resultListNReserved.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The listing NReserved2 column uses the same customer-bound pattern.
                case MonitoringStaticColumnType.ListingNReserved2:
                    {
                        resultListNReserved2 = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "NReserved2"), productInternalId);
                        automaticAnswerStatement = resultListNReserved2.Statement;
                        additionalWhereStatement = resultListNReserved2.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The maximum recommended price is read from listing column RecommendedPriceMax
                // for the current customer.
                case MonitoringStaticColumnType.ListingMaxRPrice:
                    {
                        resultListMaxRPrice = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "RecommendedPriceMax"), productInternalId);
                        automaticAnswerStatement = resultListMaxRPrice.Statement;
                        additionalWhereStatement = resultListMaxRPrice.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The minimum recommended price is read from listing column RecommendedPriceMin.
                case MonitoringStaticColumnType.ListingMinRPrice:
                    {
                        resultListMinRPrice = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "RecommendedPriceMin"), productInternalId);
                        automaticAnswerStatement = resultListMinRPrice.Statement;
                        additionalWhereStatement = resultListMinRPrice.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;

                // The recommended price is read from listing column RecommendedPrice. This is
                // separate from the product's own PRD_Price2 used by the ProductRPrice case.
                case MonitoringStaticColumnType.ListingRPrice:
                    {
                        resultListRPrice = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "RecommendedPrice"), productInternalId);
                        automaticAnswerStatement = resultListRPrice.Statement;
                        additionalWhereStatement = resultListRPrice.AdditionalWhereStatement;
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;
                // The must-list flag is read from listing column MustList for the current
                // customer. It follows the same listing pattern, with a local declared inside the
                // case.
                case MonitoringStaticColumnType.ListingMustList:
                    {
                        var resultListMustList = InitializeQuestion(ListingFieldInitAnswerMacro.Replace(FieldMacro, "MustList"), productInternalId);
                        automaticAnswerStatement = resultListMustList.Statement;
                        additionalWhereStatement = resultListMustList.AdditionalWhereStatement;
                        // As in every listing case, @customerId is required, and the additional
                        // join stays empty.
                        parameters.Add(new DbIntParameter("@customerId", customerId));
                    }
                    break;
            }
        }
    }
}
