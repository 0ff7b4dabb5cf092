/*
 * Copies monitoring answer data between temporary rows and saved answer tables, and reads or
 * changes single values in those temporary rows. Each method passes a SQL statement held in a
 * field of this class to DatabaseContext.Current.Database with a newly built parameter array.
 * Apart from those statements, the methods share only the product repository and a few constant
 * values. The Insert methods at the end fill temporary rows. The Get and Update methods read or
 * write one value, keyed by Guid, product id and question id. The Save methods run fixed chains of
 * statements for one answer id and Guid.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal partial class MonitoringAnswerTemporaryStorage
    {
        #region SaveMonitoringAnswers

        /// <summary>
        /// Runs two statements in sequence, insert first and delete second, so the delete runs
        /// against whatever the insert has just added. Only the insert receives the answer id. Only
        /// the delete receives the four question data type codes (Decimal, Integer, LinearSpace,
        /// Facings).
        /// </summary>
        internal void SaveMonitoringExtendedProductList(int monitoringId, int customerId, int monitoringAnswerId, Guid guId)
        {
            // The statements in this region are run with cacheCommand false, unlike the row
            // statements below, which are cached.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertMonitoringExtendedProductListStatement, cacheCommand: false,
                 parameters: new DbParameter[]
                    { new DbIntParameter("@mtdId",monitoringId),
                        new DbIntParameter("@customer",customerId),
                        new DbIntParameter("@answerId",monitoringAnswerId),
                        new DbGuidParameter("@guId",guId)
                    }
                );

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteMonitoringExtendedProductListStatement, cacheCommand: false,
                parameters: new DbParameter[]
                    { new DbIntParameter("@mtdId",monitoringId),
                        new DbIntParameter("@customer",customerId),
                        new DbIntParameter("@QDecimal",(int)MonitoringQuestionDataType.Decimal),
                        new DbIntParameter("@QInteger",(int)MonitoringQuestionDataType.Integer),
                        new DbIntParameter("@QLinearSpace",(int)MonitoringQuestionDataType.LinearSpace),
                        new DbIntParameter("@QFacings",(int)MonitoringQuestionDataType.Facings),
                        new DbGuidParameter("@guId",guId)
                    }
                );
        }

        /// <summary>
        /// Uses the same insert-then-delete order as SaveMonitoringExtendedProductList. Here,
        /// however, both statements get the answer id, the Guid and the same four data type codes.
        /// </summary>
        internal void SaveMonitoringRestrictedProduct(int monitoringId, int customerId, int monitoringAnswerId, Guid guId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertMonitoringRestrictedProductStatement, cacheCommand: false,
                 parameters: new DbParameter[]
                     { new DbIntParameter("@mtdId",monitoringId),
                        new DbIntParameter("@customer",customerId),
                        new DbIntParameter("@answerId",monitoringAnswerId),
                        new DbIntParameter("@QDecimal",(int)MonitoringQuestionDataType.Decimal),
                        new DbIntParameter("@QInteger",(int)MonitoringQuestionDataType.Integer),
                        new DbIntParameter("@QLinearSpace",(int)MonitoringQuestionDataType.LinearSpace),
                        new DbIntParameter("@QFacings",(int)MonitoringQuestionDataType.Facings),
                        new DbGuidParameter("@guId",guId)
                     }
                );

            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteMonitoringRestrictedProductStatement, cacheCommand: false,
                parameters: new DbParameter[]
                    { new DbIntParameter("@mtdId",monitoringId),
                        new DbIntParameter("@customer",customerId),
                        new DbIntParameter("@answerId",monitoringAnswerId),
                        new DbIntParameter("@QDecimal",(int)MonitoringQuestionDataType.Decimal),
                        new DbIntParameter("@QInteger",(int)MonitoringQuestionDataType.Integer),
                        new DbIntParameter("@QLinearSpace",(int)MonitoringQuestionDataType.LinearSpace),
                        new DbIntParameter("@QFacings",(int)MonitoringQuestionDataType.Facings),
                        new DbGuidParameter("@guId",guId)
                    }
                );
        }
        #endregion

        #region SaveMonitoringAnswer Rows
        /// <summary>
        /// Runs eleven statements for one answer id and Guid, each one after the previous has
        /// finished. There are four update-delete-insert triples: answer rows, then product
        /// category, brand and classification rows. A delete and an insert of one more set of rows
        /// follow. Keep this order when adding or moving a step, because later statements run
        /// against the rows earlier ones left behind.
        /// </summary>
        internal void SaveAnswerRows(int answerId, Guid guId)
        {
            // Only this first update gets the Image and LinearSpace codes and the two class values
            // FacingsInitializationType and CalculatedQuestionInitializationType. The parameter
            // named @linearSpaceInitType carries FacingsInitializationType.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId),
                    new DbIntParameter("@photoQuestionType",(int)MonitoringQuestionDataType.Image),
                    new DbIntParameter("@linearSpaceAnsType", (int)MonitoringQuestionDataType.LinearSpace),
                    new DbIntParameter("@linearSpaceInitType", FacingsInitializationType),
                    new DbIntParameter("@calculatedQuestionInitType", CalculatedQuestionInitializationType)
                }
                );
            // Receives only the answer id and Guid, like most statements in this method.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            // Besides the answer id and Guid, the insert is also given the Image code, which the
            // delete above does not receive.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbIntParameter("@photoQuestionType",(int)MonitoringQuestionDataType.Image),
                    new DbGuidParameter("@guId",guId)
                }
                );
            // The category, brand and classification triples below each take just the answer id
            // and Guid. SaveAutomaticAnswerRows runs the same nine statements with the same
            // parameters.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerProductCategoryRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerProductCategoryRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerProductCategoryRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerProductBrandRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerProductBrandRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerProductBrandRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerProductClassificationRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerProductClassificationRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerProductClassificationRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );

            // This delete is keyed by the answer id alone, with no Guid. It is therefore not
            // limited to one Guid, unlike every other statement in this method.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryMonitoringAnsRowStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId)
                }
                );

            // Runs after the delete above. This insert takes the Guid as well as the answer id.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTemporaryMonitoringAnsRowStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
        }

        /// <summary>
        /// Handles the automatic answer rows in a different order from SaveAnswerRows: delete
        /// first, then update, then insert. It then repeats the category, brand and classification
        /// triples from SaveAnswerRows unchanged. If a caller runs both methods for one answer,
        /// those nine statements execute twice.
        /// </summary>
        internal void SaveAutomaticAnswerRows(int answerId, Guid guId)
        {
            // Because the delete comes first here, the following update only sees rows this delete
            // did not remove.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAutomaticAnswerRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );

            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAutomaticAnswerRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );

            // The last automatic-rows step. Like the two before it, it takes only the answer id
            // and Guid.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAutomaticAnswerRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );

            // Same category triple as in SaveAnswerRows, now run after the automatic rows are
            // written.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerProductCategoryRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerProductCategoryRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerProductCategoryRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            // Brand triple, same statements and parameters as in SaveAnswerRows.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerProductBrandRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerProductBrandRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerProductBrandRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            // Classification triple, the last step of this method.
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateAnswerProductClassificationRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteAnswerProductClassificationRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                );
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertAnswerProductClassificationRowsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbIntParameter("@mtaId",answerId),
                    new DbGuidParameter("@guId",guId)
                }
                ); 
        }
        #endregion

        #region Get products parameters
        /// <summary>
        /// Reads one string value from the temporary rows, chosen by the Guid, question id and
        /// product id. ExecuteScalar returns the first column of the first row the statement
        /// yields.
        /// </summary>
        internal string GetAnswerFromDb(Guid guId, int productId, int questionInternalId)
        {
            // Parameter names here are @questionId and @productId, while the method's arguments
            // come in the order productId, questionInternalId. Callers must pass the product id
            // second and the question id third.
            return DatabaseContext.Current.Database.ExecuteScalar<string>(TmpMonitoringRowStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbGuidParameter("@guId",guId),
                    new DbIntParameter("@questionId",questionInternalId),
                    new DbIntParameter("@productId",productId)
                }
            );
        }
        /// <summary>
        /// Same keys and call shape as GetAnswerFromDb, but it runs the statement held in
        /// TmpMonitoringRowAutomaticAnswerStatement.
        /// </summary>
        internal string GetAutomaticAnswerFromDb(Guid guId, int productId, int questionInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(TmpMonitoringRowAutomaticAnswerStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                    new DbGuidParameter("@guId",guId),
                    new DbIntParameter("@questionId",questionInternalId),
                    new DbIntParameter("@productId",productId)
                }
            );
        }
        /// <summary>
        /// One statement with the same three keys. Callers needing either value make a single round
        /// trip instead of calling the two methods above.
        /// </summary>
        internal string GetAnswerOrAutomaticAnswerFromDb(Guid guId, int productId, int questionInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(GetAnswerOrAutomaticAnswerStatement
                , cacheCommand: true, parameters: new DbParameter[]
                {
                    new DbGuidParameter("@guId",guId),
                    new DbIntParameter("@questionId",questionInternalId),
                    new DbIntParameter("@productId",productId)
                }
            );
        }
        /// <summary>
        /// The result is read as int?, so the statement's value can come back without a number.
        /// Callers must handle the null case before using it as an int.
        /// </summary>
        internal int? GetUserActionFromDb(Guid guId, int productId, int questionInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<int?>(
                TmpMonitoringRowUserActionStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                        new DbGuidParameter("@guId",guId)
                        , new DbIntParameter("@questionId",questionInternalId)
                        , new DbIntParameter("@productId",productId)
                }
                );
        }
        /// <summary>
        /// Reads the facing orientations as one string, using the same three keys as the other
        /// getters. UpdateFacingOrientationsInTmpDb writes the same keys.
        /// </summary>
        internal string GetFacingOrientationsFromDb(Guid guId, int productId, int questionInternalId)
        {
            return DatabaseContext.Current.Database.ExecuteScalar<string>(
                TmpMonitoringRowFacingOrientationsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                        new DbGuidParameter("@guId",guId)
                        , new DbIntParameter("@questionId",questionInternalId)
                        , new DbIntParameter("@productId",productId)
                }
            );
        }
        #endregion

        #region Update products parameters
        /// <summary>
        /// Writes orientationsString back to the temporary row selected by Guid, question id and
        /// product id. GetFacingOrientationsFromDb reads that row using the same three keys.
        /// </summary>
        internal void UpdateFacingOrientationsInTmpDb(Guid guId, int productId, int questionInternalId, string orientationsString)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateTmpMonitoringRowFacingOrientationsStatement, cacheCommand: true,
                parameters: new DbParameter[]
                {
                        new DbGuidParameter("@guId",guId)
                        ,new DbIntParameter("@questionId",questionInternalId)
                        , new DbIntParameter("@productId",productId)
                        , new DbStringParameter("@orientations",orientationsString, true)
                }
                );
        }
        #endregion

        #region Tmp Monitoring Rows
        /// <summary>
        /// Fills the temporary rows in two passes, first the initial products and then the added
        /// products. Each pass gets its SELECT text and parameters from
        /// _monitoringProductRepository. That text is appended to the shared insert prefix before
        /// running.
        /// </summary>
        internal void InsertInitProductsFromMonitoringAns(IMonitoringAnswerInternal monitoringAnswer)
        {
            // One list is reused for both passes. The repository adds the parameters that its
            // generated SELECT refers to.
            var parameters = new List<DbParameter>();
            // The returned SELECT text and the parameters added to the list belong together. Both
            // must come from this same call before the statement runs.
            string selectStatement = _monitoringProductRepository.GetSelectInitProductsForInsertStatement(monitoringAnswer, parameters);
            // The command text is the insert prefix followed by the generated SELECT. If the
            // repository returns different text per answer, the cached command key differs per
            // answer as well.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringRowsAvailableProductsFromSelectStatement + selectStatement
                , cacheCommand: true, 
                parameters: parameters.ToArray()
                );
            // The list is cleared so the first pass's parameters are not sent with the second
            // statement. A leftover parameter with a repeated name would clash with those the
            // second SELECT adds.
            parameters.Clear();
            string selectAddedProductsStatement = _monitoringProductRepository.GetSelectAddedProductsForInsertStatement(monitoringAnswer, parameters);
            // Second pass, the same prefix with the added-products SELECT and only that SELECT's
            // parameters.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertTmpMonitoringRowsAvailableProductsFromSelectStatement + selectAddedProductsStatement
                , cacheCommand: true,
                parameters: parameters.ToArray()
                );
        }

        /// <summary>
        /// Copies products into the temporary rows using a fixed statement extended by a
        /// caller-supplied condition. The condition text is appended to the SQL verbatim, and its
        /// parameters come in through additionalDbParameters.
        /// </summary>
        internal void InsertProductsFromMonitoringAnsOutInitProducts(Guid guId, int monitoringId, int answerInternalId, string additionalConditionStatement
            , IEnumerable<DbParameter> additionalDbParameters)
        {
            // The fixed parameters are added first, so they keep their values even when a caller
            // passes parameters with the same names.
            List<DbParameter> dbParameters = new List<DbParameter>();
            dbParameters.Add(new DbGuidParameter("@guId", guId));
            // Both flags go to the statement as false; the class name DbBoolParamter is used as
            // written.
            dbParameters.Add(new DbBoolParamter("@initPrd", false));
            dbParameters.Add(new DbBoolParamter("@productList", false));
            dbParameters.Add(new DbIntParameter("@mtdId", monitoringId));
            // Each question data type is sent as its int code, so the statement can tell the types
            // apart by number.
            dbParameters.Add(new DbIntParameter("@QText", (int)MonitoringQuestionDataType.Text));
            dbParameters.Add(new DbIntParameter("@QDecimal", (int)MonitoringQuestionDataType.Decimal));
            dbParameters.Add(new DbIntParameter("@QInteger", (int)MonitoringQuestionDataType.Integer));
            dbParameters.Add(new DbIntParameter("@QLogical", (int)MonitoringQuestionDataType.Logical));
            dbParameters.Add(new DbIntParameter("@QDate", (int)MonitoringQuestionDataType.Date));
            dbParameters.Add(new DbIntParameter("@QOneFromMany", (int)MonitoringQuestionDataType.OneFromMany));
            dbParameters.Add(new DbIntParameter("@QImage", (int)MonitoringQuestionDataType.Image));
            dbParameters.Add(new DbIntParameter("@QFacings", (int)MonitoringQuestionDataType.Facings));
            dbParameters.Add(new DbIntParameter("@QLinearSpace", (int)MonitoringQuestionDataType.LinearSpace));
            dbParameters.Add(new DbIntParameter("@QOutOfStock", (int)MonitoringQuestionDataType.OutOfStock));
            dbParameters.Add(new DbIntParameter("@QDistribution", (int)MonitoringQuestionDataType.Distribution));
            dbParameters.Add(new DbIntParameter("@QShelfLevelCompliance", (int)MonitoringQuestionDataType.ShelfLevelCompliance));
            dbParameters.Add(new DbIntParameter("@QPrice", (int)MonitoringQuestionDataType.Price));
            dbParameters.Add(new DbIntParameter("@brandHierarchyType", BrandHierarchyTypeValue));
            // The brand date comes from Infrastructure.CurrentDateTime.Instance at the moment of
            // the call, not from the database clock.
            dbParameters.Add(new DbDateParameter("@currentDateTimeBrand", Infrastructure.CurrentDateTime.Instance.Get()));
            dbParameters.Add(new DbIntParameter("@mtaId", answerInternalId));
            // A null additionalDbParameters makes this foreach throw NullReferenceException; pass
            // an empty sequence when there are no extra parameters.
            foreach (var additionalDbParameter in additionalDbParameters)
            {
                // Adds a caller parameter only if its name is not already in the list.
                // string.Equals compares ordinally, so the check is case-sensitive. For example,
                // an extra "@mtdId" is dropped and monitoringId stays, while "@MtdId" would still
                // be added. Among the caller's own parameters, the first with a given name wins,
                // since later ones find it already in the list.
                if (!dbParameters.Exists(x => x.Name.Equals(additionalDbParameter.Name)))
                    dbParameters.Add(additionalDbParameter);
            }

            // The condition text is concatenated after the base statement. A null
            // additionalConditionStatement leaves just the base statement, and any placeholder it
            // contains must match a parameter in dbParameters.
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertProductTmpMonitoringRowsFromMonitoringAnsOutInitProductsStatement + additionalConditionStatement
                , cacheCommand: true, parameters: dbParameters.ToArray()
                );


        }
        #endregion
    }
}
