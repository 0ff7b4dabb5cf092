/*
 * Wraps a business-layer recommendation for the application layer. Simple values are passed
 * straight through as properties, while most other reads and actions run on the business object
 * inside a delegate handed to CustomTaskScheduler.Schedule. Each such delegate stores its result
 * in a local variable, and that variable is read only after the await completes. Related business
 * objects such as the sales team, customer, category and print file are rewrapped in
 * application-layer types, or returned as null when the business object has none. The optional
 * activity step given at construction is kept only to be passed on when the recommendation is
 * marked as in use.
 */
using Ixritec.BusinessLayer.Activities;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure.Printing;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.PrintTemplates;
using Ixritec.BusinessLayer.PrintTemplates;
using DalleZo.Core.Interfaces.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Forms;
using Ixritec.BusinessLayer.Forms;
using System.Linq;
using System.Threading;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using CustomerActivity = Ixritec.ApplicationLayer.Activities.CustomerActivity;
using SalesTeam = Ixritec.ApplicationLayer.SalesTeams.SalesTeam;
using RecommendationPrintTemplate = Ixritec.ApplicationLayer.PrintTemplates.RecommendationPrintTemplate;
using FormDefinition = Ixritec.ApplicationLayer.Forms.FormDefinition;
using ActivityStepWithCommand = Ixritec.BusinessLayer.Activities.ActivityStepWithCommand;

namespace Ixritec.ApplicationLayer.Recommendations
{

    public class Recommendation
    {

        private readonly BusinessLayer.Recommendations.Recommendation _recommendation;

        /// <summary>
        /// Null when the recommendation was built with the one-argument form of the constructor;
        /// passed unchanged to MarkAsInUse.
        /// </summary>
        private readonly ActivityStepWithCommand _activityStepWithCommand;

        internal Recommendation(BusinessLayer.Recommendations.Recommendation recommendation, ActivityStepWithCommand activityStepWithCommand = null)
        {
            _recommendation = recommendation;
            _activityStepWithCommand = activityStepWithCommand;
        }

        public string Name => _recommendation.Name;

        public decimal Value => _recommendation.Value;

        /// <summary>
        /// True when the business flag is set, and also whenever an active deployment id is present
        /// even if the flag is false.
        /// </summary>
        public bool IsHighPriority => _recommendation.IsHighPriority || _recommendation.ActiveDeploymentInternalId != null;

        public string ReportUrl => _recommendation.ReportUrl;

        /// <summary>
        /// A null, empty or whitespace-only document URL counts as no offline document.
        /// </summary>
        public bool IsOfflineDocumentDefined => !string.IsNullOrWhiteSpace(_recommendation.DocumentUrl);

        internal BusinessLayer.Recommendations.Recommendation RecommendationBl => _recommendation;

