/*
 * Maps ComboProductConditionType values to the text stored in the database and back.
 */
namespace Ixritec.BusinessLayer.Products
{
    using System.Collections.Generic;
    using System.Linq;
    using System;

    internal class ComboProductConditionTypeToDbValueConverter {
        private const string PerCustomer = "Per customer";
        private const string PerTotal = "Per total";
        private const string PerActivity = "Per activity";

        static readonly Dictionary<ComboProductConditionType, string> Items = new Dictionary<ComboProductConditionType, string> {
			{ComboProductConditionType.PerTotal, PerTotal},
			{ComboProductConditionType.PerActivity, PerActivity},
			{ComboProductConditionType.PerCustomer, PerCustomer}
		};

        internal string Convert(ComboProductConditionType type) {
            // An enum value missing from Items throws KeyNotFoundException.
            return Items[type];
        }

        internal ComboProductConditionType Convert(string type) {
            // Matches ignoring case, so "per total" gives PerTotal; null or unknown text matches
            // nothing and First throws InvalidOperationException.
            return Items.First(x => String.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
