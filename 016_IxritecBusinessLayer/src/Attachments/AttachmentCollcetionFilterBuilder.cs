namespace Ixritec.BusinessLayer.Attachments
{
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Activities.ActivityReport.Dispositions;
    using Ixritec.BusinessLayer.Activities.EntryCalendar;
    using Ixritec.BusinessLayer.ActivityPlanUsers;
    using Ixritec.BusinessLayer.Attachments;
    using Ixritec.BusinessLayer.Authentication;
    using Ixritec.BusinessLayer.Calendars;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.CustomerActivityPlans;
    using Ixritec.BusinessLayer.CustomerActivityPlans.CustomerActivityPlanCycleEntries;
    using Ixritec.BusinessLayer.CustomerAttachmentIndividualPermissions;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Customers.BillingFileExports;
    using Ixritec.BusinessLayer.Customers.CustomerContacts;
    using Ixritec.BusinessLayer.Customers.CustomerGroups;
    using Ixritec.BusinessLayer.Customers.CustomersForCollection;
    using Ixritec.BusinessLayer.Customers.CustomersList;
    using Ixritec.BusinessLayer.Customers.CustomerWorkflowTasks;
    using Ixritec.BusinessLayer.CustomerSalesRegions;
    using Ixritec.BusinessLayer.CustomerSurveys.CustomerSurveyActivityEvaluations;
    using Ixritec.BusinessLayer.CustomerSurveys.CustomerSurveyEvaluations;
    using Ixritec.BusinessLayer.CustomerVisitCancellations;
    using Ixritec.BusinessLayer.DocAdmin.CustomerComment;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
    using Ixritec.BusinessLayer.Infrastructure.Utils;
    using Ixritec.BusinessLayer.Infrastructure.VisidatNetCloud;
    using Ixritec.BusinessLayer.Infrastructure.VisidatNetCloud.RestClient;
    using Ixritec.BusinessLayer.Infrastructure.VisidatNetCloud.SqlObjectAPI;
    using Ixritec.BusinessLayer.Infrastructure.VisidatNetCloud.SqlObjectAPI.SqlItem;
    using Ixritec.BusinessLayer.Infrastructure.VisidatNetCloud.SqlObjectAPI.WhereStatements;
    using Ixritec.BusinessLayer.Infrastructure.WebServices;
    using Ixritec.BusinessLayer.MerchandisingPlacements;
    using Ixritec.BusinessLayer.Plans;
    using Ixritec.BusinessLayer.Plans.OfflinePlanData;
    using Ixritec.BusinessLayer.Products;
    using Ixritec.BusinessLayer.Products.ProductPrices;
    using Ixritec.BusinessLayer.PromotionalItems;
    using Ixritec.BusinessLayer.Purchase;
    using Ixritec.BusinessLayer.Purchase.Invoices;
    using Ixritec.BusinessLayer.Purchase.Invoices.InvoicePrinting;
    using Ixritec.BusinessLayer.PurchaseProLiveTrial;
    using Ixritec.BusinessLayer.Sales;
    using Ixritec.BusinessLayer.Sales.SaleActions;
    using Ixritec.BusinessLayer.Sales.SaleActions.MerchandisingSaleActions;
    using Ixritec.BusinessLayer.Sales.SaleActions.OrderSaleActions;
    using Ixritec.BusinessLayer.Sales.SaleInvoices;
    using Ixritec.BusinessLayer.Sales.SaleInvoices.SaleInvoicePrintings;
    using Ixritec.BusinessLayer.Sales.Stocks.StockDocuments;
    using Ixritec.BusinessLayer.SaleWithoutVisit;
    using Ixritec.BusinessLayer.SaleWithoutVisit.SaleWithoutVisitAttachmentIndividualPermissions;
    using Ixritec.BusinessLayer.SalesTeamCalendar;
    using Ixritec.BusinessLayer.Statistics;
    using Ixritec.BusinessLayer.Tasks;
    using Ixritec.BusinessLayer.Transaction;
    using Ixritec.BusinessLayer.Transaction.OfflineTransaction.BackgroundTask.AttachemntPrefetching;
    using Ixritec.BusinessLayer.Users;
    using Ixritec.BusinessLayer.WorkflowTasks;

    /// <summary>
    /// Wraps a collection filter building.
    /// </summary>
    public class AttachmentCollcetionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Applies full text filter on the collection.
        /// </summary>
        /// <param name="searchText">The full text search string.</param>
        public void FilterAttachmentsUsingFulltext(string searchText)
        {
            // A new search helper is created on every call; the filter it builds is kept by the
            // builder, not by this helper.
            var fullTextSearch = new FullTextSearchAttachments();
            // The filter is tied to the DL_ID column, so it only fits queries over DocLib keyed by
            // that column, as AttachmentCollection is. Each call adds another filter rather than
            // replacing an earlier one.
            this.AddFilter(fullTextSearch.GetFilter(searchText, "DL_ID"));
        }
    }
}