        /// <summary>
        /// Gets the sales team.
        /// </summary>
        public async Task<SalesTeam> GetSalesTeamAsync()
        {
            // Stays null when the recommendation has no sales team.
            SalesTeam salesTeam = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_recommendation.SalesTeam != null)
                    salesTeam = new SalesTeam(_recommendation.SalesTeam);
            });

            return salesTeam;
        }

        public async Task<Customer> GetCustomerAsync()
        {
            Customer customer = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                if (_recommendation.Customer != null)
                {
                    customer = new Customer(_recommendation.Customer);
                }
            });

            return customer;
        }

        public async Task<RecommendationCategory> GetRecommendationCategoryAsync()
        {
            RecommendationCategory category = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // A null category means the recommendation is uncategorised;
                // RecommendationPresenter collects all of those into one aggregate whose category
                // is null.
                category = _recommendation.RecommendationCategory == null
                    ? null
                    : new RecommendationCategory(_recommendation.RecommendationCategory);
            });

            return category;
        }

        public async Task<IFile> GetDocumentFileAsync()
        {
            // A new storage service is created on each call and handed this wrapper;
            // default(CancellationToken) is CancellationToken.None, so the read cannot be
            // cancelled.
            RecommendationsLocalStorageService service = new RecommendationsLocalStorageService();
            return await service.GetDocumentAsync(this, default(CancellationToken));
        }

        public async Task<RecommendationProductBasket> GetBasketItemAsync()
        {
            RecommendationProductBasket recommendationProductBasket = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // No basket item is built unless the recommendation names a product, so callers
                // get null for recommendations without a product.
                if (_recommendation.Product != null)
                    recommendationProductBasket = new RecommendationProductBasket(_recommendation);
            });


            if (recommendationProductBasket != null)
            {
                if (!recommendationProductBasket.ProductBasketItemQuantity.HasValue)
                    recommendationProductBasket.ProductBasketItemQuantity = 1;

                // When the recommendation carries no package, the product's default package is
                // fetched; this await runs after the scheduled delegate has finished, not inside
                // it.
                if (recommendationProductBasket.ProductBasketItemPackage == null)
                    recommendationProductBasket.ProductBasketItemPackage = await recommendationProductBasket.Product.GetDefaultPackageAsync();
            }

            return recommendationProductBasket;
        }

        public async Task MarkAsInUseAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // The null-conditional operator passes null as the activity when the session has
                // no current customer activity; the step is the one given at construction.
                _recommendation.MarkAsInUse(ApplicationSessionContext.Instance.CurrentCustomerActivity?.CustomerActivityBl, this._activityStepWithCommand);
            });
        }

        public static async Task<CollectionPresenter<RecommendationPrintTemplate>> GetAvailableRecommendationsPrintTemplates()
        {
            var printTemplates = new List<RecommendationPrintTemplate>();
            // The filter is built before scheduling and keeps only recommendation templates in
            // formats the session reports as supported.
            var filter = new PrintTemplateCollectionFilterBuilder();
            filter.FilterRecommendationPrintTemplates();
            filter.FilterSupportedPrintTemplateFormats(ApplicationSessionContext.Instance.SupportedPrintTemplateFormats);

            await CustomTaskScheduler.Schedule(() =>
            {
                PrintTemplateCollection printTemplateCollection = new PrintTemplateCollection();
                printTemplateCollection.LoadItems(filter);

                foreach (Ixritec.BusinessLayer.PrintTemplates.PrintTemplate printTemplate in printTemplateCollection)
                {
                    // The cast relies on that filter: an item of any other template type would
                    // throw InvalidCastException here.
                    printTemplates.Add(new RecommendationPrintTemplate((Ixritec.BusinessLayer.PrintTemplates.RecommendationPrintTemplate)printTemplate));
                }
            });

            // An empty template list still yields a presenter, never null.
            return new CollectionPresenter<RecommendationPrintTemplate>(printTemplates);
        }

        public async Task<PrintFile> PrintAsync(RecommendationPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            BusinessLayer.Infrastructure.Printing.PrintFile printFile = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // The application enum is cast to the business enum by its numeric value, so the
                // two enums must keep matching values.
                printFile = _recommendation.Print(printTemplate.BlRecommendationPrintTemplate, (BusinessLayer.Infrastructure.Printing.PrintEngineExportType)printEngineExportType);
            });

            return printFile == null
                ? null
                : new PrintFile(printFile);
        }

        internal async Task<FormDefinition> GetFormDefinitionAsync(CustomerActivity activity)
        {
            FormDefinition formDefinition = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                // activity must not be null, because its business object selects the candidate
                // form definitions.
                FormDefinitionCollection formDefinitionCollection = this._recommendation.GetFormDefinitions(activity.CustomerActivityBl);

                var formDefinitionFilter = new FormDefinitionCollectionFilterBuilder();
                formDefinitionFilter.FilterFormsRelevantToRecommendation(this._recommendation);
                // Forms are narrowed to those relevant to this recommendation and sorted by
                // Priority, and the first in that order is taken; if nothing matches, the result
                // stays null.
                formDefinitionCollection.LoadItems(formDefinitionFilter, new[] { FormDefinitionSorting.Priority });

                if (formDefinitionCollection.Count > 0)
                {
                    BusinessLayer.Forms.FormDefinition blFormDefinition = formDefinitionCollection.First();
                    formDefinition = new FormDefinition(blFormDefinition);
                }
            });

            return formDefinition;
        }

        internal async Task SaveRecommendationActivityLogAsync(CustomerActivity customerActivity)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                // Writes the log against the given activity's business object; customerActivity
                // must not be null.
                this._recommendation.SaveRecommendationActivityLog(customerActivity.CustomerActivityBl);
            });
        }
    }

}
