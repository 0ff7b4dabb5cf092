/*
 * Compares business-layer objects with their application-layer counterparts, and also compares
 * nullable values, strings and byte arrays. In every object overload, two nulls are equal and one
 * null is unequal. Most domain pairs then match on internal id alone, while customer info compares
 * name and address fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.PaymentTerms;

namespace Ixritec.ApplicationLayer.Core
{
    internal class ValueComparer
    {
        internal bool Equals(int? x, int? y)
        {
            // This is the default nullable comparison: two nulls are equal, but null and 0 are
            // not.
            return EqualityComparer<int?>.Default.Equals(x, y);
        }

        internal bool Equals(decimal? x, decimal? y)
        {
            return EqualityComparer<decimal?>.Default.Equals(x, y);
        }

        internal bool Equals(DateTime? x, DateTime? y)
        {
            return EqualityComparer<DateTime?>.Default.Equals(x, y);
        }

        internal bool Equals(BusinessLayer.Customers.Customer x, Customer y)
        {
            return (x == null && y == null)
                || (x != null && y != null && x.CustomerInternalId == y.CustomerInternalId);
        }

        internal bool Equals(BusinessLayer.Codelists.CodelistItem x, Codelists.CodelistItem y)
        {
            return (x == null && y == null)
                || (x != null && y != null && x.CodelistItemInternalId == y.CodelistItemInternalId);
        }

        internal bool Equals(BusinessLayer.PaymentTerms.PaymentTerm x, PaymentTerms.PaymentTerm y)
        {
            return x == null && y == null || x != null && y != null && x.PaymentTermInternalId == y.PaymentTermInternalId;
        }

        internal bool Equals(BusinessLayer.Products.ProductPackage x, Products.ProductPackage y)
        {
            // The application-side id is read from y.BlProductPackage, so that must be set
            // whenever both arguments are non-null.
            return (x == null && y == null)
                || (x != null && y != null && x.ProductPackageInternalId == y.BlProductPackage.ProductPackageInternalId);
        }

        internal bool Equals(BusinessLayer.Budgets.Budget x, Budgets.Budget y)
        {
            // Both the budget id and the territory id must match, so the same budget in another
            // territory compares unequal. Both Territory objects must be set.
            return (x == null && y == null)
                || (x != null && y != null && x.BudgetInternalId == y.BlBudget.BudgetInternalId && x.Territory.TerritoryInternalId == y.BlBudget.Territory.TerritoryInternalId);
        }

        /// <summary>
        /// A full budget is compared as above; other budget data is matched by budget id only.
        /// </summary>
        internal bool Equals(BusinessLayer.Budgets.Budget x, Budgets.BudgetData y)
        {
            // The as-cast selects the overload at runtime even when the caller's static type is
            // BudgetData.
            var budget = y as Budgets.Budget;
            if (budget != null)
            {
                return Equals(x, budget);
            }

            return (x == null && y == null)
                || (x != null && y != null && x.BudgetInternalId == y.BudgetInternalId);
        }

        internal bool Equals(BusinessLayer.Customers.ICustomerInfo x, Customers.ICustomerInfo y)
        {
            // Only the four name fields, the two address fields, city, country, district, state
            // and zip count. The string comparisons are ordinal and case-sensitive.
            return (x == null && y == null)
                || (x != null && y != null
                    && x.Name == y.Name && x.Name2 == y.Name2 && x.Name3 == y.Name3 && x.Name4 == y.Name4
                    && x.Address1 == y.Address1 && x.Address2 == y.Address2
                    && x.City == y.City && x.Country == y.Country && x.District == y.District && x.State == y.State && x.Zip == y.Zip);
        }

        internal bool Equals(string x, string y)
        {
            // Null and empty count as equal. Otherwise the comparison is ordinal and
            // case-sensitive, so a and A differ.
            return (string.IsNullOrEmpty(x) && string.IsNullOrEmpty(y)) ||
                (!string.IsNullOrEmpty(x) && !string.IsNullOrEmpty(y) && x == y);
        }

        internal bool Equals(byte[] x, byte[] y)
        {
            // Two nulls are equal and two empty arrays are equal. Otherwise the elements are
            // compared in order.
            return (x != null && y != null && x.SequenceEqual(y)) || (x == null && y == null);
        }
    }
}
