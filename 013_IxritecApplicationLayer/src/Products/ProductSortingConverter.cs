/*
 * Converts the public sorting choices of three product lists into ProductSortingBuilder instances
 * that ProductCollection loading understands. Each overload starts from an empty builder and adds
 * one or two sortings for the chosen value. Every sequence-based choice adds name ascending after
 * its main sorting. Customer and sales teams are used only by the listing, power and valid-from
 * choices, which sort by data tied to that customer and those teams.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.ApplicationLayer.Products
{
    internal class ProductSortingConverter
    {
        /// <summary>
        /// Used by ProductPresenter.SetProductSorting. With no default case, a value not listed
        /// returns a builder with nothing added.
        /// </summary>
        internal ProductSortingBuilder GetSortingBuilder(ProductSorting sorting)
        {
            var sortingBuilder = new ProductSortingBuilder();
            switch (sorting)
            {
                case ProductSorting.ProductIdAscending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductIdDescending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Descending);
                    break;
                case ProductSorting.ProductNameAscending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ProductSorting.ProductNameDescending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Descending);
                    break;
                // Name ascending is added after the sequence-number sorting, in that order.
                case ProductSorting.ProductSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                // Name stays ascending even when the sequence number is descending.
                case ProductSorting.ProductSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
            }
            return sortingBuilder;
        }

        /// <summary>
        /// Repeats the six plain choices of the first overload and adds listing and power sequence
        /// choices, which pass the customer and sales teams through to the builder. The plain cases
        /// ignore those two arguments.
        /// </summary>
        internal ProductSortingBuilder GetSortingBuilder(PowerProductSorting sorting,
            Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            var sortingBuilder = new ProductSortingBuilder();
            switch (sorting)
            {
                case PowerProductSorting.ProductIdAscending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Ascending);
                    break;
                case PowerProductSorting.ProductIdDescending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Descending);
                    break;
                case PowerProductSorting.ProductNameAscending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case PowerProductSorting.ProductNameDescending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Descending);
                    break;
                case PowerProductSorting.ProductSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case PowerProductSorting.ProductSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                // Listing sequence number first, then name ascending, for either direction.
                case PowerProductSorting.ProductListingSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductListingSequenceNumber(customer, salesTeams,
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case PowerProductSorting.ProductListingSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductListingSequenceNumber(customer, salesTeams,
                        SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                // Power choices map to AddSortingByProductMinimumMustListSequenceNumber, still
                // followed by name ascending.
                case PowerProductSorting.ProductPowerSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductMinimumMustListSequenceNumber(customer, salesTeams,
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case PowerProductSorting.ProductPowerSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductMinimumMustListSequenceNumber(customer, salesTeams,
                        SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
            }
            return sortingBuilder;
        }

        /// <summary>
        /// Covers every choice of the power overload plus sorting by listing valid-from. Any value
        /// not listed returns an empty builder.
        /// </summary>
        internal ProductSortingBuilder GetSortingBuilder(ListedProductSorting sorting,
            Customer customer, IEnumerable<SalesTeam> salesTeams)
        {
            var sortingBuilder = new ProductSortingBuilder();
            switch (sorting)
            {
                case ListedProductSorting.ProductIdAscending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductIdDescending:
                    sortingBuilder.AddSortingByProductId(SortingDirection.Descending);
                    break;
                case ListedProductSorting.ProductNameAscending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductNameDescending:
                    sortingBuilder.AddSortingByProductName(SortingDirection.Descending);
                    break;
                case ListedProductSorting.ProductSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductSequenceNumber(SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductListingSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductListingSequenceNumber(customer, salesTeams,
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductListingSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductListingSequenceNumber(customer, salesTeams,
                        SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductPowerSequenceNumberAscending:
                    sortingBuilder.AddSortingByProductMinimumMustListSequenceNumber(customer, salesTeams,
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductPowerSequenceNumberDescending:
                    sortingBuilder.AddSortingByProductMinimumMustListSequenceNumber(customer, salesTeams,
                        SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                // Valid-from is resolved through the given customer and sales teams, then name
                // ascending is added as with the other listing-based choices.
                case ListedProductSorting.ProductListingValidFromAscending:
                    sortingBuilder.AddSortingByProductListingValidFrom(customer, salesTeams,
                        SortingDirection.Ascending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
                case ListedProductSorting.ProductListingValidFromDescending:
                    sortingBuilder.AddSortingByProductListingValidFrom(customer, salesTeams,
                        SortingDirection.Descending);
                    sortingBuilder.AddSortingByProductName(SortingDirection.Ascending);
                    break;
            }
            // The builder is new on each call, so callers may keep or replace it without affecting
            // other calls.
            return sortingBuilder;
        }
    }
}
