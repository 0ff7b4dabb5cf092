/*
 * Maps the four TargetOperator values to fixed text for the database and back again. Both
 * directions use one static dictionary, so adding an operator needs only one new entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.StoreRatings.Repository
{
   internal class TargetOperatorToDbValueConverter
   {
      private const string TargetOperatorLessThan = "LessThan";
      private const string TargetOperatorLessThanOrEqual = "LessThanOrEqual";
      private const string TargetOperatorGreaterThan = "GreaterThan";
      private const string TargetOperatorGreaterThanOrEqual = "GreaterThanOrEqual";

      private static readonly Dictionary<TargetOperator, string> Items = new Dictionary<TargetOperator, string>
      {
         {TargetOperator.LessThan, TargetOperatorLessThan},
         {TargetOperator.LessThanOrEqual, TargetOperatorLessThanOrEqual},
         {TargetOperator.GreaterThan, TargetOperatorGreaterThan},
         {TargetOperator.GreaterThanOrEqual, TargetOperatorGreaterThanOrEqual}
      };

      internal string Convert(TargetOperator targetOperator)
      {
         // The dictionary indexer throws KeyNotFoundException for any enum value without an entry,
         // such as an integer cast to TargetOperator.
         return Items[targetOperator];
      }

      internal TargetOperator? Convert(string targetOperator)
      {
         // The match ignores case, so "lessthan" finds LessThan. A null or unknown string matches
         // nothing, and FirstOrDefault then returns a default pair whose Value is null.
         var item = Items.FirstOrDefault(x =>
            string.Compare(targetOperator, x.Value, StringComparison.OrdinalIgnoreCase) == 0);

         // The test is on Value, not Key, because the default Key is the enum's zero value, which
         // may be a real operator.
         if (item.Value == null)
            return null;

         return item.Key;
      }
   }
}
