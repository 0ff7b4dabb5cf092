using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents class for converting of BookingSheetOrderStatus to database value and vice versa
   /// </summary>
   internal class BookingSheetOrderStatusToDbValueConverter
   {
      #region private values

      /// <summary>
      /// Final is stored as "Confirmed", so the enum name and the stored value differ for that
      /// status.
      /// </summary>
      private static readonly Dictionary<BookingSheetOrderStatus, string> Items = new Dictionary<BookingSheetOrderStatus, string>
      {
         {BookingSheetOrderStatus.Suggested, Suggested},
         {BookingSheetOrderStatus.Cancelled, Cancelled},
         {BookingSheetOrderStatus.Final, Confirmed}
      };

      private const string Suggested = "Suggested";
      private const string Cancelled = "Cancelled";
      private const string Confirmed = "Confirmed";

      #endregion

      /// <summary>
      /// Converts BookingSheetOrderStatus to database value
      /// </summary>
      /// <param name="status">Instance of BookingSheetOrderStatus</param>
      /// <returns>String database value</returns>
      internal string Convert(BookingSheetOrderStatus status)
      {
         // A status without an entry here throws KeyNotFoundException.
         return Items[status];
      }
      /// <summary>
      /// Converts string database value to intance of BookingSheetOrderStatus
      /// </summary>
      /// <param name="status">String database value</param>
      /// <returns>Instance of BookingSheetOrderStatus</returns>
      internal BookingSheetOrderStatus Convert(string status)
      {
         // Reading is case-insensitive, so "confirmed" maps to Final; an unknown or null value
         // throws InvalidOperationException from First.
         return Items.First(x => String.Compare(status, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
      }
   }
}
