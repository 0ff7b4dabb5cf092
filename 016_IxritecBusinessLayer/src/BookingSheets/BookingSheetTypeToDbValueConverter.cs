/*
 * Converts between BookingSheetType values and the strings stored in the database. The table pairs
 * each of the six types with its own name, and both directions go through that one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets
{
	internal class BookingSheetTypeToDbValueConverter
	{
		private const string Official = "Official";
		private const string FinalOfficial = "FinalOfficial";
		private const string Suggested = "Suggested";
		private const string FinalSuggested = "FinalSuggested";
		private const string ConfirmedSuggested = "ConfirmedSuggested";
		private const string FinalConfirmedSuggested = "FinalConfirmedSuggested";

		private static readonly Dictionary<BookingSheetType, string> Items = new Dictionary<BookingSheetType, string>
		{
			{ BookingSheetType.Official, Official },
			{ BookingSheetType.FinalOfficial, FinalOfficial },
			{ BookingSheetType.Suggested, Suggested },
			{ BookingSheetType.FinalSuggested, FinalSuggested },
			{ BookingSheetType.ConfirmedSuggested, ConfirmedSuggested },
			{ BookingSheetType.FinalConfirmedSuggested, FinalConfirmedSuggested }
		};

		/// <summary>
		/// Throws KeyNotFoundException for any BookingSheetType value that is not one of the six in
		/// the table.
		/// </summary>
		internal string Convert(BookingSheetType bookingSheetType)
		{
			return Items[bookingSheetType];
		}

		/// <summary>
		/// Matches ignoring case and returns the first entry that fits. A string that fits no entry
		/// makes First throw InvalidOperationException rather than return a default.
		/// </summary>
		internal BookingSheetType Convert(string bookingSheetType)
		{
			return Items.First(x => String.Compare(bookingSheetType, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
		}
	}
}
