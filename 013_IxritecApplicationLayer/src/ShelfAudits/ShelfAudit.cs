namespace Ixritec.ApplicationLayer.ShelfAudits
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using DigitalProcessStatus = Ixritec.BusinessLayer.Monitorings.DigitalProcessStatus;
    using MonitoringCategoryQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringCategoryQuestionDataType;
    using MonitoringQuestionDataType = Ixritec.BusinessLayer.Monitorings.MonitoringQuestionDataType;

    using global::Ixritec.ApplicationLayer.Core.AyncSupport;
    using global::Ixritec.ApplicationLayer.Core.Presenters;
    using global::Ixritec.ApplicationLayer.Monitorings;
    using global::Ixritec.BusinessLayer.Activities;
    using global::Ixritec.BusinessLayer.Monitorings;

    /// <summary>
    /// An data class that contains important information about a filled monitoring for the shelf audit page in the application layer.
    /// </summary>
    public class ShelfAudit
    {
        #region Fields

        /// <summary>
        ///     The customer activity associated with this shelf audit.
        /// </summary>
        private readonly CustomerActivity _customerActivity;

        /// <summary>
        ///     The customer that owns this shelf audit.
        /// </summary>
        private readonly Ixritec.ApplicationLayer.Customers.Customer _customer;

        /// <summary>
        ///     A value indicating whether this shelf audit has been completed and is in view mode.
        /// </summary>
        private bool _isReadOnly;

        /// <summary>
        ///     A list of analyzed monitoring answers associated with this monitoring. These monitoring answers are real answers which are completed and can be sorted and filtered in the Realogram application.
        /// </summary>
        private List<IMonitoringAnswer> _analyzedMonitoringAnswerBl;

        /// <summary>
        ///     The load that fills _analyzedMonitoringAnswerBl; null until it starts. Every call awaits this same load.
        /// </summary>
        private Task _analyzedMonitoringAnswerBlLoading;

        /// <summary>
        ///     A list of analyzed monitoring answers associated with this monitoring. These monitoring answers are real answers which are completed and can be sorted and filtered in the Realogram application.
        /// </summary>
        private List<MonitoringAnswer> _analyzedMonitoringAnswerAl;

        /// <summary>
        ///     The build of _analyzedMonitoringAnswerAl; null until it starts. Every call awaits this same build.
        /// </summary>
        private Task _analyzedMonitoringAnswerAlLoading;

        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="ShelfAudit"/> class. 
        /// </summary>
        /// <param name="customerActivity">
        /// The customer activity associated with this shelf audit.
        /// </param>
        /// <param name="customer">
        /// The customer that owns this shelf audit.
        /// </param>
        internal ShelfAudit(CustomerActivity customerActivity, Ixritec.ApplicationLayer.Customers.Customer customer)
        {
            // Neither argument is checked for null. Answers are loaded lazily on first use, not
            // here.
            this._customerActivity = customerActivity;
            this._customer = customer;
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the date the shelf audit was performed.
        /// </summary>
        public DateTime Date
        {
            get
            {
                // An activity with no start time reports DateTime.MinValue instead of throwing.
                return this._customerActivity.Start.GetValueOrDefault();
            }
        }
        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The get is read only.
        /// </summary>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public async Task<bool> GetIsReadOnlyAsync()
        {
            // Read-only state is only set as a side effect of loading the answers, so the answers
            // must be loaded before the flag is read.
            await this.SetAnalyzedMonitoringAnswerBl();
            return this._isReadOnly;
        }

        /// <summary>
        /// The get monitoring completed analysed count.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<int> GetMonitoringCompletedAnalysedCountAsync()
        {
            int result = 0;
            await this.SetAnalyzedMonitoringAnswerBl();
            // Counting touches definition and status data of business-layer objects, so it runs
            // through the same scheduler used to load them.
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        // Every non-digital answer counts; a digital-merchandising answer counts
                        // only once its digital processing is Completed.
                        result =
                            this._analyzedMonitoringAnswerBl.Count(
                                x => !x.MonitoringDefinition.IsDigitalMerchandising || x.DigitalProcessStatus.Equals(DigitalProcessStatus.Completed));
                    }); 
            return result;
        }

        /// <summary>
        /// The get monitoring analysed count.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<int> GetMonitoringAnalysedCountAsync()
        {
            await this.SetAnalyzedMonitoringAnswerBl();
            // The list is never null after loading, so an activity without matching answers gives
            // 0.
            return this._analyzedMonitoringAnswerBl.Count;
        }

        /// <summary>
        /// The get processed audit questions.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public async Task<CollectionPresenter<ShelfAuditKeyPerformanceIndicator>> GetShelfAuditQuestionsAsync()
        {
            var shelfAuditQuestions = new List<ShelfAuditKeyPerformanceIndicator>();
            var analysedMonitoringAnswerFacings = new List<IMonitoringAnswer>();
            var analysedMonitoringAnswerOutOfStock = new List<IMonitoringAnswer>();
            var analysedMonitoringAnswerDistribution = new List<IMonitoringAnswer>();
            var analysedMonitoringAnswerShareOfShelf = new List<IMonitoringAnswer>();
            
            // Preload Answers
            await this.SetAnalyzedMonitoringAnswerBl();
            // Questions are loaded here, inside the scheduled work, so the indicators built
            // afterwards do not trigger loading on the UI side.
            await CustomTaskScheduler.Schedule(
                () =>
                    {
                        // One answer can be placed in several groups at once when its definition
                        // has questions of more than one kind.
                        foreach (var monitoringAnswer in this._analyzedMonitoringAnswerBl)
                        {
                            // Preload Questions for the definition. This will help reduce UI performance issues by avoiding question to load when studied for facings, oos and distribution
                            var monitoringQuestions = monitoringAnswer.MonitoringDefinition.MonitoringQuestions;
                            monitoringQuestions.LoadItems();

                            if (monitoringQuestions.Any(x => x.DataType.Equals(MonitoringQuestionDataType.Facings)))
                            {
                                analysedMonitoringAnswerFacings.Add(monitoringAnswer);
                            }

                            if (monitoringQuestions.Any(x => x.DataType.Equals(MonitoringQuestionDataType.OutOfStock)))
                            {
                                analysedMonitoringAnswerOutOfStock.Add(monitoringAnswer);
                            }

                            if (monitoringQuestions.Any(x => x.DataType.Equals(MonitoringQuestionDataType.Distribution)))
                            {
                                analysedMonitoringAnswerDistribution.Add(monitoringAnswer);
                            }

                            // Preload Category Questions for the definition. This will help reduce UI performance issues by avoiding question to load when studied for shareofshelf.
                            var monitoringCategoryQuestions = monitoringAnswer.MonitoringDefinition.MonitoringCategoryQuestions;
                            monitoringCategoryQuestions.LoadItems();

                            if (monitoringCategoryQuestions.Any(x => x.DataType.Equals(MonitoringCategoryQuestionDataType.ShareOfShelf)))
                            {
                                analysedMonitoringAnswerShareOfShelf.Add(monitoringAnswer);
                            }
                        }
                    });

            // An indicator is only added when at least one answer has a question of its kind. The
            // order of the checks sets the display order: share of shelf, facings, out of stock,
            // distribution.
            if (analysedMonitoringAnswerShareOfShelf.Count > 0)
            {
                shelfAuditQuestions.Add(new ShelfAuditShareOfShelfKeyPerformanceIndicator(this._customerActivity, analysedMonitoringAnswerShareOfShelf));
            }

            if (analysedMonitoringAnswerFacings.Count > 0)
            {
                shelfAuditQuestions.Add(new ShelfAuditFacingsKeyPerformanceIndicator(this._customerActivity, analysedMonitoringAnswerFacings));
            }

            if (analysedMonitoringAnswerOutOfStock.Count > 0)
            {
                shelfAuditQuestions.Add(new ShelfAuditOutOfStockKeyPerformanceIndicator(this._customerActivity, analysedMonitoringAnswerOutOfStock));
            }

            if (analysedMonitoringAnswerDistribution.Count > 0)
            {
                shelfAuditQuestions.Add(new ShelfAuditDistributionKeyPerformanceIndicator(this._customerActivity, analysedMonitoringAnswerDistribution));
            }

            return new CollectionPresenter<ShelfAuditKeyPerformanceIndicator>(shelfAuditQuestions);
        }

        /// <summary>
        /// The get analysed monitoring answers.
        /// </summary>
        /// <returns>
        /// The <see cref="List"/> containing the of <see cref="MonitoringAnswer"/>s.
        /// </returns>
        public async Task<List<MonitoringAnswer>> GetAnalyzedMonitoringAnswersAsync()
        {
            // The wrappers are built once and cached, so every call returns the same list
            // instance. The build is kept, so a call made while it is still running waits for it.
            await (this._analyzedMonitoringAnswerAlLoading ?? (this._analyzedMonitoringAnswerAlLoading = this.SetAnalyzedMonitoringAnswerAl()));
            return this._analyzedMonitoringAnswerAl;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The set analysed monitoring answers.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task SetAnalyzedMonitoringAnswerAl()
        {
            // A null list is the marker for "not built yet". The list is assigned before the
            // scheduled fill runs; the getter keeps and awaits this build, so no second call reads
            // the list while it is being filled.
            if (this._analyzedMonitoringAnswerAl == null)
            {
                await this.SetAnalyzedMonitoringAnswerBl();
                this._analyzedMonitoringAnswerAl = new List<MonitoringAnswer>();
                await CustomTaskScheduler.Schedule(
                    () =>
                        {
                            foreach (var analyzedMonitoringAnswer in this._analyzedMonitoringAnswerBl)
                            {
                                // The concrete type is chosen from IsReadOnly. The casts rely on
                                // read-only answers being historical answers and the others being
                                // editable answers, and throw InvalidCastException otherwise.
                                if (analyzedMonitoringAnswer.IsReadOnly)
                                {
                                    this._analyzedMonitoringAnswerAl.Add(
                                                                         new global::Ixritec.ApplicationLayer.Monitorings.HistoricalMonitoringAnswer(
                                                                                                        (global::Ixritec.BusinessLayer.Monitorings.HistoricalMonitoringAnswer)analyzedMonitoringAnswer, 
                                                                                                        new global::Ixritec.ApplicationLayer.Monitorings.MonitoringDefinition(
                                                                                                                                 analyzedMonitoringAnswer.MonitoringDefinition, 
                                                                                                                                 this._customer.BlCustomer)));
                                }
                                else
                                {
                                    this._analyzedMonitoringAnswerAl.Add(
                                                                         new global::Ixritec.ApplicationLayer.Monitorings.EditableMonitoringAnswer(
                                                                                                      (global::Ixritec.BusinessLayer.Monitorings.EditableMonitoringAnswer)analyzedMonitoringAnswer, 
                                                                                                      new global::Ixritec.ApplicationLayer.Monitorings.MonitoringDefinition(
                                                                                                                               analyzedMonitoringAnswer.MonitoringDefinition, 
                                                                                                                               this._customer.BlCustomer)));
                                }
                            }
                        });
            }
        }

        /// <summary>
        /// The set analysed monitoring answers.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        private async Task SetAnalyzedMonitoringAnswerBl()
        {
            // The load is kept, so a later call made while it is still running waits for the same
            // load instead of reading the list while it is being filled.
            if (this._analyzedMonitoringAnswerBlLoading == null)
            {
                this._analyzedMonitoringAnswerBl = new List<IMonitoringAnswer>();
                // The audit is editable only when it belongs to the activity that is currently
                // open, compared by internal id. Any other activity, including when no activity is
                // open, goes through the historical, read-only path.
                if (ApplicationSessionContext.Instance.CurrentCustomerActivity != null
                    &&
                    ApplicationSessionContext.Instance.CurrentCustomerActivity.CustomerActivityBl.ActivityInternalId
                    == this._customerActivity.ActivityInternalId)
                {
                    // Current Activity editable monitoring view
                    this._isReadOnly = false;

                    this._analyzedMonitoringAnswerBlLoading = CustomTaskScheduler.Schedule(
                        () =>
                            {
                                // The available monitorings depend on this activity. The
                                // definitions are filtered to those with facings, out-of-stock,
                                // distribution or share-of-shelf questions before loading.
                                var monitoringDefinitionCollection = this._customer.BlCustomer.GetAvailableMonitorings(this._customerActivity);
                                var monitoringDefinitionCollectionFilterBuilder = new MonitoringDefinitionCollectionFilterBuilder();

                                // Filters the monitoring definitions to those that have a specific set if questions so we can improve performance of when analyzing monitoring data
                                monitoringDefinitionCollectionFilterBuilder.FilterMonintoringWithQuestions(
                                                                                                           new List<MonitoringQuestionDataType>
                                                                                                               {
                                                                                                                   MonitoringQuestionDataType
                                                                                                                       .Facings,
                                                                                                                   MonitoringQuestionDataType
                                                                                                                       .OutOfStock, 
                                                                                                                   MonitoringQuestionDataType
                                                                                                                       .Distribution
                                                                                                               }, 
                                                                                                           new List<MonitoringCategoryQuestionDataType>
                                                                                                               {
                                                                                                                   MonitoringCategoryQuestionDataType
                                                                                                                       .ShareOfShelf
                                                                                                               });
                                // Sorting by definition sequence keeps the answers in definition
                                // order, and that order is carried into every indicator list.
                                monitoringDefinitionCollection.LoadItems(
                                                                         monitoringDefinitionCollectionFilterBuilder, 
                                                                         MonitoringDefinitionSorting.MonitoringDefinitionSequence);

                                // Extracts the list of editable monitoring answers from the editable monitorings
                                foreach (var monitoringDefinition in monitoringDefinitionCollection)
                                {
                                    global::Ixritec.BusinessLayer.Monitorings.EditableMonitoringAnswer editableMonitoringAnswer = monitoringDefinition.CurrentAnswer;
                                    // Definitions that do not yet have a current answer are
                                    // skipped, so only answers that already exist are analyzed.
                                    if (editableMonitoringAnswer != null)
                                    {
                                        this._analyzedMonitoringAnswerBl.Add(editableMonitoringAnswer);
                                    }
                                }
                            });
                }
                else
                {
                    // Historical activity view
                    this._isReadOnly = true;
                    // Historical answers are limited to those filled on this activity and to the
                    // same four question kinds used in the editable path.
                    var historicalMonitoringAnswerCollectionFilterBuilder = new HistoricalMonitoringAnswerCollectionFilterBuilder();
                    historicalMonitoringAnswerCollectionFilterBuilder.FilterMonitoringAnswersFilledOn(
                                                                                                      this._customerActivity);

                    // Filters the monitoring answers to those that have a specific set if questions so we can improve performance of when analyzing monitoring data
                    historicalMonitoringAnswerCollectionFilterBuilder.FilterMonintoringAnswersWithQuestions(
                                                                                                      new List<MonitoringQuestionDataType>
                                                                                                          {
                                                                                                              MonitoringQuestionDataType
                                                                                                                  .Facings,
                                                                                                              MonitoringQuestionDataType
                                                                                                                  .OutOfStock, 
                                                                                                              MonitoringQuestionDataType
                                                                                                                  .Distribution
                                                                                                          }, 
                                                                                                      new List<MonitoringCategoryQuestionDataType>
                                                                                                          {
                                                                                                              MonitoringCategoryQuestionDataType
                                                                                                                  .ShareOfShelf
                                                                                                          });
                    // The filters are built on the calling thread, and the loading runs inside the
                    // scheduler.
                    this._analyzedMonitoringAnswerBlLoading = CustomTaskScheduler.Schedule(
                        () =>
                            {
                                var monitoringDefinitionCollection = _customer.BlCustomer.GetHistoricalMonitorings();
                                monitoringDefinitionCollection.LoadItems(historicalMonitoringAnswerCollectionFilterBuilder);
                                // The historical answers are added directly as IMonitoringAnswer
                                // items; SetAnalyzedMonitoringAnswerAl later treats them as
                                // read-only historical answers.
                                this._analyzedMonitoringAnswerBl.AddRange(monitoringDefinitionCollection);
                            });
                }
            }

            await this._analyzedMonitoringAnswerBlLoading;
        }
        #endregion
    }
}
