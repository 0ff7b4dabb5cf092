/*
 * Loads one recommendation row for a given customer and user, noting whether that customer has a
 * deployment active on the current date. It exposes the row's fields and the related category,
 * sales team, cost center, product and package, which are built only when first read. The
 * constructor runs the query and passes the row to FillFieldsFromDataReader. That method also
 * rewrites placeholders in the two URLs using the configured access keys. The other methods use
 * this loaded state to log activity, feed cost-center tracking, fetch feedback forms and print.
 */
using Ixritec.BusinessLayer.Properties;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Forms;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Recommendations.Repository;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.Users;
using System;
using System.Text.RegularExpressions;


namespace Ixritec.BusinessLayer.Recommendations
{
    public class Recommendation
    {
        /// <summary>
        /// Returns at most one row for the id. The outer join keeps the recommendation even when no
        /// deployment exists. ActiveDeploymentInternalId is filled only by a deployment for the
        /// given customer whose date-only window contains the current date, and a null bound counts
        /// as open. Example: ValidFrom yesterday and ValidTill null match.
        /// </summary>
        private const string RecommendationStatement = @"
         select Recommendation.REC_ID as InternalId,
                Recommendation.REC_Name as Name,
                Recommendation.REC_Value as Value,
                Recommendation.RECC_ID as CategoryId,
                Recommendation.REC_HighPriority as HighPriority,
                Recommendation.REC_ReportUrl as ReportUrl,
                Recommendation.REC_DocumentUrl as DocumentUrl,
                Recommendation.ST_ID as SalesTeamId,
                Recommendation.RECT_ID as RecommendationTypeId,
                Recommendation.REC_CostCenter as CostCenter,
                ActiveDeployment.AD_ID as ActiveDeploymentInternalId,
                Recommendation.PRD_ID as ProductInternalId,
                Recommendation.REC_Quantity as Quantity,
                Recommendation.REC_PackagingUnit as Package
           from Recommendation
             left outer join ActiveDeployment 
                on  Recommendation.REC_ID = ActiveDeployment.REC_ID
                and ActiveDeployment.CUS_ID = @customerId
                and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTime))
                     or (ActiveDeployment.AD_ValidTill is NULL))
                and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTime))
                     or (ActiveDeployment.AD_ValidFrom is NULL)
                    )
          where Recommendation.REC_ID = @recommendationId";

        /// <summary>
        /// Each Lazy wraps a loader built from ids in the row, so the related object is fetched on
        /// the first property read and reused after that.
        /// </summary>
        private Lazy<RecommendationCategory> _category;
        /// <summary>
        /// The repositories are created on first use, and the configuration one is already needed
        /// during construction to rewrite the URLs.
        /// </summary>
        private readonly Lazy<RecommendationRepository> _recommendationRepository;
        private readonly Lazy<RecommendationConfigurationRepository> _recommendationConfigurationRepository;
        /// <summary>
        /// Set by the first GetFormDefinitions call and returned by every later call.
        /// </summary>
        private FormDefinitionCollection _formDefinitions;
        private Lazy<SalesTeam> _salesTeam;
        private Lazy<CodelistItem> _costCenter;
        private Lazy<Product> _product;
        private Lazy<ProductPackage> _package;

        internal Recommendation(long recommendationInternalId, Customer customer, User user)
        {
            Customer = customer;
            User = user;
            _recommendationRepository = new Lazy<RecommendationRepository>(() => new RecommendationRepository());
            _recommendationConfigurationRepository = new Lazy<RecommendationConfigurationRepository>(() => new RecommendationConfigurationRepository());

            // customer may be null, because the user-only collection passes null. The ?. operator
            // then gives a null id to customerId. The current date comes from CurrentDateTime, the
            // same source the collection queries use.
            using (var recommendationDataReader = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                RecommendationStatement,
                cacheCommand: true,
                new DbBigIntParameter("recommendationId", recommendationInternalId),
                new DbIntParameter("customerId", customer?.CustomerInternalId),
                new DbDateParameter("currentDateTime", CurrentDateTime.Instance.Get())))
            {
                // ExecuteQueryTopOne gives null when no row matches, so an unknown id throws here
                // instead of producing a half-filled object.
                if (recommendationDataReader == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(recommendationDataReader);
            }
        }

        public int RecommendationTypeInternalId { get; private set; }

        /// <summary>
        /// Non-null only when the constructor's query found a deployment for this customer that is
        /// valid today.
        /// </summary>
        public int? ActiveDeploymentInternalId { get; private set; }

        public string Name { get; private set; }

        public decimal Value { get; private set; }

        public bool IsHighPriority { get; private set; }

        public RecommendationCategory RecommendationCategory => _category.Value;

        /// <summary>
        /// Does nothing without an activity. Otherwise it tracks the recommendation's own cost
        /// center, or the step's when the recommendation has none, and passes null when both are
        /// missing.
        /// </summary>
        public void MarkAsInUse(CustomerActivity activity, ActivityStepWithCommand activityStep)
        {
            if (activity != null)
                CostCentersContext.Current.CostCenterTracking.ChangeTracking(CostCenter ?? activityStep?.CostCenter, activity);
        }

        public string ReportUrl { get; private set; }

        public string DocumentUrl { get; private set; }

        public long RecommendationInternalId { get; private set; }

        public Customer Customer { get; }

        public SalesTeam SalesTeam => _salesTeam.Value;

        internal User User { get; }

        internal CodelistItem CostCenter => _costCenter.Value;
        
        public Product Product => _product.Value;

        public decimal? Quantity { get; private set; }

        public ProductPackage Package => _package.Value;

        /// <summary>
        /// The activity is used only on the first call; later calls return the cached collection
        /// whatever activity is passed.
        /// </summary>
        [NotNull]
        public FormDefinitionCollection GetFormDefinitions(CustomerActivity activity)
        {
            if (_formDefinitions == null)
            {
                _formDefinitions = new FormDefinitionCollection(activity, FormAvailableAt.RecommendationFeedback);
            }

            return _formDefinitions;
        }

        public void SaveRecommendationActivityLog(CustomerActivity activity)
        {
            _recommendationRepository.Value.SaveRecommendationActivityLog(this, activity);
        }

        /// <summary>
        /// Only the internal id goes to the print engine, under the name RecommendationInternalID.
        /// The output is wrapped together with the template, export type and customer.
        /// </summary>
        public PrintFile Print(RecommendationPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            return new PrintFile(
                BusinessLayerStateInternal.Instance.PrintEngine.Print(
                    printTemplate,
                    printEngineExportType,
                    new PrintEngineParameter("RecommendationInternalID", RecommendationInternalId)),
                printTemplate,
                printEngineExportType,
                Customer);
        }

        /// <summary>
        /// Value and HighPriority must be non-null in the row, since Nullable.Value throws
        /// otherwise. Missing id columns fall back to 0.
        /// </summary>
        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            RecommendationInternalId = dataReaderRow.GetBigIntValue("InternalId").GetValueOrDefault();
            RecommendationTypeInternalId = dataReaderRow.GetIntValue("RecommendationTypeId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            Value = dataReaderRow.GetDecimalValue("Value").Value;
            IsHighPriority = dataReaderRow.GetBoolValue("HighPriority").Value;
            var categoryId = dataReaderRow.GetIntValue("CategoryId");
            _category = new Lazy<RecommendationCategory>(() => categoryId.HasValue ? new RecommendationCategory(categoryId.Value) : null);
            ActiveDeploymentInternalId = dataReaderRow.GetIntValue("ActiveDeploymentInternalId");
            var reportUrl = dataReaderRow.GetStringValue("ReportUrl", true);
            var documentUrl = dataReaderRow.GetStringValue("DocumentUrl", true);
            // Each access key item replaces its placeholder, which is the Id wrapped in double
            // percent signs, case-insensitively in both URLs. Example: Id abc turns
            // report?k=%%ABC%% into report?k= followed by the item's Key.
            foreach (var recommendationAccessKeyItem in _recommendationConfigurationRepository.Value.GetRecommendationAccessKeyItems())
            {
                var searchedKey = $"%%{recommendationAccessKeyItem.Id}%%";

                // Null and empty URLs are skipped, because Regex.Replace throws on null input.
                if(!string.IsNullOrEmpty(reportUrl))
                    reportUrl = Regex.Replace(reportUrl, searchedKey, recommendationAccessKeyItem.Key, RegexOptions.IgnoreCase);
                
                if(!string.IsNullOrEmpty(documentUrl))
                    documentUrl = Regex.Replace(documentUrl, searchedKey, recommendationAccessKeyItem.Key, RegexOptions.IgnoreCase);
            }
            ReportUrl = reportUrl;
            DocumentUrl = documentUrl;
            var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() => salesTeamId.HasValue ? new SalesTeam(salesTeamId.Value) : null);
            var costCenterId = dataReaderRow.GetIntValue("CostCenter");
            _costCenter = new Lazy<CodelistItem>(() => costCenterId.HasValue ? CodelistItemCollection.GetCodelistItem(CodelistItemId.CostCenter, costCenterId.Value) : null);

            var productInternalId = dataReaderRow.GetIntValue("ProductInternalId");
            // The product is attached only when the id is set and CheckIfExists confirms it. A
            // dangling id leaves Product, Package and Quantity null instead of failing on a later
            // read.
            if (productInternalId.HasValue && Product.CheckIfExists(productInternalId.Value))
            {
                _product = new Lazy<Product>(() => new Product(productInternalId.Value));
                Quantity = dataReaderRow.GetDecimalValue("Quantity");
                var package = dataReaderRow.GetStringValue("Package", true);
                // Package reads _product.Value, so reading Package also loads Product.
                _package = new Lazy<ProductPackage>(() => _product.Value.GetPackage(package));
            }
            else
            {
                _product = new Lazy<Product>(() => null);
                _package = new Lazy<ProductPackage>(() => null);
            }
        }
    }
}
