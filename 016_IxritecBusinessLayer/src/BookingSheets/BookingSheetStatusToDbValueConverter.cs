/*
 * Converts between BookingSheetStatus values and their database strings in both directions. The
 * four table entries use the enum member names as their text. An unmapped status throws
 * KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;

namespace Ixritec.BusinessLayer.BookingSheets
{
	internal class BookingSheetStatusToDbValueConverter
	{
		private const string Draft = "Draft";
		private const string Approved = "Approved";
		private const string Rejected = "Rejected";
		private const string WaitingForApproval = "WaitingForApproval";

		private static readonly Dictionary<BookingSheetStatus, string> Items = new Dictionary<BookingSheetStatus, string>
		{
			{ BookingSheetStatus.Draft, Draft },
			{ BookingSheetStatus.Approved, Approved },
			{ BookingSheetStatus.Rejected, Rejected },
			{ BookingSheetStatus.WaitingForApproval, WaitingForApproval }
		};

		internal string Convert(BookingSheetStatus bookingSheetStatus)
		{
			return Items[bookingSheetStatus];
		}

		/// <summary>
		/// Ordinal comparison that ignores case, so "waitingforapproval" and "WAITINGFORAPPROVAL"
		/// both match. An unknown or null string finds no entry, and First then throws
		/// InvalidOperationException.
		/// </summary>
		internal BookingSheetStatus Convert(string bookingSheetStatus)
		{
			return Items.First(x => String.Compare(bookingSheetStatus, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
		}
	}
}
