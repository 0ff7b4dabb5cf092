/*
 * Stores scratch answers for monitoring questions in temporary tables, keyed by a storage Guid,
 * across three row families: product categories, brand and brand-hierarchy pairs, and codelist
 * items. The answer setters first make sure the row exists. If it does not, they insert it from a
 * shared insert template whose automatic-answer slot is set to null and whose conditions are
 * narrowed to the one entity, and then they write the user answer. The automatic-answer and
 * user-action setters only update. The share-of-shelf methods combine a total space from a
 * per-family helper with a product space read by a scalar query, and store the percentage as a
 * two-decimal invariant string, or null when either figure is missing. Every statement runs
 * through DatabaseContext.Current.Database with the Guid as a parameter, and the getters read
 * single answer strings back.
 */
using System;
using System.Linq;
using System.Globalization;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal partial class MonitoringAnswerTemporaryStorage
    {
        #region Internal methods


        /// <summary>
        /// Sets the user answer on the temporary brand row identified by Guid, question, brand and
        /// brand hierarchy. When CheckIfBrandAnswerRowExists reports the row, only the update runs.
        /// Otherwise the row is inserted first and the same update follows, so the answer is
        /// written on both paths. monitoringId is used only by the insert.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductBrandRowAnswer(Guid guId,
                                                                     int productBrandInternalId,
                                                                     int productBrandHierarchyInternalId,
                                                                     int monitoringId,
                                                                     int questionInternalId,
                                                                     string answer)
        {
            //Check if row exists
            if (CheckIfBrandAnswerRowExists(guId, questionInternalId, productBrandInternalId, productBrandHierarchyInternalId) == true)
            {
                //Update  Answers

                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductBrandRowAnswerStatement,
                                                                    true,
                                                                    new DbStringParameter("@answer", answer, true),
                                                                    new DbGuidParameter("@guId", guId),
                                                                    new DbIntParameter("@questionId", questionInternalId),
                                                                    new DbIntParameter("@productBrandId", productBrandInternalId),
                                                                    new DbIntParameter("@productBrandHierarchyId", productBrandHierarchyInternalId));
            }
            else
            {
                // Builds the insert from the shared brand-row template. The automatic-answer macro
                // becomes the literal null, so a new row starts without an automatic answer. The
                // appended text begins with "and", so it extends the template's conditions: it
                // keeps only brands whose HIN_ID equals the requested brand. It also skips any
                // brand row that already has a row for this Guid, brand, hierarchy and question,
                // so running the insert again does not add a second row for the same key.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswerBrandRowStatement.Replace(AutomaticAnswerForHierarchiesMacro, "null") + @"
         and Brand.HIN_ID = @productBrandId 
         and not exists (select 1 
                         from TemporaryMonitoringAnswerProductBrandRows
                         where TemporaryMonitoringAnswerProductBrandRows.GuID = @guId
                               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandID = Brand.HIN_ID
                               and TemporaryMonitoringAnswerProductBrandRows.ProductBrandHierarchyID = Brand.HIE_ID
                               and TemporaryMonitoringAnswerProductBrandRows.QuestionID = @questionId)",

                                                     true,
                                                     new DbGuidParameter("@guId", guId),
                                                     new DbIntParameter("@questionId", questionInternalId),
                                                     new DbIntParameter("@monitoringId", monitoringId),
                                                     new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue),
                                                     new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                     new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                     new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                     new DbIntParameter("@productBrandId", productBrandInternalId),
                                                     new DbIntParameter("@productBrandHierarchyId", productBrandHierarchyInternalId));

                // The insert only creates the row with a null automatic answer, so this update is
                // still needed to write the user answer into it.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductBrandRowAnswerStatement,
                                                                    true,
                                                                    new DbStringParameter("@answer", answer, true),
                                                                    new DbGuidParameter("@guId", guId),
                                                                    new DbIntParameter("@questionId", questionInternalId),
                                                                    new DbIntParameter("@productBrandId", productBrandInternalId),
                                                                    new DbIntParameter("@productBrandHierarchyId", productBrandHierarchyInternalId));
            }

        }

        /// <summary>
        /// Writes the automatic answer on a brand row keyed by Guid, question, brand and hierarchy.
        /// Unlike the answer setter, it does not check for or insert the row first.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductBrandRowAutomaticAnswer(Guid guId,
                                                                              int productBrandInternalId,
                                                                              int productBrandHierarchyInternalId,
                                                                              int questionInternalId,
                                                                              string automaticAnswer)
        {
            //update the record
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductBrandRowAutomaticAnswerStatement,
                                                               true,
                                                               new DbStringParameter("@automaticAnswer", automaticAnswer, true),
                                                               new DbGuidParameter("@guId", guId),
                                                               new DbIntParameter("@questionId", questionInternalId),
                                                               new DbIntParameter("@productBrandId", productBrandInternalId),
                                                               new DbIntParameter("@productBrandHierarchyId", productBrandHierarchyInternalId));

        }

        /// <summary>
        /// Codelist counterpart of the automatic-answer setter: a single update keyed by Guid,
        /// question, codelist and codelist item, with no existence check or insert.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductCodelistRowAutomaticAnswer(Guid guId,
                                                                              int codelistInternalId,
                                                                              int codelistItemInternalId,
                                                                              int questionInternalId,
                                                                              string automaticAnswer)
        {
            //update the record
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCodelistRowAutomaticAnswerStatement,
                                                               true,
                                                               new DbStringParameter("@automaticAnswer", automaticAnswer, true),
                                                               new DbGuidParameter("@guId", guId),
                                                               new DbIntParameter("@questionId", questionInternalId),
                                                               new DbIntParameter("@codelistInternalId", codelistInternalId),
                                                               new DbIntParameter("@codelistItemInternalId", codelistItemInternalId));

        }

        /// <summary>
        /// Sets the user answer on a temporary codelist row. The brand and category setters repeat
        /// the update in two branches. Here the insert runs only when
        /// CheckIfCodelistAnswerRowExists reports no row, and one shared update then runs on both
        /// paths.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductCodelistRowAnswer(Guid guId,
                                                                     int codelistInternalId,
                                                                     int codelistItemInternalId,
                                                                     int monitoringId,
                                                                     int questionInternalId,
                                                                     string answer)
        {
            //Check if row exists
            if (CheckIfCodelistAnswerRowExists(guId, questionInternalId, codelistInternalId, codelistItemInternalId) == false)
            {
                // The classification-row template gets its automatic-answer macro replaced by
                // null. The appended conditions, starting with "and", keep only codelist entries
                // whose CL_ID equals the requested codelist. They skip entries that already have a
                // row for this Guid, codelist id, codelist key and question, so repeating the
                // insert adds no duplicate for the same key. Unlike the brand insert, no brand
                // hierarchy type parameter is passed.
                DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryAnswerClassificationRowStatement.Replace(AutomaticAnswerForHierarchiesMacro, "null") + @"
        and Codelist.CL_ID = @codelistId 
         and not exists (select 1 
                         from TemporaryMonitoringAnswerProductClassificationRows
                         where TemporaryMonitoringAnswerProductClassificationRows.GuID = @guId
                               and TemporaryMonitoringAnswerProductClassificationRows.CodelistID = Codelist.CL_ID
                               and TemporaryMonitoringAnswerProductClassificationRows.CodelistKey = Codelist.CL_Key
                               and TemporaryMonitoringAnswerProductClassificationRows.QuestionID = @questionId)",

          true,
          new DbGuidParameter("@guId", guId),
          new DbIntParameter("@questionId", questionInternalId),
          new DbIntParameter("@monitoringId", monitoringId),
          new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
          new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
          new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
          new DbIntParameter("@codelistId", codelistInternalId),
          new DbIntParameter("@codelistKey", codelistItemInternalId));
            }
            // now update
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCodelistRowAnswerStatement,
                                                               true,
                                                               new DbStringParameter("@answer", answer, true),
                                                               new DbGuidParameter("@guId", guId),
                                                               new DbIntParameter("@questionId", questionInternalId),
                                                               new DbIntParameter("@codelistId", codelistInternalId),
                                                               new DbIntParameter("@codelistKey", codelistItemInternalId));

        }

        /// <summary>
        /// Category counterpart of the answer setter. When CheckIfCategoryAnswerRowExists finds the
        /// row, only the update runs. Otherwise the row is inserted and the same update follows, so
        /// the answer is written on both paths. monitoringId is needed only for the insert.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductCategoryRowAnswer(Guid guId,
                                                                        int productCategoryInternalId,
                                                                        int monitoringId,
                                                                        int questionInternalId,
                                                                        string answer)
        {
            //Check if row exists
            if (CheckIfCategoryAnswerRowExists(guId, questionInternalId, productCategoryInternalId) == true)
            {
                // Writes the answer into the existing category row for this Guid, question and
                // category.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowAnswerStatement,
                                                                 true,
                                                                 new DbStringParameter("@answer", answer, true),
                                                                 new DbGuidParameter("@guId", guId),
                                                                 new DbIntParameter("@questionId", questionInternalId),
                                                                 new DbIntParameter("@productCatId", productCategoryInternalId));
            }
            else
            {
                // Assembles the category insert in three steps. The category-condition macro is
                // swapped for the fragment that limits the insert to one category. The
                // automatic-answer macro becomes the literal null. The not-exists condition
                // fragment is then appended after the rewritten template.
                string statement = InsertTemporaryAnswerCategoryRowStatement.Replace(InsertCategoryConditionMacro, InsertSpecificCategoryOnly).Replace(AutomaticAnswerForHierarchiesMacro, "null") + InsertTemporaryAnswerCategoryRowOnlyCategoryIfNotExistsConditionStatement;

                // The insert receives the monitoring target types as database identifiers from
                // _monitoringTargetTypeToDbValueConvertor, and the question data types as integer
                // codes, along with the category and the Guid. Unlike the brand and codelist
                // inserts, no @questionId is passed to it.
                DatabaseContext.Current.Database.ExecuteNonQuery(statement,
                                                                 true,
                                                                 new DbIntParameter("@monitoringId", monitoringId),
                                                                 new DbStringParameter("@MtShareOfShelf", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.ShareOfShelf), true),
                                                                 new DbStringParameter("@MtDistribution", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.Distribution), true),
                                                                 new DbStringParameter("@MtOutOfStock", _monitoringTargetTypeToDbValueConvertor.GetDbIdentifier(MonitoringTargetType.OutOfStock), true),
                                                                 new DbIntParameter("@categoryId", productCategoryInternalId),
                                                                 new DbGuidParameter("@guId", guId),
                                                                 new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings),
                                                                 new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace),
                                                                 new DbIntParameter("@QShareOfShelf", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                 new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution),
                                                                 new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock));

                // After the insert, the answer is written by the same update used in the
                // existing-row branch.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowAnswerStatement,
                                                                 true,
                                                                 new DbStringParameter("@answer", answer, true),
                                                                 new DbGuidParameter("@guId", guId),
                                                                 new DbIntParameter("@questionId", questionInternalId),
                                                                 new DbIntParameter("@productCatId", productCategoryInternalId));
            }
        }

        /// <summary>
        /// Writes the automatic answer on the category row for this Guid, question and category. It
        /// does not check for or insert the row first.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductCategoryRowAutomaticAnswer(Guid guId,
                                                                                 int productCategoryInternalId,
                                                                                 int questionInternalId,
                                                                                 string automaticAnswer)
        {
            // The automatic answer goes in its own parameter, so this statement is separate from
            // the one that writes the user answer.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowAutomaticAnswerStatement,
                                                              true,
                                                              new DbStringParameter("@automaticAnswer", automaticAnswer, true),
                                                              new DbGuidParameter("@guId", guId),
                                                              new DbIntParameter("@questionId", questionInternalId),
                                                              new DbIntParameter("@productCatId", productCategoryInternalId));
        }
        #endregion


        /// <summary>
        /// Computes the share of shelf for one category and stores it as the calculated answer of
        /// its temporary category row. The total comes from GetTotalSpaceOnCategory. The product
        /// space comes from a scalar query for the category, the total-space question and
        /// Product.FlagCompetetive. The stored value is product space divided by total space times
        /// 100, or null when either figure is missing. calculatedFromFacings picks the
        /// initialization type written with it.
        /// </summary>
        internal void UpdateTemporaryMonitoringCategoryShareOfShelf(Guid guId,
                                                            ProductCategory category,
                                                            int totalSpaceQuestionId, bool calculatedFromFacings)
        {
            // Stays true unless a percentage is written, so each path ends with exactly one update
            // of the row: either the computed value or a null.
            bool defaultProductCategoryAnswer = true;

            // A null total leaves nothing to divide by, so the method falls through to the null
            // answer.
            decimal? totalSpace = GetTotalSpaceOnCategory(category, guId, totalSpaceQuestionId);

            if (totalSpace != null)
            {
                // Product space for the category under the same total-space question. A null
                // result here also leads to the null answer.
                decimal? productSpace = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(GetProductSpaceForShareOfShelfOnCategoriesStatement,
                                                                                                                          true,
                                                                                                                          new DbGuidParameter("guId", guId),
                                                                                                                          new DbIntParameter("categoryId", category.ProductCategoryInternalId),
                                                                                                                         new DbIntParameter("totalSpaceQuestionId", totalSpaceQuestionId),
                                                                                                                             new DbIntParameter("flagCompetetive", Product.FlagCompetetive));

                // Only when both figures are present is a percentage computed.
                if (productSpace != null)
                {
                    // Percentage of the total taken by the product space. For example, a product
                    // space of 12 on a total of 48 gives 12 / 48 * 100 = 25. Only null totals are
                    // caught above, so a zero total reaches this division, and decimal division by
                    // zero throws DivideByZeroException.
                    decimal productCategoryShareOfShelfAnswer = ((decimal)productSpace) / ((decimal)totalSpace) * 100;

                    // Stores the percentage formatted with "0.00" under the invariant culture. So
                    // 25 becomes "25.00", and 1 / 3 * 100 becomes "33.33", with a dot as separator
                    // whatever the thread culture. The initialization type is
                    // FacingsInitializationType when calculatedFromFacings is true, otherwise
                    // LinearSpaceInitializationType.
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowShareOfShelfOnCategoriesStatement,
                                                                                                 true,
                                                                                                 new DbGuidParameter("guId", guId),
                                                                                                 new DbIntParameter("productCatId", category.ProductCategoryInternalId),
                                                                                                  new DbIntParameter("initializationType", calculatedFromFacings ? FacingsInitializationType : LinearSpaceInitializationType),
                                                                                                 new DbIntParameter("shareOfShelfQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                                                 new DbStringParameter("calculatedAnswer", productCategoryShareOfShelfAnswer.ToString("0.00",CultureInfo.InvariantCulture),true));

                    // Records that a value was written, so the null fallback below is skipped.
                    defaultProductCategoryAnswer = false;
                }
            }

            // Reached when either the total or the product space was null.
            if (defaultProductCategoryAnswer == true)
            {
                // Runs the same statement with a null calculated answer, so the row still receives
                // its initialization type even when no percentage can be computed.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowShareOfShelfOnCategoriesStatement,
                                                                                               true,
                                                                                                new DbGuidParameter("guId", guId),
                                                                                                new DbIntParameter("productCatId", category.ProductCategoryInternalId),
                                                                                                 new DbIntParameter("initializationType", calculatedFromFacings ? FacingsInitializationType : LinearSpaceInitializationType),
                                                                                                new DbIntParameter("shareOfShelfQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                                            new DbStringParameter("calculatedAnswer", null, true));
            }

        }

        /// <summary>
        /// Brand version of the share-of-shelf calculation, with the same flow as the category
        /// version. The total comes from GetTotalSpaceOnBrand. Both the brand id and the brand
        /// hierarchy id identify the product space and the row to update.
        /// </summary>
        internal void UpdateTemporaryMonitoringBrandShareOfShelf(Guid guId,
                                                            ProductBrand brand,
                                                            int totalSpaceQuestionId, bool calculatedFromFacings)
        {
            // True until a computed percentage is stored; then the null fallback is skipped.
            bool defaultProductBrandAnswer = true;

            // A null total skips straight to the null answer.
            decimal? totalSpace = GetTotalSpaceOnBrand(brand, guId, totalSpaceQuestionId);

            if (totalSpace != null)
            {
                // Product space for the brand and hierarchy pair under the total-space question. A
                // null here also leads to the null answer.
                decimal? productSpace = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(GetProductSpaceForShareOfShelfOnBrandsStatement,
                                                                                                                          true,
                                                                                                                          new DbGuidParameter("guId", guId),
                                                                                                                          new DbIntParameter("brandId", brand.ProductBrandInternalId),
                                                                                                                          new DbIntParameter("brandHierarchyId", brand.BrandHierarchyInternalId),
                                                                                                                         new DbIntParameter("totalSpaceQuestionId", totalSpaceQuestionId),
                                                                                                                           new DbIntParameter("flagCompetetive", Product.FlagCompetetive));

                if (productSpace != null)
                {
                    // Same arithmetic as for categories. For example, a product space of 30 on a
                    // total of 120 gives 30 / 120 * 100 = 25, stored as "25.00". A zero total
                    // reaches this division and throws DivideByZeroException.
                    decimal productCategoryShareOfShelfAnswer = ((decimal)productSpace) / ((decimal)totalSpace) * 100;

                    // Writes the formatted percentage to the row for this brand and hierarchy,
                    // with the facings or linear-space initialization type chosen by
                    // calculatedFromFacings.
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowShareOfShelfOnBrandsStatement,
                                                                                                 true,
                                                                                                 new DbGuidParameter("guId", guId),
                                                                                              new DbIntParameter("productBrandId", brand.ProductBrandInternalId),
                                                                                                new DbIntParameter("productBrandHierarchyId", brand.BrandHierarchyInternalId),
                                                                                                 new DbIntParameter("initializationType", calculatedFromFacings ? FacingsInitializationType : LinearSpaceInitializationType),
                                                                                                 new DbIntParameter("shareOfShelfQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                                                 new DbStringParameter("calculatedAnswer", productCategoryShareOfShelfAnswer.ToString("0.00", CultureInfo.InvariantCulture),true));

                    // Suppresses the null fallback.
                    defaultProductBrandAnswer = false;
                }
            }

            // Taken when the total or the product space was null.
            if (defaultProductBrandAnswer == true)
            {
                // Writes the initialization type with a null calculated answer, so the brand row
                // is updated on this path too.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowShareOfShelfOnBrandsStatement,
                                                                                               true,
                                                                                                    new DbGuidParameter("guId", guId),
                                                                                              new DbIntParameter("productBrandId", brand.ProductBrandInternalId),
                                                                                                new DbIntParameter("productBrandHierarchyId", brand.BrandHierarchyInternalId),
                                                                                                 new DbIntParameter("initializationType", calculatedFromFacings ? FacingsInitializationType : LinearSpaceInitializationType),
                                                                                               new DbIntParameter("shareOfShelfQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                                            new DbStringParameter("calculatedAnswer", null, true));
            }

        }

        /// <summary>
        /// Codelist version of the share-of-shelf calculation. The total comes from
        /// GetTotalSpaceOnCodelist. Before the product-space query runs, it must be told which
        /// product column holds this codelist type.
        /// </summary>
        internal void UpdateTemporaryMonitoringCodelistShareOfShelf(Guid guId,
                                                           CodelistItem codelistItem,
                                                           int totalSpaceQuestionId, bool calculatedFromFacings)
        {
            // True until a percentage is stored.
            bool defaultProductCodelistAnswer = true;

            // A null total skips to the null answer.
            decimal? totalSpace = GetTotalSpaceOnCodelist(codelistItem, guId, totalSpaceQuestionId);

            if (totalSpace != null)
            {
                // The "%PRODUCT_CODELIST_FIELD%" placeholder is replaced with the column name from
                // codelistItem.Type.ToProductCodelistColumn(). A column name cannot be passed as a
                // SQL parameter, so it is substituted into the statement text while the ids stay
                // parameters.
                decimal? productSpace = DatabaseContext.Current.Database.ExecuteScalar<decimal?>(GetProductSpaceForShareOfShelfOnCodelistStatement.Replace("%PRODUCT_CODELIST_FIELD%", codelistItem.Type.ToProductCodelistColumn()),
                                                                                                                          true,
                                                                                                                          new DbGuidParameter("guId", guId),
                                                                                                                          new DbIntParameter("codelistInternalId", codelistItem.CodelistInternalId),
                                                                                                                          new DbIntParameter("codelistItemInternalId", codelistItem.CodelistItemInternalId),
                                                                                                                         new DbIntParameter("totalSpaceQuestionId", totalSpaceQuestionId),
                                                                                                                           new DbIntParameter("flagCompetetive", Product.FlagCompetetive));

                // A null product space falls through to the null answer.
                if (productSpace != null)
                {
                    // For example, a product space of 5 on a total of 8 gives 5 / 8 * 100 = 62.5,
                    // stored as "62.50". As elsewhere, a zero total throws DivideByZeroException.
                    decimal productCategoryShareOfShelfAnswer = ((decimal)productSpace) / ((decimal)totalSpace) * 100;

                    // Stores the percentage on the row for this codelist and codelist item, with
                    // the chosen initialization type.
                    DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowShareOfShelfOnCodelistStatement,
                                                                                                 true,
                                                                                                 new DbGuidParameter("guId", guId),
                                                                                                                              new DbIntParameter("codelistInternalId", codelistItem.CodelistInternalId),
                                                                                                                              new DbIntParameter("codelistItemInternalId", codelistItem.CodelistItemInternalId),
                                                                                             new DbIntParameter("initializationType", calculatedFromFacings ? FacingsInitializationType : LinearSpaceInitializationType),
                                                                                                 new DbIntParameter("shareOfShelfQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                                                 new DbStringParameter("calculatedAnswer", productCategoryShareOfShelfAnswer.ToString("0.00", CultureInfo.InvariantCulture),true));

                    // Suppresses the null fallback.
                    defaultProductCodelistAnswer = false;
                }
            }

            // Taken when the total or the product space was null.
            if (defaultProductCodelistAnswer == true)
            {
                // Writes a null calculated answer with the initialization type, so the codelist
                // row is updated on every path.
                DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowShareOfShelfOnCodelistStatement,
                                                                                               true,
                                                                                                    new DbGuidParameter("guId", guId),
                                                                                                                                 new DbIntParameter("codelistInternalId", codelistItem.CodelistInternalId),
                                                                                                                              new DbIntParameter("codelistItemInternalId", codelistItem.CodelistItemInternalId),
                                                                                             new DbIntParameter("initializationType", calculatedFromFacings ? FacingsInitializationType : LinearSpaceInitializationType),
                                                                                               new DbIntParameter("shareOfShelfQuestionType", (int)MonitoringCategoryQuestionDataType.ShareOfShelf),
                                                                                            new DbStringParameter("calculatedAnswer", null, true));
            }

        }



        /// <summary>
        /// Sets the user action on a category row keyed by Guid, question and category.
        /// userActionId is nullable, so a null can be handed to the parameter. No existence check
        /// or insert is done.
        /// </summary>
        internal void UpdateTemporaryMonitoringProductCategoryRowUserAction(Guid guId,
                                                                                       int productCategoryInternalId,
                                                                                       int questionInternalId,
                                                                                       int? userActionId)
        {
            // The user action is written by its own statement, so the answer and automatic answer
            // columns are not part of this call.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringProductCategoryRowUserActionStatement, true,
                                                              new DbIntParameter("@userActionId", userActionId),
                                                             new DbGuidParameter("@guId", guId),
                                                              new DbIntParameter("@questionId", questionInternalId),
                                                              new DbIntParameter("@productCatId", productCategoryInternalId));
        }

        /// <summary>
        /// Returns the user answer written by UpdateTemporaryMonitoringProductCategoryRowAnswer for
        /// this Guid, category and question.
        /// </summary>
        internal string GetProductCategoryAnswerFromDb(Guid guId,
                                                       int productCatId,
                                                       int questionInternalId)
        {
            // Reads the single answer value back as a string through ExecuteScalar.
            return DatabaseContext.Current.Database.ExecuteScalar<string>(SelectMonitoringProductCategoryRowAnswerStatement, true,
                                                               new DbGuidParameter("@guId", guId),
                                                               new DbIntParameter("@questionId", questionInternalId),
                                                               new DbIntParameter("@productCatId", productCatId));
        }

        /// <summary>
        /// Returns the automatic answer written by
        /// UpdateTemporaryMonitoringProductCategoryRowAutomaticAnswer for the same key.
        /// </summary>
        internal string GetProductCategoryAutomaticAnswerFromDb(Guid guId,
                                                       int productCatId,
                                                       int questionInternalId)
        {
            // Uses the same key parameters as the user-answer getter; only the selected column's
            // statement differs.
            return DatabaseContext.Current.Database.ExecuteScalar<string>(SelectMonitoringProductCategoryRowAutomaticAnswerStatement, true,
                                                               new DbGuidParameter("@guId", guId),
                                                               new DbIntParameter("@questionId", questionInternalId),
                                                               new DbIntParameter("@productCatId", productCatId));
        }


        /// <summary>
        /// Returns the user answer of a brand row. Both the brand id and the hierarchy id are
        /// required, matching the key used by UpdateTemporaryMonitoringProductBrandRowAnswer.
        /// </summary>
        internal string GetProductBrandAnswerFromDb(Guid guId,
                                                    int productBrandId,
                                                    int productBrandHierarchyId,
                                                    int questionInternalId)
        {
            // Reads the value as a string through ExecuteScalar, keyed by Guid, question, brand
            // and hierarchy.
            return DatabaseContext.Current.Database.ExecuteScalar<string>(SelectMonitoringProductBrandRowAnswerStatement, true,
                                                               new DbGuidParameter("@guId", guId),
                                                               new DbIntParameter("@questionId", questionInternalId),
                                                               new DbIntParameter("@productBrandId", productBrandId),
                                                               new DbIntParameter("@productBrandHierarchyId", productBrandHierarchyId));
        }
    }
}
