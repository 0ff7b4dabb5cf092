/*
 * Loads and holds the products of one historical monitoring answer, keyed by product ID. The
 * constructor gives the base collection a query for distinct non-combo product IDs. The data
 * source for that query comes from the repository for the answer's flags, and the query is bound
 * to the answer's temporary GUID. The constructor then adds the repository's default condition and
 * the standard sorting parameters. The LoadItems overloads set the join, ORDER BY and WITH parts,
 * and they take a read-only storage proxy from the answer. Load passes that proxy to every product
 * it creates, so a product built by Load gets a proxy only after a LoadItems call has run.
 */
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Monitorings.Repository;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    public class HistoricalMonitoringProductCollection :
        BusinessObjectCollection<int, HistoricalMonitoringProduct>
    {
        private readonly HistoricalMonitoringAnswer _historicalMonitoringAnswer;
        private readonly MonitoringProductCollectionRepository _monitoringProductCollectionRepository;
        /// <summary>
        /// Not readonly, because each LoadItems call replaces it with a fresh proxy from the
        /// answer.
        /// </summary>
        private HistoricalMonitoringAnswerStorageProxy _historicalMonitoringAnswerStorageProxy;

        /// <summary>
        /// Gives each collection its own new repository, while Clone uses the private constructor
        /// to share the existing one.
        /// </summary>
        internal HistoricalMonitoringProductCollection(HistoricalMonitoringAnswer historicalMonitoringAnswer) :
            this(historicalMonitoringAnswer, new MonitoringProductCollectionRepository())
        { }

        private HistoricalMonitoringProductCollection(HistoricalMonitoringAnswer historicalMonitoringAnswer,
            MonitoringProductCollectionRepository monitoringProductCollectionRepository) :
            base("distinct Product.PRD_ID",
                monitoringProductCollectionRepository.GetDataSource(historicalMonitoringAnswer.Flags), @"
         and Product.PRD_ComboProduct = 0",
                new DbGuidParameter("guId", historicalMonitoringAnswer.TemporaryAnswerInternalId))
        {
            _historicalMonitoringAnswer = historicalMonitoringAnswer;
            _monitoringProductCollectionRepository = monitoringProductCollectionRepository;

            // The repository returns a condition for the answer's flags along with the parameters
            // it uses; a null or empty condition adds nothing, and productsFilter is then ignored.
            string statement = _monitoringProductCollectionRepository.SetDefaultConditionStatement(historicalMonitoringAnswer.Flags, out var productsFilter, true);
            if (!string.IsNullOrEmpty(statement))
            {
                AddDefaultCondition(statement, productsFilter.ToArray());
            }

            // Added here so that queries run through the parameterless LoadItems also have these
            // parameters bound.
            AddSortingParameters();
        }

        /// <summary>
        /// Binds every value the sorting SQL may reference: IDs from the answer, the out-of-stock
        /// flag, the codelist item IDs, the current time, and the hierarchy type.
        /// </summary>
        private void AddSortingParameters()
        {
            AddSortingParameter(new DbIntParameter("@salesTeamIdForSorting", _historicalMonitoringAnswer.MonitoringSalesTeamId));
            AddSortingParameter(new DbIntParameter("@customerIdForSorting", _historicalMonitoringAnswer.Customer.CustomerInternalId));
            AddSortingParameter(new DbIntParameter("@userIdForSorting", _historicalMonitoringAnswer.UserId));
            AddSortingParameter(new DbIntParameter("@monitoringIdForSorting", _historicalMonitoringAnswer.MonitoringId));
            AddSortingParameter(new DbIntParameter("@campaignIdForSorting", _historicalMonitoringAnswer.CampaignId));
            AddSortingParameter(new DbIntParameter("@productFlagForSorting", Ixritec.BusinessLayer.Products.Product.FlagOutOfStock));
            AddSortingParameter(new DbIntParameter("@productCodelist1ForSorting", (int)CodelistItemId.ProductCodelist1));
            AddSortingParameter(new DbIntParameter("@productCodelist2ForSorting", (int)CodelistItemId.ProductCodelist2));
            AddSortingParameter(new DbIntParameter("@productCodelist3ForSorting", (int)CodelistItemId.ProductCodelist3));
            AddSortingParameter(new DbIntParameter("@productCodelist4ForSorting", (int)CodelistItemId.ProductCodelist4));
            AddSortingParameter(new DbIntParameter("@productCodelist5ForSorting", (int)CodelistItemId.ProductCodelist5));
            AddSortingParameter(new DbIntParameter("@productCodelist6ForSorting", (int)CodelistItemId.ProductCodelist6));
            AddSortingParameter(new DbIntParameter("@productCodelist7ForSorting", (int)CodelistItemId.ProductCodelist7));
            AddSortingParameter(new DbIntParameter("@productCodelist8ForSorting", (int)CodelistItemId.ProductCodelist8));
            AddSortingParameter(new DbIntParameter("@productCodelist9ForSorting", (int)CodelistItemId.ProductCodelist9));
            AddSortingParameter(new DbIntParameter("@productCodelist10ForSorting", (int)CodelistItemId.ProductCodelist10));
            AddSortingParameter(new DbIntParameter("@productCodelist11ForSorting", (int)CodelistItemId.ProductCodelist11));
            AddSortingParameter(new DbIntParameter("@productCodelist12ForSorting", (int)CodelistItemId.ProductCodelist12));
            AddSortingParameter(new DbDateTimeParameter("@currentDateTimeSorting", CurrentDateTime.Instance.Get()));
            AddSortingParameter(new DbIntParameter("@assortmentRowStatus", (int)CodelistItemId.AssortmentRowStatus));
            // BrandHierarchy gives 10 and AssortmentProductHierarchy gives 11; any other mode
            // binds a null int.
            AddSortingParameter(new DbIntParameter("@hierarchyIntType",
                Configuration.AssortmentMode == AssortmentMode.BrandHierarchy ?
                    10 :
                    Configuration.AssortmentMode == AssortmentMode.AssortmentProductHierarchy ?
                        11 :
                        (int?)null));
            AddSortingParameter(new DbGuidParameter("@monitoringAnswerTemporaryId", _historicalMonitoringAnswer.TemporaryAnswerInternalId));
        }

        /// <summary>
        /// Looks up by position in the loaded order, not by product ID.
        /// </summary>
        public HistoricalMonitoringProduct GetMonitoringProductAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The key is the product ID selected as Product.PRD_ID in the base query.
        /// </summary>
        public HistoricalMonitoringProduct GetMonitoringProduct(int productInternalId)
        {
            return GetObjectByInternalId(productInternalId);
        }

        public IEnumerable<int> LoadItems(MonitoringProductCollectionFilterBuilder filterBuilder,
            MonitoringProductSortingBuilder sortingBuilder)
        {
            // Taken before loading, so products that Load creates from here on share the current
            // storage proxy.
            _historicalMonitoringAnswerStorageProxy = _historicalMonitoringAnswer.GetMonitoringReadOnlyAnswerStorageProxy();

            // The filter needs the customer, the sales team and the answer before the base load
            // builds its WHERE clause.
            filterBuilder.SetParametersForFilter(_historicalMonitoringAnswer.Customer,
                _historicalMonitoringAnswer.MonitoringDefinition.SalesTeam, _historicalMonitoringAnswer);

            if (sortingBuilder != null)
            {
                // Clearing also removes the standard parameters added by the constructor, so they
                // are re-added after the builder's own parameters.
                ClearSortingParameter();
                foreach (var parameter in sortingBuilder.GetDbParameters())
                    AddSortingParameter(parameter);

                AddSortingParameters();

                // The join, order and WITH parts all come from the same builder, so they stay
                // consistent with each other and with the parameters bound above.
                SetJoinConditionStatement(
                    sortingBuilder.GetSortingJoinStatement(_historicalMonitoringAnswer.Customer,
                        _historicalMonitoringAnswer.MonitoringDefinition.SalesTeam, _historicalMonitoringAnswer));
                SetItemsOrder(sortingBuilder.SortingDescriptions);
                SetWithStatement(sortingBuilder.GetWithStatement());
            }
            else
            {
                // Resets to name order with no extra join or WITH, so SQL from an earlier sorted
                // load does not carry over.
                SetJoinConditionStatement(string.Empty);
                SetItemsOrder(new SortingDescription("Product.PRD_Name", SortingDirection.Ascending));
                SetWithStatement(string.Empty);
            }

            // Delegates to the single-argument overload, which applies the filter that was just
            // prepared.
            return LoadItems(filterBuilder);
        }

        /// <summary>
        /// Uses the default name order, but leaves sorting parameters as they are, including any
        /// left by an earlier sorted load.
        /// </summary>
        public override IEnumerable<int> LoadItems()
        {
            SetJoinConditionStatement(string.Empty);
            SetItemsOrder(new SortingDescription("Product.PRD_Name", SortingDirection.Ascending));
            SetWithStatement(string.Empty);

            _historicalMonitoringAnswerStorageProxy = _historicalMonitoringAnswer.GetMonitoringReadOnlyAnswerStorageProxy();

            return base.LoadItems();
        }

        protected override HistoricalMonitoringProduct Load(int primaryKey)
        {
            HistoricalMonitoringProduct historicalMonitoringProduct;
            AdditionalMonitoringProductState state;

            // Decides between additional and initial product from the flags, the temporary GUID,
            // the product ID and whether a stop-answer question is defined; state is only used for
            // additional products.
            if (_monitoringProductCollectionRepository.IsAdditionalProduct(_historicalMonitoringAnswer.Flags,
                _historicalMonitoringAnswer.TemporaryAnswerInternalId, primaryKey,
                _historicalMonitoringAnswer.MonitoringDefinition.StopAnswerQuestionInternalId.HasValue, out state))
            {
                historicalMonitoringProduct = new HistoricalAdditionalMonitoringProduct(primaryKey,
                    _historicalMonitoringAnswerStorageProxy, state);
            }
            else
            {
                historicalMonitoringProduct = new HistoricalInitialMonitoringProduct(primaryKey,
                    _historicalMonitoringAnswerStorageProxy);
            }
            return historicalMonitoringProduct;
        }

        /// <summary>
        /// Runs the constructor again rather than copying items, so the clone has no loaded
        /// products and no proxy until it is loaded.
        /// </summary>
        public HistoricalMonitoringProductCollection Clone()
        {
            return new HistoricalMonitoringProductCollection(_historicalMonitoringAnswer, _monitoringProductCollectionRepository);
        }
    }
}
