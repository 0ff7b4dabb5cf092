/*
 * Collects ORDER BY expressions for product queries together with the database parameters those
 * expressions reference. Callers add sort keys in priority order through the Add methods. The
 * customer-specific methods store an SQL fragment, register a customer id parameter and remember
 * the customer, and in some cases the sales teams. GetSortings then fills the ListedProducts and
 * MinimumMustListProducts tables for those remembered values before returning the expressions, and
 * GetDbParameters supplies the matching parameters for the same query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Products
{
    public class ProductSortingBuilder
    {
        /// <summary>
        /// 2147483648 is one above Int32.MaxValue, so products with no listing row, or a row
        /// without Seqno, sort after every real sequence number; when several of the given sales
        /// teams list the product, the inner order by with limit 1 keeps the smallest sequence
        /// number.
        /// </summary>
        private const string ListingSequenceNumberSortingField = @"
         coalesce((select coalesce(ListedProducts.Seqno,2147483648)
           from ListedProducts
          where ListedProducts.CustomerId = @listingCustomerId
            and ListedProducts.ProductId = Product.PRD_ID
            and ListedProducts.SalesTeamId in (@listingSalesTeamIs)
            order by coalesce(ListedProducts.Seqno,2147483648) limit 1),2147483648)";
        /// <summary>
        /// Same shape as the listing fragment but reads MinimumMustListProductsInternal, with its
        /// own parameter names so both sortings can appear in one query.
        /// </summary>
        private const string MinimumMustListSequenceNumberSortingField = @"
         coalesce((select coalesce(MinimumMustListProductsInternal.Seqno,2147483648)
           from MinimumMustListProductsInternal
          where MinimumMustListProductsInternal.CustomerId = @minimumMustListCustomerId
            and MinimumMustListProductsInternal.ProductId = Product.PRD_ID
            and MinimumMustListProductsInternal.SalesTeamId in (@minimumMustListSalesTeamIs)
            order by coalesce(MinimumMustListProductsInternal.Seqno,2147483648) limit 1),2147483648)";
        private const string ListingValidFromSortingField = @"
         coalesce((select coalesce(date(ListedProducts.ValidFrom), @listingValidFromNullValue)
           from ListedProducts
          where ListedProducts.CustomerId = @listingValidFromCustomerId
            and ListedProducts.ProductId = Product.PRD_ID
            and ListedProducts.SalesTeamId in (@listingValidFromSalesTeamIs)
            order by coalesce(date(ListedProducts.ValidFrom), '9999-01-01') limit 1), @listingValidFromNullValue)";

        /// <summary>
        /// Kept in insertion order, so the first added entry is the primary sort key.
        /// </summary>
        private readonly List<Infrastructure.SortingDescription> _sortings;
        private readonly List<DbParameter> _dbParameters = new List<DbParameter>();

        /// <summary>
        /// Set only by the matching Add method; a value here tells GetSortings which listing rows
        /// to insert.
        /// </summary>
        private int? _listedCustomerInternalIdListingSequenceNumber;
        private IEnumerable<SalesTeams.SalesTeam> _listedSalesTeamsListingSequenceNumber;

        private int? _listedCustomerInternalIdListingValidFrom;
        private IEnumerable<SalesTeams.SalesTeam> _listedSalesTeamsListingValidFrom;

        private int? _listedCustomerInternalIdListing;
        private IEnumerable<SalesTeams.SalesTeam> _listedSalesTeamsListing;

        /// <summary>
        /// Minimum-must-list sorting keeps only the customer, since its sales teams are written
        /// into the SQL text alone.
        /// </summary>
        private int? _minimumMustListCustomerInternalId;

        public ProductSortingBuilder()
        {
            _sortings = new List<Infrastructure.SortingDescription>();
        }

        public void AddSortingByProductName(SortingDirection direction)
        {
            _sortings.Add(new Infrastructure.SortingDescription("Product.PRD_NAME", direction));
        }

        public void AddSortingByProductId(SortingDirection direction)
        {
            // The null test comes first so products without a real ID form their own group instead
            // of mixing with numbered ones.
            _sortings.Add(new Infrastructure.SortingDescription("Product.PRD_REALID is null, Product.PRD_REALID", direction));
        }

        public void AddSortingByProductSequenceNumber(SortingDirection direction)
        {
            // Products without PRD_SeqNo get one above Int32.MaxValue, placing them after numbered
            // products when ascending.
            _sortings.Add(new Infrastructure.SortingDescription("coalesce(Product.PRD_SeqNo,2147483648)", direction));
        }
       
        public void AddSortingByProductListingSequenceNumber(Customers.Customer customer, IEnumerable<SalesTeams.SalesTeam> salesTeams, SortingDirection direction)
        {
            _listedCustomerInternalIdListingSequenceNumber = customer.CustomerInternalId;
            _listedSalesTeamsListingSequenceNumber = salesTeams;
            _dbParameters.Add(new DbIntParameter("listingCustomerId", customer.CustomerInternalId));
            // The sales team placeholder is replaced textually by a comma-separated id list rather
            // than bound as a parameter, e.g. teams 3 and 7 give "in (3, 7)".
            _sortings.Add(new Infrastructure.SortingDescription(ListingSequenceNumberSortingField.Replace("@listingSalesTeamIs", string.Join(", ", salesTeams.Select(x => x.SalesTeamInternalId))), direction));
        }

        public void AddSortingByProductMinimumMustListSequenceNumber(Customers.Customer customer, IEnumerable<SalesTeams.SalesTeam> salesTeams, SortingDirection direction)
        {
            _minimumMustListCustomerInternalId = customer.CustomerInternalId;
            _dbParameters.Add(new DbIntParameter("minimumMustListCustomerId", customer.CustomerInternalId));
            _sortings.Add(new Infrastructure.SortingDescription(MinimumMustListSequenceNumberSortingField.Replace("@minimumMustListSalesTeamIs", string.Join(", ", salesTeams.Select(x => x.SalesTeamInternalId))), direction));
        }

        public void AddSortingByProductListingValidFrom(Customers.Customer customer, IEnumerable<SalesTeams.SalesTeam> salesTeams, SortingDirection direction)
        {
            _listedCustomerInternalIdListingValidFrom = customer.CustomerInternalId;
            _listedSalesTeamsListingValidFrom = salesTeams;
            _dbParameters.Add(new DbIntParameter("listingValidFromCustomerId", customer.CustomerInternalId));
            // The null substitute is picked so unlisted products land last either way: near
            // DateTime.MaxValue when ascending, DateTime.MinValue when descending.
            switch (direction)
            {
                case SortingDirection.Ascending:
                    _dbParameters.Add(new DbDateParameter("listingValidFromNullValue", DateTime.MaxValue.AddDays(-2)));
                    break;
                case SortingDirection.Descending:
                    _dbParameters.Add(new DbDateParameter("listingValidFromNullValue", DateTime.MinValue));
                    break;
            }

            _sortings.Add(new Infrastructure.SortingDescription(ListingValidFromSortingField.Replace("@listingValidFromSalesTeamIs", string.Join(", ", salesTeams.Select(x => x.SalesTeamInternalId))), direction));
        }

        public void AddSortingByListing(Customers.Customer customer, SortingDirection direction)
        {
            _listedCustomerInternalIdListing = customer.CustomerInternalId;
            Infrastructure.SortingDescription sorting = null;
            // Both branches build the same expression and differ only in direction; listed
            // products score 0 and unlisted ones 1, so ascending puts listed products first.
            switch (direction)
            {
                case SortingDirection.Ascending:
                    sorting = new Infrastructure.SortingDescription("(case when ((select 1 from ListedProducts where ListedProducts.CustomerId=@customerListedProductsId and ListedProducts.ProductId=Product.PRD_ID) is null) then 1 else 0 end)", SortingDirection.Ascending);
                    break;
                case SortingDirection.Descending:
                    sorting = new Infrastructure.SortingDescription("(case when ((select 1 from ListedProducts where ListedProducts.CustomerId=@customerListedProductsId and ListedProducts.ProductId=Product.PRD_ID) is null) then 1 else 0 end)", SortingDirection.Descending);
                    break;
            }
            _dbParameters.Add(new DbIntParameter("customerListedProductsId", customer.CustomerInternalId));
            _sortings.Add(sorting);
        }

        /// <summary>
        /// Lets other code in the assembly add a prepared expression; a null parameter list adds
        /// only the expression.
        /// </summary>
        internal void AddSorting(Infrastructure.SortingDescription sortingDescription, List<DbParameter> dbParameters)
        {
            _sortings.Add(sortingDescription);
            if (dbParameters != null)
            {
                _dbParameters.AddRange(dbParameters);
            }
        }

        internal DbParameter[] GetDbParameters()
        {
            return _dbParameters.ToArray();
        }

        /// <summary>
        /// Not a pure getter: each call inserts rows for the remembered customers, so it must run
        /// before the query executes, and calling it again repeats the inserts.
        /// </summary>
        internal IEnumerable<Infrastructure.SortingDescription> GetSortings()
        {
            if (_listedCustomerInternalIdListingSequenceNumber.HasValue)
            {
                foreach (var s in _listedSalesTeamsListingSequenceNumber)
                {
                    ListedProducts.InsertListedProducts(_listedCustomerInternalIdListingSequenceNumber.Value, s.SalesTeamInternalId);
                }
            }

            if (_listedCustomerInternalIdListingValidFrom.HasValue)
            {
                foreach (var s in _listedSalesTeamsListingValidFrom)
                {
                    ListedProducts.InsertListedProducts(_listedCustomerInternalIdListingValidFrom.Value, s.SalesTeamInternalId);
                }
            }

            if (_listedCustomerInternalIdListing.HasValue)
            {
                // AddSortingByListing matches on customer only, so rows for all sales teams are
                // loaded.
                ListedProducts.InsertListedProductsAllSalesTeams(_listedCustomerInternalIdListing.Value);
            }

            if (_minimumMustListCustomerInternalId.HasValue)
            {
                // Passes null for the sales team, as this sorting keeps its sales teams only in
                // the SQL text.
                MinimumMustListProducts.InsertMinimumMustListProducts(_minimumMustListCustomerInternalId.Value, null);
            }

            return _sortings;
        }
    }
}
