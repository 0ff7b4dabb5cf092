/*
 * Maps RebateType values to the strings stored in the database and back. An enum value without an
 * entry throws KeyNotFoundException. The reverse lookup ignores case, so "fixedrate" gives
 * RebateType.FixedRate, and a string that matches no entry makes First throw
 * InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets
{
	public class BookingSheetRebateTypeToDbValueConverter
	{
		private const string VariableRate = "VariableRate";
		private const string FixedRate = "FixedRate";

		private static readonly Dictionary<RebateType, string> Items = new Dictionary<RebateType, string>
		{
			{ RebateType.VariableRate, VariableRate },
			{ RebateType.FixedRate, FixedRate }
		};

		internal string Convert(RebateType rebateType)
		{
			return Items[rebateType];
		}

		internal RebateType Convert(string rebateType)
		{
			return Items.First(x => String.Compare(rebateType, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
		}
	}
}
