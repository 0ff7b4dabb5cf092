/*
 * Translates each VatType to its stored string and back, using a single static table in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;

namespace Ixritec.BusinessLayer.Documents
{
    internal class VatTypesToDbValueConverter
    {
        private const string TypeOne = "VAT";

        private const string TypeTwo = "CUS_VAT2";

        private const string TypeThree = "CUS_VAT3";

        private static readonly Dictionary<VatType, string> Items =
            new Dictionary<VatType, string> {
                { VatType.TypeOne, TypeOne },
                { VatType.TypeTwo, TypeTwo },
                { VatType.TypeThree, TypeThree }
            };

        /// <summary>
        /// Throws KeyNotFoundException for a VatType that is not in the table.
        /// </summary>
        internal string Convert(VatType vatType)
        {
            return Items[vatType];
        }

        /// <summary>
        /// Matches case-insensitively, so "cus_vat2" gives TypeTwo. A string with no match, null
        /// included, makes First throw InvalidOperationException.
        /// </summary>
        internal VatType Convert(string vatType)
        {
            return Items.First(x => String.Compare(vatType, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
