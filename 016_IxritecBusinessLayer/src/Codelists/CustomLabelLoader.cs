/*
 * Reads label texts from codelist 1 by key and caches them in a static dictionary that every
 * caller shares until ClearLabels empties it.
 */
namespace Ixritec.BusinessLayer.Codelists
{
   using System.Collections.Generic;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   internal class CustomLabelLoader
   {
      private static readonly Dictionary<int, string> _labelsCache =
         new Dictionary<int, string>();

      private const string LabelStatement =
         @"
         select Codelist.CL_TPARAM AS Label
           from Codelist
          where Codelist.CL_ID = 1
            and Codelist.CL_KEY = @LabelInternalId";

      internal static string GetLabel(CustomLabel label)
      {
         int labelInternalId = (int)label;

         // Whatever the scalar query returns, including a missing label, is cached, so that label
         // is not queried again until ClearLabels runs.
         if (!_labelsCache.ContainsKey(labelInternalId))
         {
            _labelsCache.Add(
               labelInternalId,
               DatabaseContext.Current.Database.ExecuteScalar<string>(
                  LabelStatement,
                  true,
                  new DbIntParameter("LabelInternalId", labelInternalId)));
         }

         return _labelsCache[labelInternalId];
      }

      /// <summary>
      /// Clear this after label texts change in the database; otherwise old texts are returned for
      /// the rest of the process.
      /// </summary>
      internal static void ClearLabels()
      {
         _labelsCache.Clear();
      }
   }
}
