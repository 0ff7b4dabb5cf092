/*
 * Keeps one monitoring answer's working copy in temporary database tables keyed by its
 * TemporaryAnswerInternalId GUID, and gives the answer read, write and recalculation access to
 * those rows. The constructor picks how to fill the tables from the answer's kind and state.
 * InitTemporaryTable and InitReadOnlyTemporaryTable each clear the GUID's rows and rebuild them
 * inside one transaction; the editable build ends by recalculating share of shelf. Most other
 * members forward to the shared MonitoringAnswerTemporaryStorage, adding the answer's GUID and
 * monitoring id as keys. A few queries run here directly: last answers, marked actions,
 * listed-product assortment status, and the scene and digitally-processed writes made by
 * SaveDigitalData.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.StoreRatings;

#endregion

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Each instance is bound to a single answer: both readonly fields are set once in the
    /// constructor, so a different answer needs a new proxy. Every forwarding call reads the
    /// answer's TemporaryAnswerInternalId at call time rather than keeping its own copy.
    /// </summary>
    internal class HistoricalMonitoringAnswerStorageProxy
    {
        /// <summary>
        /// Returns at most one row holding the newest, second and third answers, each with its
        /// date, stored for this user, customer, product, monitoring and question. The inner join
        /// to MonitoringDefRow selects none of its columns; it only drops last-answer rows that
        /// have no matching definition row. GetLastDbAnswersFollowUser unpacks the three slots.
        /// </summary>
        private const string MonitoringLastAnswersFollowUserStatement =
        #region MonitoringLastAnswersFollowUserStatement
 @"
         select MonitoringLastAnswer.MLA_LastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_LastAnswer as LastAnswer,
                MonitoringLastAnswer.MLA_2ndLastAnswerDate as LastAnswerDate2,
                MonitoringLastAnswer.MLA_2ndLastAnswer as LastAnswer2,
                MonitoringLastAnswer.MLA_3rdLastAnswerDate as LastAnswerDate3,
                MonitoringLastAnswer.MLA_3rdLastAnswer as LastAnswer3
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.USR_ID = @userId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId limit 1";
        #endregion

        /// <summary>
        /// Unlike the user statement, this one has no USR_ID filter, so slots from every user's row
        /// for this customer, product and question are pooled. Each of the three unioned selects
        /// turns one slot into a separate row and drops it when its date is null. Ordering by date
        /// descending with limit 3 keeps the newest three overall. Example: two users with three
        /// filled slots each give six rows, and only the three most recent survive.
        /// </summary>
        private const string MonitoringLastAnswersFollowCustomerStatement =
        #region MonitoringLastAnswersFollowCustomerStatement
 @"
         select MonitoringLastAnswer.MLA_LastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_LastAnswer as LastAnswer
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId
            and MonitoringLastAnswer.MLA_LastAnswerDate is not null
          union all
         select MonitoringLastAnswer.MLA_2ndLastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_2ndLastAnswer as LastAnswer
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId
            and MonitoringLastAnswer.MLA_2ndLastAnswerDate is not null
          union all
         select MonitoringLastAnswer.MLA_3rdLastAnswerDate as LastAnswerDate,
                MonitoringLastAnswer.MLA_3rdLastAnswer as LastAnswer
           from MonitoringLastAnswer 
                join MonitoringDefRow
                  on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                      and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
          where MonitoringLastAnswer.MTD_ID = @mtdId
            and MonitoringLastAnswer.MTDR_ID = @mtdrId
            and MonitoringLastAnswer.CUS_ID = @customerId
            and MonitoringLastAnswer.PRD_ID = @prdId
            and MonitoringLastAnswer.MLA_3rdLastAnswerDate is not null
       order by LastAnswerDate DESC
          limit 3";
        #endregion
        /// <summary>
        /// Sets the digitally processed flag on one saved answer row in MonitoringAns, selected by
        /// its MTA_ID.
        /// </summary>
        private const string UpdateDigitallyProcessedStatement =
        #region UpdateDigitallyProcessedStatement
 @"
         update MonitoringAns
            set MTA_DigitallyProcessed = @digitalProcessed
          where MTA_ID = @mtaId";
        #endregion

        /// <summary>
        /// Removes every scene row of a saved answer. SaveDigitalData runs this before reinserting
        /// the current scenes, so afterwards the table holds exactly the scenes of the collection
        /// it was given.
        /// </summary>
        private const string DeleteMonitoringScenesStatement =
        #region DeleteMonitoringScenesStatement
 @"
         delete from MonitoringAnsScenes
          where MonitoringAnsScenes.MTA_ID = @mtaId";
        #endregion

        /// <summary>
        /// Adds one scene row linking the saved answer to a scene and its scene type, together with
        /// the heat map and stitched photo URLs.
        /// </summary>
        private const string InsertMonitoringSceneStatement =
        #region InsertMonitoringSceneStatement
 @"
         insert into MonitoringAnsScenes (
            MTA_ID,
            SCT_ID,
            SC_ID,
            MTASC_HeatMapURL,
            MTASC_StitchedPhotoURL)
         values (
            @mtaId,
            @sctId,
            @scId,
            @heatMapURL,
            @stitchedPhotoURL)";
        #endregion
        private const string TemporaryMonitoringAvailableProductsStatement =
        #region TemporaryMonitoringAvailableProductsStatement
 @"
         select 1 
           from TemporaryMonitoringAvailableProducts
          where TemporaryMonitoringAvailableProducts.GuID = @guId
            and TemporaryMonitoringAvailableProducts.ProductID = @productInternalId";

        #endregion

        /// <summary>
        /// Reads the NewInListing flag for one customer, product and sales team.
        /// GetProductAssortmentStatus treats a missing row differently from a present one, so
        /// whether a row exists matters as much as its value.
        /// </summary>
        private const string ProductAssortmentStatusStatement =
        #region ProductAssortmentStatusStatement

 @"
         select ListedProducts.NewInListing 
           from ListedProducts
          where ListedProducts.CustomerId = @customerInternalId
            and ListedProducts.ProductId = @productInternalId
            and ListedProducts.SalesTeamId = @salesTeamInternalId";

        #endregion

        /// <summary>
        /// Created in the constructor from the hierarchy type and the answer passed through an
        /// as-cast. An answer that is not an EditableMonitoringAnswer therefore reaches the storage
        /// as null. Nearly every method here forwards to this object.
        /// </summary>
        internal readonly MonitoringAnswerTemporaryStorage MonitoringAnswerTemporaryStorage;
        /// <summary>
        /// Supplies the keys for every call. TemporaryAnswerInternalId scopes every temporary row
        /// and MonitoringId names the monitoring. MonitoringAnswerInternalId, when it has a value,
        /// points at the saved answer whose rows are copied in or written to.
        /// </summary>
        internal readonly IMonitoringAnswerInternal MonitoringAnswer;
        /// <summary>
        /// Decides whether codelist share of shelf is recalculated at all. Through the switch in
        /// UpdateRecalculateCodelistShareOfShelf(Product), it also picks which of the product's
        /// twelve codelist values is used.
        /// </summary>
        readonly MonitoringDefaultHierarchyType _monitoringDefaultHierarchyType;

        internal HistoricalMonitoringAnswerStorageProxy(IMonitoringAnswerInternal monitoringAnswer, MonitoringDefaultHierarchyType monitoringDefaultHierarchyType)
        {
            // The answer field and the storage must both be set before either Init call below,
            // because those methods reach them only through the fields.
            this.MonitoringAnswer = monitoringAnswer;
            this._monitoringDefaultHierarchyType = monitoringDefaultHierarchyType;
            this.MonitoringAnswerTemporaryStorage = new MonitoringAnswerTemporaryStorage(this._monitoringDefaultHierarchyType, monitoringAnswer as EditableMonitoringAnswer);

            // There are three cases. A historical answer opened for editing gets a full temporary
            // build, and a historical answer viewed read-only gets only its saved rows copied. An
            // editable answer gets a full build unless it was created from temporary data, in
            // which case nothing is built here.
            if (this.MonitoringAnswer is HistoricalMonitoringAnswer)
            {
                if (this.MonitoringAnswer.IsOpenEdit)
                {
                    this.InitTemporaryTable(false);
                }
                else
                {
                    this.InitReadOnlyTemporaryTable();
                }
            }
            else if (!((EditableMonitoringAnswer)this.MonitoringAnswer).IsCreatedFromTemporary)
            {
                this.InitTemporaryTable(false);
            }
        }

        /// <summary>
        /// Recomputes automatic answers for all product rows, then for all category rows, and only
        /// then recalculates share of shelf. MonitoringAnswerInternalId is passed on even when it
        /// has no value.
        /// </summary>
        internal void ReloadAutomaticAnswers()
        {
            this.MonitoringAnswerTemporaryStorage.ReloadAllTemporaryProductRowAutomaticAnswers(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, MonitoringAnswer.MonitoringAnswerInternalId);
            this.MonitoringAnswerTemporaryStorage.ReloadAllTemporaryProductCategoryRowAutomaticAnswers(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, MonitoringAnswer.MonitoringAnswerInternalId);
            this.ReloadShareOfShelf();
        }

        /// <summary>
        /// Does nothing for an answer that is not an EditableMonitoringAnswer. Otherwise it loads
        /// the answer's category and brand collections, plus the codelist items when the hierarchy
        /// is a codelist, and recalculates each node. Category and brand items are walked down
        /// through their children; codelist items are not.
        /// </summary>
        private void ReloadShareOfShelf()
        {
            var editableMonitoringAnswer = this.MonitoringAnswer as EditableMonitoringAnswer;
            if (editableMonitoringAnswer != null)
            {
                // The collection is built with true and then loaded explicitly. Each loaded item
                // becomes a starting point of the downward walk below.
                var monitoringProductCategories = new EditableMonitoringProductCategoryCollection(editableMonitoringAnswer, true);
                monitoringProductCategories.LoadItems();

                foreach (EditableMonitoringProductCategory monitoringProductCategory in monitoringProductCategories)
                {
                    this.UpdateRecalculateCategoryShareOfShelfAllChildrens(monitoringProductCategory);
                }

                var monitoringProductBrands = new EditableMonitoringProductBrandCollection(editableMonitoringAnswer, true);
                monitoringProductBrands.LoadItems();

                foreach (EditableMonitoringProductBrand monitoringProductBrand in monitoringProductBrands)
                {
                    this.UpdateRecalculateBrandShareOfShelfAllChildrens(monitoringProductBrand);
                }

                // Codelist share of shelf is only recalculated when the monitoring's default
                // hierarchy is one of the codelists. ToCodelistItemId picks which codelist's items
                // are loaded.
                if (this._monitoringDefaultHierarchyType.IsCodelist())
                {
                    CodelistItemId codelistItemId = _monitoringDefaultHierarchyType.ToCodelistItemId();
                    var monitoringProductCodelists = new EditableMonitoringProductCodelistCollection(editableMonitoringAnswer, (int)codelistItemId);
                    monitoringProductCodelists.LoadItems();

                    foreach (EditableMonitoringProductCodelist monitoringProductCodelist in monitoringProductCodelists)
                    {
                        this.UpdateRecalculateCodelistShareOfShelfAllChildrens(monitoringProductCodelist);
                    }
                }
            }
        }

        /// <summary>
        /// Updates this node before loading its children, so the walk is top-down and depth-first.
        /// False is passed for ancestors because the walk already reaches every node below the
        /// starting item; with true, each node would also redo its whole parent chain.
        /// </summary>
        private void UpdateRecalculateCategoryShareOfShelfAllChildrens(EditableMonitoringProductCategory editableMonitoringProductCategory)
        {
            UpdateRecalculateCategoryShareOfShelf(editableMonitoringProductCategory, false);

            var eMonitoringProductCategories = editableMonitoringProductCategory.MonitoringProductCategoryChildren;
            eMonitoringProductCategories.LoadItems();

            foreach (EditableMonitoringProductCategory eMonitoringProductCategory in eMonitoringProductCategories)
            {
                this.UpdateRecalculateCategoryShareOfShelfAllChildrens(eMonitoringProductCategory);
            }
        }


        /// <summary>
        /// Same top-down walk as for categories, using MonitoringProductBrandChildren. A brand with
        /// no children ends the recursion after its own update.
        /// </summary>
        private void UpdateRecalculateBrandShareOfShelfAllChildrens(EditableMonitoringProductBrand editableMonitoringProductBrand)
        {
            UpdateRecalculateBrandShareOfShelf(editableMonitoringProductBrand, false);

            var eMonitoringProductBrands = editableMonitoringProductBrand.MonitoringProductBrandChildren;
            eMonitoringProductBrands.LoadItems();

            foreach (EditableMonitoringProductBrand eMonitoringProductBrand in eMonitoringProductBrands)
            {
                this.UpdateRecalculateBrandShareOfShelfAllChildrens(eMonitoringProductBrand);
            }
        }

        /// <summary>
        /// Only the item itself is recalculated; no children are loaded for codelist items.
        /// </summary>
        private void UpdateRecalculateCodelistShareOfShelfAllChildrens(EditableMonitoringProductCodelist editableMonitoringProductCodelist)
        {
            UpdateRecalculateCodelistShareOfShelf(editableMonitoringProductCodelist);
        }

        /// <summary>
        /// Adds a temporary row for one product and question, built from the whole answer object,
        /// and returns the storage's bool unchanged.
        /// </summary>
        internal bool InsertAnswer(int productId, MonitoringQuestion question)
        {
            return this.MonitoringAnswerTemporaryStorage.InsertSingleTemporaryProductRow(this.MonitoringAnswer, productId, question);
        }

        /// <summary>
        /// Removes the row for one product and question under this answer's GUID and returns the
        /// storage's bool unchanged.
        /// </summary>
        internal bool RemoveAnswer(int productId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.RemoveAnswerRow(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId);
        }

        internal void RecalculateQuestion(int productId, MonitoringQuestion question)
        {
            this.MonitoringAnswerTemporaryStorage.RecalculateQuestion(question, this.MonitoringAnswer, productId);
        }

        /// <summary>
        /// Writes digital results into the saved answer: automatic answer rows from the temporary
        /// GUID, the scene rows, the digitally processed flag and, for a closed activity,
        /// in-progress store ratings. Everything runs inside one ExecuteWithinTransaction call.
        /// When the answer has no MonitoringAnswerInternalId yet, the transaction body does
        /// nothing.
        /// </summary>
        internal void SaveDigitalData(MonitoringSceneCollection monitoringSceneCollection, CustomerActivity customerActivity)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                if (this.MonitoringAnswer.MonitoringAnswerInternalId.HasValue)
                {
                    this.MonitoringAnswerTemporaryStorage.SaveAutomaticAnswerRows(this.MonitoringAnswer.MonitoringAnswerInternalId.Value, this.MonitoringAnswer.TemporaryAnswerInternalId);

                    // The collection is forced to load and is copied into a list before any scene
                    // row is deleted, so its contents are fixed before the table changes.
                    if (!monitoringSceneCollection.IsLoaded)
                    {
                        monitoringSceneCollection.LoadItems();
                    }

                    List<MonitoringScene> monitoringSceneList = monitoringSceneCollection.ToList();
                    // Delete-then-insert replaces the answer's scenes wholesale. A scene no longer
                    // in the collection disappears from the table, and saving the same collection
                    // again adds no extra rows.
                    this.DeleteMonitoringScenes();

                    foreach (MonitoringScene monitoringScene in monitoringSceneList)
                    {
                        this.InsertMonitoringScene(monitoringScene);
                    }

                    this.UpdateDigitallyProcessed(this.MonitoringAnswer.MonitoringAnswerInternalId.Value, true);

                    // Store ratings are written only for a closed activity. One in-progress rating
                    // is saved for each sales team the filter finds, and none when it finds no
                    // team.
                    if (customerActivity.Status.Equals(ActivityStatus.Closed))
                    {
                        SalesTeamCollection userSalesTeamCollection = new SalesTeamCollection();
                        SalesTeamCollectionFilterBuilder userSalesTeamCollectionFilterBuilder = new SalesTeamCollectionFilterBuilder();
                        // The filter matches sales teams for the activity's user combined with the
                        // answer's customer.
                        userSalesTeamCollectionFilterBuilder.FilterSalesTeamForUserAndCustomer(customerActivity.User, this.MonitoringAnswer.Customer);
                        userSalesTeamCollection.LoadItems(userSalesTeamCollectionFilterBuilder);

                        foreach (SalesTeam salesTeam in userSalesTeamCollection)
                        {
                            // Each rating gets the activity's internal id, its user, the answer's
                            // customer and the sales team, with null as the last argument.
                            StoreRating storeRating = new StoreRating(customerActivity.GetActivityInternalId(), customerActivity.User, this.MonitoringAnswer.Customer, salesTeam, null);
                            storeRating.SaveInProgressStoreRating();
                        }
                    }
                }
            });
        }

        internal string GetAnswerFromDb(int productId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId);
        }

        internal string GetAnswerOrAutomaticAnswerFromDb(int productId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetAnswerOrAutomaticAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId);
        }

        internal bool GetMarkedActionColumnValueFromDb(int productId, int questionInternalId)
        {
            // The storage returns a nullable bool. A null result reads as not marked.
            return this.MonitoringAnswerTemporaryStorage.GetMarkedActionColumnValueFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId) ?? false;
        }

        internal FacingOrientations GetSavedFacingOrientations(int productId, int questionId)
        {
            // The stored text is wrapped in FacingOrientations. UpdateSavedFacingOrientations
            // writes it back through ToDbString, so the two must agree on that string form.
            return new FacingOrientations(this.MonitoringAnswerTemporaryStorage.GetFacingOrientationsFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionId));
        }

        internal void UpdateSavedFacingOrientations(int productId, int questionId, FacingOrientations orientations)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateFacingOrientationsInTmpDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionId, orientations.ToDbString());
        }

        internal string GetAutomaticAnswerFromDb(int productId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetAutomaticAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId);
        }

        internal void UpdateAutomaticAnswer(int productId, int questionInternalId, string automaticAnswer)
        {
            // Automatic product answers are updated with MonitoringId added to the keys, unlike
            // the product getters above.
            this.MonitoringAnswerTemporaryStorage.UpdateAutomaticAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, productId, questionInternalId, automaticAnswer);
        }

        internal int? GetUserActionFromDb(int productId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetUserActionFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productId, questionInternalId);
        }

        internal string GetProductCategoryAnswerFromDb(int productCatId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCategoryAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productCatId, questionInternalId);
        }

        internal string GetProductCategoryAutomaticAnswerFromDb(int productCatId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCategoryAutomaticAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productCatId, questionInternalId);
        }

        internal int? GetProductCategoryUserActionFromDb(int productCatId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCategoryUserActionFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productCatId, questionInternalId);
        }

        internal void UpdateProductCategoryAnswer(int productCatId, int questionInternalId, string answer)
        {
            // Category answer updates pass MonitoringId along with the keys, while the category
            // automatic-answer update below does not.
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductCategoryRowAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, productCatId, this.MonitoringAnswer.MonitoringId, questionInternalId, answer);
        }

        internal void UpdateProductCategoryAutomaticAnswer (int productCatId, int questionInternalId, string automaticAnswer)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductCategoryRowAutomaticAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, productCatId, questionInternalId, automaticAnswer);
        }

        internal string GetProductBrandAnswerFromDb(int productBrandId, int productBrandHierarchyId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductBrandAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productBrandId, productBrandHierarchyId, questionInternalId);
        }

        internal string GetProductBrandAutomaticAnswerFromDb(int productBrandId, int productBrandHierarchyId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductBrandAutomaticAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, productBrandId, productBrandHierarchyId, questionInternalId);
        }

        internal void UpdateProductBrandAnswer(int productBrandId, int productBrandHierarchyId, int questionInternalId, string answer)
        {
            // Brand rows are identified by both the brand id and the brand hierarchy id; both must
            // match what the getters above are given.
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductBrandRowAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, productBrandId, productBrandHierarchyId, this.MonitoringAnswer.MonitoringId, questionInternalId, answer);
        }

        internal void UpdateProductBrandAutomaticAnswer (int productBrandId, int productBrandHierarchyId, int questionInternalId, string automaticAnswer)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductBrandRowAutomaticAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, productBrandId, productBrandHierarchyId, questionInternalId, automaticAnswer);
        }

        internal string GetProductCodelistAnswerFromDb(int codelistInternalId, int codelistItemInternalId, int questionInternalId)
        {
            // Codelist answers and automatic answers share one storage getter. Its final flag
            // selects which one: false here, true in the automatic variant below.
            return this.MonitoringAnswerTemporaryStorage.GetProductCodelistAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, codelistInternalId, codelistItemInternalId, questionInternalId, false);
        }

        internal string GetProductCodelistAutomaticAnswerFromDb(int codelistInternalId, int codelistItemInternalId, int questionInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCodelistAnswerFromDb(this.MonitoringAnswer.TemporaryAnswerInternalId, codelistInternalId, codelistItemInternalId, questionInternalId, true);
        }

        internal void UpdateProductCodelistAnswer(int codelistInternalId, int codelistItemInternalId, int questionInternalId, string answer)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductCodelistRowAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, codelistInternalId, codelistItemInternalId, this.MonitoringAnswer.MonitoringId, questionInternalId, answer);
        }

        internal void UpdateProductCodelistAutomaticAnswer(int codelistInternalId, int codelistItemInternalId, int questionInternalId, string automaticAnswer)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringProductCodelistRowAutomaticAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, codelistInternalId, codelistItemInternalId, questionInternalId, automaticAnswer);
        }

        /// <summary>
        /// Facing-based user actions are always recalculated. The linear space answer derived from
        /// facings is skipped when the change comes from digital merchandising.
        /// </summary>
        internal void UpdateRecalculateProduct(int productId, FacingsMonitoringQuestion question, bool fromDigitalMerchandising)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateRecalculateUserActionsProductRowFacings(this.MonitoringAnswer.TemporaryAnswerInternalId, question, productId);

            if (!fromDigitalMerchandising)
            {
                this.MonitoringAnswerTemporaryStorage.UpdateRecalculateLinearSpaceAnswerOnProduct(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, question.MonitoringQuestionInternalId, productId);
            }
        }

        /// <summary>
        /// Does nothing when the monitoring definition has no share-of-shelf calculation question.
        /// The question's data type picks the source: Facings passes true, any other type passes
        /// false.
        /// </summary>
        internal void UpdateRecalculateCategoryShareOfShelf(ProductCategory category, bool calculateAncestors)
        {
            var question = this.MonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestion();
            if (question != null)
            {
                UpdateRecalculateCategoryShareOfShelf(category, question, question.DataType == MonitoringQuestionDataType.Facings, calculateAncestors);
            }
        }

        /// <summary>
        /// Same guard and Facings test as the category variant, applied to a brand and, when asked,
        /// to its SuperId chain.
        /// </summary>
        internal void UpdateRecalculateBrandShareOfShelf(ProductBrand brand, bool calculateAncestors)
        {
            var question = this.MonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestion();
            if (question != null)
            {
                UpdateRecalculateBrandShareOfShelf(brand, question, question.DataType == MonitoringQuestionDataType.Facings, calculateAncestors);
            }
        }

        /// <summary>
        /// Codelist items are recalculated without any ancestor flag, since no parent walk exists
        /// for them.
        /// </summary>
        internal void UpdateRecalculateCodelistShareOfShelf(CodelistItem codelistItem)
        {
            var question = this.MonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestion();
            if (question != null)
            {
                UpdateRecalculateCodelistShareOfShelf(codelistItem, question, question.DataType == MonitoringQuestionDataType.Facings);
            }
        }

        /// <summary>
        /// Maps the default hierarchy types Codelist1 to Codelist12 onto the product's matching
        /// codelist value. Any other hierarchy type, or a product with no value for that codelist,
        /// leaves codelistItem null and nothing is recalculated. Example: with Codelist3,
        /// product.Codelist3Value is used.
        /// </summary>
        internal void UpdateRecalculateCodelistShareOfShelf(Product product)
        {
            CodelistItem codelistItem = null;
            switch (this._monitoringDefaultHierarchyType)
            {
                case MonitoringDefaultHierarchyType.Codelist1:
                    codelistItem = product.Codelist1Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist2:
                    codelistItem = product.Codelist2Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist3:
                    codelistItem = product.Codelist3Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist4:
                    codelistItem = product.Codelist4Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist5:
                    codelistItem = product.Codelist5Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist6:
                    codelistItem = product.Codelist6Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist7:
                    codelistItem = product.Codelist7Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist8:
                    codelistItem = product.Codelist8Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist9:
                    codelistItem = product.Codelist9Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist10:
                    codelistItem = product.Codelist10Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist11:
                    codelistItem = product.Codelist11Value;
                    break;
                case MonitoringDefaultHierarchyType.Codelist12:
                    codelistItem = product.Codelist12Value;
                    break;
            }

            if (codelistItem != null)
            {
                // The definition is only asked for its share-of-shelf question once a codelist
                // item has been found.
                var question = this.MonitoringAnswer.MonitoringDefinition.GetShareOfShelfCalculationQuestion();
                if (question != null)
                {
                    UpdateRecalculateCodelistShareOfShelf(codelistItem, question, question.DataType == MonitoringQuestionDataType.Facings);
                }
            }
        }

        /// <summary>
        /// Distribution and out-of-stock changes share the answer recalculation for the product's
        /// category rows but use separate user-action recalculations.
        /// </summary>
        internal void UpdateRecalculateProductCategory(int productInternalId, DistributionMonitoringQuestion question)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateRecalculateAnswersProductCategoryRowDistributionOrOutOfStock(MonitoringAnswer.TemporaryAnswerInternalId, question.MonitoringQuestionInternalId, productInternalId);
            this.MonitoringAnswerTemporaryStorage.UpdateRecalculateUserActionsProductCategoryRowDistribution(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, question, productInternalId);
        }

        /// <summary>
        /// Out-of-stock counterpart of the overload above; the same answer recalculation runs
        /// first, then the out-of-stock user actions.
        /// </summary>
        internal void UpdateRecalculateProductCategory(int productInternalId, OutOfStockMonitoringQuestion question)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateRecalculateAnswersProductCategoryRowDistributionOrOutOfStock(MonitoringAnswer.TemporaryAnswerInternalId, question.MonitoringQuestionInternalId, productInternalId);
            this.MonitoringAnswerTemporaryStorage.UpdateRecalculateUserActionsProductCategoryRowOutOfStock(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId, question, productInternalId);
        }

        /// <summary>
        /// Returns true when the product is among the available products of this temporary GUID and
        /// a matching action is marked for it. The action must be a TemporaryMonitoringActions row
        /// of the same GUID and product, with Marked = 1. Its ActionID must be a definition row of
        /// this monitoring with answer type Action and init type equal to actionColumnType. One
        /// matching row is enough.
        /// </summary>
        public bool IsActionMarked(HistoricalMonitoringProduct product, ActionColumnType actionColumnType)
        {
            bool isMarked;

            using (DbDataReaderRow dbDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
            #region TemporaryMonitoringSharesOfShelfTargetStatement
 @"
         select 1 
           from TemporaryMonitoringAvailableProducts
          where TemporaryMonitoringAvailableProducts.GuID = @guId
            and TemporaryMonitoringAvailableProducts.ProductID = @productInternalId and exists 
         (select 1
            from TemporaryMonitoringAnswer 
                 join MonitoringDefRow
                   on MonitoringDefRow.MTD_ID = TemporaryMonitoringAnswer.MonitoringID
                  and MonitoringDefRow.MTDR_AnsType = @ansType
                  and MonitoringDefRow.MTDR_InitType = @actionColumnType
                 join TemporaryMonitoringActions
                   on TemporaryMonitoringActions.GuID = TemporaryMonitoringAvailableProducts.GuID
                  and TemporaryMonitoringActions.ProductID = TemporaryMonitoringAvailableProducts.ProductID
                  and TemporaryMonitoringActions.ActionID = MonitoringDefRow.MTDR_ID
                  and TemporaryMonitoringActions.Marked = 1
           where TemporaryMonitoringAnswer.GuID = TemporaryMonitoringAvailableProducts.GuID) "
            #endregion
            , true
            , new DbGuidParameter("@guId", this.MonitoringAnswer.TemporaryAnswerInternalId)
            , new DbIntParameter("productInternalId", product.ProductInternalId)
            , new DbIntParameter("ansType", (int)MonitoringQuestionType.Action)
            , new DbIntParameter("actionColumnType", (int)actionColumnType)))
            {
                // ExecuteQueryTopOne gives null when nothing matches. The row is disposed by the
                // using block, so only its presence is kept.
                isMarked = dbDataReaderRow != null;
            }

            return isMarked;
        }

        /// <summary>
        /// The target getters pass the temporary GUID. Only the facings one also needs MonitoringId
        /// and takes a product instead of a category.
        /// </summary>
        internal FacingsMonitoringTarget GetFacingsMonitoringTarget(HistoricalMonitoringProduct product, FacingsMonitoringQuestion question)
        {
            return this.MonitoringAnswerTemporaryStorage.GetFacingsMonitoringTarget(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, question, product);
        }

        internal OutOfStockMonitoringTarget GetOutOfStockMonitoringTarget(ProductCategory productCategory, OutOfStockMonitoringQuestion question)
        {
            return this.MonitoringAnswerTemporaryStorage.GetOutOfStockMonitoringTarget(this.MonitoringAnswer.TemporaryAnswerInternalId, question, productCategory);
        }

        internal DistributionMonitoringTarget GetDistributionMonitoringTarget(ProductCategory productCategory, DistributionMonitoringQuestion question)
        {
            return this.MonitoringAnswerTemporaryStorage.GetDistributionMonitoringTarget(this.MonitoringAnswer.TemporaryAnswerInternalId, question, productCategory);
        }

        internal ShareOfShelfMonitoringTarget GetShareOfShelfMonitoringTarget(ProductCategory productCategory, ShareOfShelfMonitoringCategoryQuestion question)
        {
            return this.MonitoringAnswerTemporaryStorage.GetShareOfShelfMonitoringTarget(this.MonitoringAnswer.TemporaryAnswerInternalId, question, productCategory);
        }
        
        /// <summary>
        /// Any LastAnswerFollow value other than User and Customer falls through the switch and
        /// returns the empty sequence.
        /// </summary>
        internal IEnumerable<Tuple<DateTime, string>> GetLastDbAnswers(int productInternalId, int? questionInternalId, string numberLastAnswers)
        {
            IEnumerable<Tuple<DateTime, string>> result = Enumerable.Empty<Tuple<DateTime, string>>();
            switch(Configuration.LastAnswerFollow)
            {
                case Configurations.LastAnswerFollow.User:
                    result = GetLastDbAnswersFollowUser(productInternalId, questionInternalId, numberLastAnswers);
                    break;
                case Configurations.LastAnswerFollow.Customer:
                    result = GetLastDbAnswersFollowCustomer(productInternalId, questionInternalId, numberLastAnswers);
                    break;
            }

            return result;
        }
        
        /// <summary>
        /// Reads the single row of the user statement and returns its slots newest first. It stops
        /// at the first empty slot or at the requested count, and returns an empty list when no row
        /// matches.
        /// </summary>
        internal IEnumerable<Tuple<DateTime, string>> GetLastDbAnswersFollowUser(int productInternalId, int? questionInternalId, string numberLastAnswers)
        {
           List<Tuple<DateTime, string>> lastAnswers = new List<Tuple<DateTime, string>>();

           // Every key but product and question comes from the answer. The nullable
           // questionInternalId is passed on as it is.
           using (DbDataReaderRow dbDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(MonitoringLastAnswersFollowUserStatement
                , true
                , new DbIntParameter("@mtdId", this.MonitoringAnswer.MonitoringId)
                , new DbIntParameter("@mtdrId", questionInternalId)
                , new DbIntParameter("@userId", this.MonitoringAnswer.UserId)
                , new DbIntParameter("@customerId", this.MonitoringAnswer.Customer.CustomerInternalId)
                , new DbIntParameter("@prdId", productInternalId)))
            {
                if (dbDataReaderRow != null)
                {
                    var answerDate = dbDataReaderRow.GetDateTimeValue("LastAnswerDate");
                    var answerDate2 = dbDataReaderRow.GetDateTimeValue("LastAnswerDate2");
                    var answerDate3 = dbDataReaderRow.GetDateTimeValue("LastAnswerDate3");

                    int numberOfAnswersToProcess;
                    // numberLastAnswers falls back to 1 only when it is not a valid integer, such
                    // as null, empty or text. A parsed 0 or negative value returns nothing, and
                    // values above 3 act as 3 because there are only three slots. Example: "2"
                    // with all three dates present yields the first two pairs.
                    numberOfAnswersToProcess = int.TryParse(numberLastAnswers, out numberOfAnswersToProcess) ? numberOfAnswersToProcess : 1;

                    // The checks are nested, so a later slot is read only after the earlier one
                    // was added. A null first date returns an empty list even if the second date
                    // is set.
                    if (answerDate != null && numberOfAnswersToProcess >= 1)
                    {
                        var lastAnswer = new Tuple<DateTime, string>(answerDate.Value, dbDataReaderRow.GetStringValue("LastAnswer", true));
                        lastAnswers.Add(lastAnswer);

                        if (answerDate2 != null && numberOfAnswersToProcess >= 2)
                        {
                            lastAnswer = new Tuple<DateTime, string>(answerDate2.Value, dbDataReaderRow.GetStringValue("LastAnswer2", true));
                            lastAnswers.Add(lastAnswer);

                            if (answerDate3 != null && numberOfAnswersToProcess >= 3)
                            {
                                lastAnswer = new Tuple<DateTime, string>(answerDate3.Value, dbDataReaderRow.GetStringValue("LastAnswer3", true));
                                lastAnswers.Add(lastAnswer);
                            }
                        }
                    }
                }
            }

            return lastAnswers;
        }
        
        /// <summary>
        /// Pools the answers of all users for the customer. The SQL already orders them newest
        /// first and caps them at three rows.
        /// </summary>
        internal IEnumerable<Tuple<DateTime, string>> GetLastDbAnswersFollowCustomer(int productInternalId, int? questionInternalId, string numberLastAnswers)
        {
           List<Tuple<DateTime, string>> lastAnswers = new List<Tuple<DateTime, string>>();

           // ExecuteQuery returns a reader that can yield several rows, unlike the top-one call in
           // the user variant.
           using (var dataReader = DatabaseContext.Current.Database.ExecuteQuery(MonitoringLastAnswersFollowCustomerStatement
                , true
                , new DbIntParameter("@mtdId", this.MonitoringAnswer.MonitoringId)
                , new DbIntParameter("@mtdrId", questionInternalId)
                , new DbIntParameter("@customerId", this.MonitoringAnswer.Customer.CustomerInternalId)
                , new DbIntParameter("@prdId", productInternalId)))
            {
                if (dataReader != null)
                {
                    int numberOfAnswersToProcess;
                    // Same parsing rule as the user variant: unparseable text means 1, while a
                    // parsed 0 or negative number is kept as it is.
                    numberOfAnswersToProcess = int.TryParse(numberLastAnswers, out numberOfAnswersToProcess) ? numberOfAnswersToProcess : 1;

                    // Math.Min caps the count at the three rows the query can return, and LINQ
                    // Take with zero or a negative count yields nothing. Example: "5" takes
                    // min(5,3) = 3 rows, and "abc" takes 1.
                    foreach(DbDataReaderData result in dataReader.Take(Math.Min(numberOfAnswersToProcess, 3)))
                    {
                        var answerDate = result.GetDateTimeValue("LastAnswerDate");
                        // The SQL already excludes null dates; the break ends the list at the
                        // first row that has no date.
                        if (answerDate == null)
                        {
                            break;
                        }

                        lastAnswers.Add(new Tuple<DateTime, string>(answerDate.Value, result.GetStringValue("LastAnswer", true)));
                    }
                }
            }

            return lastAnswers;
        }

        /// <summary>
        /// Subtree product counts come from the temporary rows of this answer's GUID, with one
        /// overload for each hierarchy kind.
        /// </summary>
        internal int GetProductCountOfSubtree(ProductBrand productBrand)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCountOfSubtree(this.MonitoringAnswer.TemporaryAnswerInternalId, productBrand);
        }

        internal int GetProductCountOfSubtree(CodelistItem codelistItem)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCountOfSubtree(this.MonitoringAnswer.TemporaryAnswerInternalId, codelistItem);
        }

        internal int GetProductCountOfSubtree(ProductCategory productCategory)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCountOfSubtree(this.MonitoringAnswer.TemporaryAnswerInternalId, productCategory);
        }

        /// <summary>
        /// isAnswered and the question are handed to the storage together with the category to
        /// narrow the count.
        /// </summary>
        internal int GetProductCountOfSubtree(ProductCategory productCategory, bool isAnswered, MonitoringQuestion monitoringQuestion)
        {
            return this.MonitoringAnswerTemporaryStorage.GetProductCountOfSubtree(this.MonitoringAnswer.TemporaryAnswerInternalId, productCategory, isAnswered, monitoringQuestion);
        }

        /// <summary>
        /// The sums are nullable, and the storage result, including null, is returned as it is.
        /// </summary>
        internal int? GetBoolAnswerSum(ProductCategory productCategory, MonitoringQuestion monitoringQuestion, PreferedMonitoringAnswerType preferedMonitoringAnswerType, bool answer)
        {
            return this.MonitoringAnswerTemporaryStorage.GetBoolAnswerSum(this.MonitoringAnswer.TemporaryAnswerInternalId, productCategory, monitoringQuestion, preferedMonitoringAnswerType, answer);
        }

        internal int? GetIntAnswerSum(ProductCategory productCategory, MonitoringQuestion monitoringQuestion, PreferedMonitoringAnswerType preferedMonitoringAnswerType)
        {
            return this.MonitoringAnswerTemporaryStorage.GetIntAnswerSum(this.MonitoringAnswer.TemporaryAnswerInternalId, productCategory, monitoringQuestion, preferedMonitoringAnswerType);
        }

        /// <summary>
        /// Adds the product first, then its category, brand and classification rows. These calls
        /// are scoped to this one product id, where InitTemporaryTable passes null for the same
        /// calls. The brand and classification inserts also take the answer's Flags.
        /// </summary>
        internal void InsertProduct(int productInternalId)
        {
            this.MonitoringAnswerTemporaryStorage.InsertProduct(this.MonitoringAnswer, productInternalId);
            this.MonitoringAnswerTemporaryStorage.InsertTemporaryAnswerCategoryRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.UserId, this.MonitoringAnswer.Customer.CustomerInternalId, productInternalId);
            this.MonitoringAnswerTemporaryStorage.InsertTemporaryAnswerBrandRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.UserId, this.MonitoringAnswer.Customer.CustomerInternalId, productInternalId, this.MonitoringAnswer.Flags);
            this.MonitoringAnswerTemporaryStorage.InsertTemporaryAnswerClassificationRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.UserId, this.MonitoringAnswer.Customer.CustomerInternalId, productInternalId, this.MonitoringAnswer.Flags);
        }

        /// <summary>
        /// Only the storage's RemoveProduct is called. Unlike InsertProduct, no separate category,
        /// brand or classification call is made here.
        /// </summary>
        internal void RemoveProduct(int productInternalId)
        {
            this.MonitoringAnswerTemporaryStorage.RemoveProduct(this.MonitoringAnswer.TemporaryAnswerInternalId, productInternalId);
        }

        /// <summary>
        /// productInternalIds defaults to null and is handed on unchanged. The definition id comes
        /// from the answer's MonitoringDefinition.
        /// </summary>
        internal List<int> GetQuestionIsAvailableForMonitoringProducts(int questionInternalId, string questionCondition, IEnumerable<int> productInternalIds = null)
        {
            return this.MonitoringAnswerTemporaryStorage.GetQuestionIsAvailableForMonitoringProducts(this.MonitoringAnswer.TemporaryAnswerInternalId, questionInternalId, questionCondition, this.MonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId, productInternalIds);
        }

        internal bool GetQuestionIsAvailableForMonitoringProduct(int questionInternalId, string questionCondition, int productInternalId)
        {
            return this.MonitoringAnswerTemporaryStorage.GetQuestionIsAvailableForMonitoringProduct(this.MonitoringAnswer.TemporaryAnswerInternalId, productInternalId, questionInternalId, questionCondition, this.MonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId);
        }

        internal bool GetQuestionIsAvailableForBulkAnswer(int questionInternalId, string questionCondition)
        {
            return this.MonitoringAnswerTemporaryStorage.GetQuestionIsAvailableForBulkAnswer(this.MonitoringAnswer.TemporaryAnswerInternalId, questionInternalId, questionCondition, this.MonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId);
        }

        /// <summary>
        /// Only the listed-product init types, under one of the three hierarchy assortment modes,
        /// give a status; otherwise it is None. Listed products are refreshed first. A product
        /// missing from the listing for this customer and sales team counts as Removed.
        /// NewInListing true counts as Added; false or null counts as None.
        /// </summary>
        internal MonitoringProductAssortmentStatus GetProductAssortmentStatus(int productInternalId)
        {
            // Starts as None, which is returned unchanged when the assortment mode or the init
            // product type doesn't qualify.
            MonitoringProductAssortmentStatus productAssortmentStatus = MonitoringProductAssortmentStatus.None;

            // The init product type is taken from the answer's monitoring definition through the
            // storage, before the mode check.
            MonitoringInitProductType monitoringInitProductType = this.MonitoringAnswerTemporaryStorage.GetMonitoringInitProductType(this.MonitoringAnswer.MonitoringDefinition);

            if (Configuration.AssortmentMode == AssortmentMode.BrandHierarchy || Configuration.AssortmentMode == AssortmentMode.AssortmentProductHierarchy || Configuration.AssortmentMode == AssortmentMode.ProductHierarchy)
            {
                if (monitoringInitProductType == MonitoringInitProductType.ListedProducts || monitoringInitProductType == MonitoringInitProductType.DigitalMerchandisingListedProducts ||
                    monitoringInitProductType == MonitoringInitProductType.GroupListedProducts || monitoringInitProductType == MonitoringInitProductType.CampaignListedProducts ||
                    monitoringInitProductType == MonitoringInitProductType.PowerListedProducts)
                {
                    this.MonitoringAnswer.SetListedProductsForMonitorings(false);

                    // The lookup uses the answer's customer, the product and the answer's
                    // MonitoringSalesTeamId. InitMonitoringTargets uses the definition's sales
                    // team instead.
                    using (DbDataReaderRow dbDataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductAssortmentStatusStatement, true
                                                             , new DbIntParameter("customerInternalId", this.MonitoringAnswer.Customer.CustomerInternalId)
                                                             , new DbIntParameter("productInternalId", productInternalId)
                                                             , new DbIntParameter("salesTeamInternalId", this.MonitoringAnswer.MonitoringSalesTeamId)))
                    {
                        if (dbDataReaderRow != null)
                        {
                            bool? newInListing = dbDataReaderRow.GetBoolValue("NewInListing");
                            productAssortmentStatus = newInListing.HasValue && newInListing.Value ? MonitoringProductAssortmentStatus.Added : MonitoringProductAssortmentStatus.None;
                        }
                        else
                        {
                            productAssortmentStatus = MonitoringProductAssortmentStatus.Removed;
                        }
                    }
                }
            }

            return productAssortmentStatus;
        }

        /// <summary>
        /// Runs the flag update for the given answer id. SaveDigitalData calls it with true after
        /// the scenes are rewritten.
        /// </summary>
        protected void UpdateDigitallyProcessed(int answerId, bool digitalProcessed)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(UpdateDigitallyProcessedStatement, true
            , new DbBoolParamter("@digitalProcessed", digitalProcessed)
            , new DbIntParameter("@mtaId", answerId));
        }

        /// <summary>
        /// Updates the category, then, when asked, climbs through Parent until it reaches a
        /// category with no parent. Every level reuses the same question and facings choice.
        /// Example: a leaf under a subcategory under a root gives three updates.
        /// </summary>
        private void UpdateRecalculateCategoryShareOfShelf(ProductCategory category, MonitoringQuestion question, bool calculatedFromFacings, bool recalculateAncestors)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringCategoryShareOfShelf(this.MonitoringAnswer.TemporaryAnswerInternalId, category, question.MonitoringQuestionInternalId, calculatedFromFacings);

            if (recalculateAncestors && category.Parent != null)
            {
                this.UpdateRecalculateCategoryShareOfShelf(category.Parent, question, calculatedFromFacings, true);
            }
        }

        /// <summary>
        /// Ancestors are found through SuperId. A new ProductBrand is built from that id for each
        /// level, and the walk stops at a brand whose SuperId has no value.
        /// </summary>
        private void UpdateRecalculateBrandShareOfShelf(ProductBrand brand, MonitoringQuestion question, bool calculatedFromFacings, bool recalculateAncestors)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringBrandShareOfShelf(this.MonitoringAnswer.TemporaryAnswerInternalId, brand, question.MonitoringQuestionInternalId, calculatedFromFacings);

            if (recalculateAncestors)
            {
                if (brand.SuperId.HasValue)
                {
                    var superBrand = new ProductBrand(brand.SuperId.Value);
                    this.UpdateRecalculateBrandShareOfShelf(superBrand, question, calculatedFromFacings, true);
                }
            }
        }

        /// <summary>
        /// Codelist items get a single update with no ancestor walk.
        /// </summary>
        private void UpdateRecalculateCodelistShareOfShelf(CodelistItem codelistItem, MonitoringQuestion question, bool calculatedFromFacings)
        {
            this.MonitoringAnswerTemporaryStorage.UpdateTemporaryMonitoringCodelistShareOfShelf(this.MonitoringAnswer.TemporaryAnswerInternalId, codelistItem, question.MonitoringQuestionInternalId, calculatedFromFacings);
        }

        /// <summary>
        /// Rebuilds the read-only view inside one transaction: every temporary table of the GUID is
        /// cleared (reInit false), then the saved answer's rows are copied in. An answer without
        /// MonitoringAnswerInternalId ends up with empty temporary tables.
        /// </summary>
        private void InitReadOnlyTemporaryTable()
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                this.DeleteTemporaryTables(false);

                if (this.MonitoringAnswer.MonitoringAnswerInternalId != null)
                {
                    this.MonitoringAnswerTemporaryStorage.InsertHistoricalMonitoringRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
                }
            });
        }

        /// <summary>
        /// Builds the editable temporary copy in one transaction. With reInit false, every
        /// temporary table is cleared, targets are set up and a saved answer's products, answers,
        /// actions, categories, brands and classifications are copied in. With reInit true, brand,
        /// classification, target and action rows are not deleted, available products are rebuilt
        /// from the temporary answer rows, and answers are reinitialized instead of copied.
        /// </summary>
        internal void InitTemporaryTable(bool reInit)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                Guid? newTemporaryAnswerInternalId = null;
                if (reInit)
                {
                    // A fresh GUID is made only on reInit. It goes, with the current
                    // TemporaryAnswerInternalId, to
                    // DeleteUpdateTemporaryMonitoringAvailableProducts, and later to
                    // DeleteTemporaryAvailableProducts. All the remaining calls keep using the
                    // answer's current GUID.
                    newTemporaryAnswerInternalId = Guid.NewGuid();
                    this.MonitoringAnswerTemporaryStorage.DeleteUpdateTemporaryMonitoringAvailableProducts(this.MonitoringAnswer.TemporaryAnswerInternalId, newTemporaryAnswerInternalId.Value);
                }

                // Clearing comes after the available-products step and before every insert below,
                // so each insert starts from empty rows of the cleared kinds.
                this.DeleteTemporaryTables(reInit);

                this.MonitoringAnswerTemporaryStorage.InsertInitProductsFromMonitoringAns(this.MonitoringAnswer);

                if (reInit)
                {
                    IEnumerable<DbParameter> parameters;
                    string condition;
                    // With ProdutsCanBeExtended set, the repository builds an extra condition and
                    // its parameters. Otherwise the condition stays empty and the parameter list
                    // stays empty.
                    bool hasDefaultFlagsCondition = this.MonitoringAnswer.Flags.IsSet(EditableMonitoringAnswer.ProdutsCanBeExtended);

                    parameters = new List<DbParameter>();
                    condition = string.Empty;
                    if (hasDefaultFlagsCondition)
                    {
                        var monitoringProductCollectionRepository = new MonitoringProductCollectionRepository();
                        condition = monitoringProductCollectionRepository.SetDefaultConditionStatement(this.MonitoringAnswer.Flags, out parameters, false);
                    }

                    // Available products under the new GUID are deleted before the next call
                    // refills available products from the temporary answer rows outside the init
                    // products.
                    this.MonitoringAnswerTemporaryStorage.DeleteTemporaryAvailableProducts(newTemporaryAnswerInternalId.Value);

                    this.MonitoringAnswerTemporaryStorage.InsertTemporaryMonitoringAvailableProductsFromTemporaryMonitoringAnswerRowsOutInitProducts(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, condition, parameters);
                }
                else
                {
                    // Targets are set up for the answer's customer and the definition's sales team
                    // at the activity start date. When the answer has no start date, the current
                    // time from CurrentDateTime is used.
                    this.MonitoringAnswerTemporaryStorage.InitMonitoringTargets(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.Customer.CustomerInternalId, this.MonitoringAnswer.MonitoringDefinition.SalesTeam.SalesTeamInternalId, this.MonitoringAnswer.ActivityStartDate ?? CurrentDateTime.Instance.Get());

                    // Only a saved answer has rows to copy. An unsaved answer skips to
                    // InitAnswerAllTemporaryRow below.
                    if (this.MonitoringAnswer.MonitoringAnswerInternalId != null)
                    {
                        
                        bool hasDefaultFlagsCondition = this.MonitoringAnswer.Flags.IsSet(EditableMonitoringAnswer.ProdutsCanBeExtended);
                        // Products outside the init set are copied from the saved answer in three
                        // cases: a historical answer, ProdutsCanBeExtended set, or an editable
                        // answer whose assortment banner reports its typologies changed against
                        // the default. The is test comes first and guards the two casts.
                        if (this.MonitoringAnswer is HistoricalMonitoringAnswer ||
                            hasDefaultFlagsCondition ||
                            (this.MonitoringAnswer is EditableMonitoringAnswer && ((EditableMonitoringAnswer)this.MonitoringAnswer).AssortmentBanner != null &&
                            ((EditableMonitoringAnswer)this.MonitoringAnswer).AssortmentBanner.IsTypologiesChangedOppositeDefaultAssortmentTypology()))
                        {
                            IEnumerable<DbParameter> parameters = new List<DbParameter>();
                            string condition = string.Empty;
                            if (hasDefaultFlagsCondition)
                            {
                                var monitoringProductCollectionRepository = new MonitoringProductCollectionRepository();
                                condition = monitoringProductCollectionRepository.SetDefaultConditionStatement(this.MonitoringAnswer.Flags, out parameters, false);
                            }

                            this.MonitoringAnswerTemporaryStorage.InsertProductsFromMonitoringAnsOutInitProducts(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value, condition, parameters);
                        }

                        // The saved answer's product rows and actions are copied after every
                        // product insert above has run.
                        this.MonitoringAnswerTemporaryStorage.InsertAllTemporaryProductRow(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
                        this.MonitoringAnswerTemporaryStorage.InitMonitoringAction(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
                        
                    }
                }

                // Answer rows are initialized when they were not copied from a saved answer: on
                // every reInit and for an unsaved answer.
                if (reInit  || this.MonitoringAnswer.MonitoringAnswerInternalId == null)
                {
                    this.MonitoringAnswerTemporaryStorage.InitAnswerAllTemporaryRow(this.MonitoringAnswer);
                }
                
                // Linear answers derived from facings are set only for answers that are not
                // read-only.
                if (!this.MonitoringAnswer.IsReadOnly)
                {
                    this.MonitoringAnswerTemporaryStorage.InitLinearFromFacingsAnswerAllTemporaryRow(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId);
                }

                // Category rows are inserted for all products (null product id). On the first load
                // of a saved answer, category rows outside the init set are copied and then filled
                // from the saved answer. Editable answers then get their distribution and
                // out-of-stock automatic answers recalculated.
                this.MonitoringAnswerTemporaryStorage.InsertTemporaryAnswerCategoryRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.UserId, this.MonitoringAnswer.Customer.CustomerInternalId, null);
                if (!reInit && this.MonitoringAnswer.MonitoringAnswerInternalId != null)
                {
                    this.MonitoringAnswerTemporaryStorage.InsertProductCategoryRowsFromMonitoringAnsOutInitProdCat(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
                    this.MonitoringAnswerTemporaryStorage.UpdateAllTemporaryProductCategoryRow(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
    
                    if (this.MonitoringAnswer is EditableMonitoringAnswer)
                    {
                        this.MonitoringAnswerTemporaryStorage.UpdateAllTemporaryProductCategoryRowAutomaticAnswersDistributionAndOutOfStock(MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId);
                    }
                }

                // This second recalculation also covers reInit and unsaved answers, but only when
                // the monitoring has a distribution or out-of-stock init question. On the first
                // load of a saved editable answer, it can run right after the one above.
                if (this.MonitoringAnswer is EditableMonitoringAnswer &&
                    this.MonitoringAnswerTemporaryStorage.IsDistributionOrOutOfStockInitQuestion(this.MonitoringAnswer.MonitoringId))
                {
                    this.MonitoringAnswerTemporaryStorage.UpdateAllTemporaryProductCategoryRowAutomaticAnswersDistributionAndOutOfStock(
                    MonitoringAnswer.TemporaryAnswerInternalId, MonitoringAnswer.MonitoringId);
                }

                // Brand rows follow the same pattern: an insert for all products, then filling
                // from the saved answer only on the first load of a saved answer.
                this.MonitoringAnswerTemporaryStorage.InsertTemporaryAnswerBrandRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.UserId, this.MonitoringAnswer.Customer.CustomerInternalId, null, MonitoringAnswer.Flags);
                if (!reInit && this.MonitoringAnswer.MonitoringAnswerInternalId != null)
                {
                    this.MonitoringAnswerTemporaryStorage.UpdateAllTemporaryProductBrandRow(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
                }

                // Classification rows are handled the same way as brand rows, including the Flags
                // argument.
                this.MonitoringAnswerTemporaryStorage.InsertTemporaryAnswerClassificationRows(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringId, this.MonitoringAnswer.UserId, this.MonitoringAnswer.Customer.CustomerInternalId, null, MonitoringAnswer.Flags);
                if (!reInit && this.MonitoringAnswer.MonitoringAnswerInternalId != null)
                {
                    this.MonitoringAnswerTemporaryStorage.UpdateAllTemporaryProductClassificationRow(this.MonitoringAnswer.TemporaryAnswerInternalId, this.MonitoringAnswer.MonitoringAnswerInternalId.Value);
                }

                // Share of shelf is recalculated last, inside the same transaction, once category,
                // brand and classification rows exist. It does nothing for answers that are not
                // editable.
                ReloadShareOfShelf();
            });
        }

        /// <summary>
        /// Answer and category rows are always deleted. Brand, classification, target and action
        /// rows are deleted only when reInit is false. reInit is also passed to
        /// DeleteTemporaryAnswerRows, which receives it as an argument.
        /// </summary>
        private void DeleteTemporaryTables(bool reInit)
        {
            this.MonitoringAnswerTemporaryStorage.DeleteTemporaryAnswerRows(this.MonitoringAnswer.TemporaryAnswerInternalId, reInit);

            if (!reInit)
            {
                this.MonitoringAnswerTemporaryStorage.DeleteTemporaryAnswerProductBrandRows(this.MonitoringAnswer.TemporaryAnswerInternalId);
                this.MonitoringAnswerTemporaryStorage.DeleteTemporaryAnswerProductClassificationRows(this.MonitoringAnswer.TemporaryAnswerInternalId);
                this.MonitoringAnswerTemporaryStorage.DeleteTemporaryMonitoringTargets(this.MonitoringAnswer.TemporaryAnswerInternalId);
                this.MonitoringAnswerTemporaryStorage.DeleteMonitoringAction(this.MonitoringAnswer.TemporaryAnswerInternalId);
            }

            this.MonitoringAnswerTemporaryStorage.DeleteTemporaryAnswerProductCategoryRows(this.MonitoringAnswer.TemporaryAnswerInternalId);
        }

        /// <summary>
        /// Deletes by MonitoringAnswerInternalId, which SaveDigitalData checks for a value before
        /// calling this.
        /// </summary>
        private void DeleteMonitoringScenes()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteMonitoringScenesStatement, true
            , new DbIntParameter("@mtaId", this.MonitoringAnswer.MonitoringAnswerInternalId));
        }

        /// <summary>
        /// One insert per scene, tied to the saved answer id; the scene type id comes from the
        /// scene's MonitoringSceneType.
        /// </summary>
        private void InsertMonitoringScene(MonitoringScene monitoringScene)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InsertMonitoringSceneStatement, true
            , new DbIntParameter("@mtaId", this.MonitoringAnswer.MonitoringAnswerInternalId)
            , new DbIntParameter("@sctId", monitoringScene.MonitoringSceneType.MonitoringSceneTypeInternalId)
            , new DbIntParameter("@scId", monitoringScene.MonitoringSceneInternalId)
            , new DbStringParameter("@heatMapURL", monitoringScene.HeatMapUrl, true)
            , new DbStringParameter("@stitchedPhotoURL", monitoringScene.StitchedPhotoUrl, true));
        }
    }
}
