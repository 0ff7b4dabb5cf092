/*
 * Maps CompensationStatus values to the strings stored in the database and back. Cancelled is
 * stored as "Storno", not under its own name.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
   internal class CompensationStatusToDbValueConverter
   {
      private const string Accepted = "Accepted";
      private const string Cancelled = "Storno";
      private const string Created = "Created";
      private const string Delivered = "Delivered";
      private const string Draft = "Draft";

      private static readonly Dictionary<CompensationStatus, string> Items = new Dictionary<CompensationStatus, string>
      {
         { CompensationStatus.Accepted, Accepted },
         { CompensationStatus.Cancelled, Cancelled },
         { CompensationStatus.Created, Created },
         { CompensationStatus.Delivered, Delivered },
         { CompensationStatus.Draft, Draft }
      };

      internal string Convert(CompensationStatus status)
      {
         // A status missing from the table throws KeyNotFoundException.
         return Items[status];
      }

      internal CompensationStatus Convert(string status)
      {
         // Matching ignores case, so "draft" gives Draft; a null or unknown string matches
         // nothing, and First then throws InvalidOperationException.
         return Items.First(x => string.Compare(status, x.Value, System.StringComparison.OrdinalIgnoreCase) == 0).Key;
      }
   }
}
