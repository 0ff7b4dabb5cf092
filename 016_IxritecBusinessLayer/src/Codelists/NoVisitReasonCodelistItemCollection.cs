/*
 * Restricts codelist items to the activity no-visit-reason codelist and adds a filter builder that
 * can drop items whose flag bit 1 is set.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Codelists
{
   public class NoVisitReasonCodelistItemCollection : CodelistItemCollection
   {
      private const string OnlyCodeListStatement =
         @"
         and Codelist.CL_ID = @clId";

      public NoVisitReasonCodelistItemCollection()
         : base(
            CodelistItemId.ActivityNoVisitReason)
      {
      }

      /// <summary>
      /// The new modifier hides the base overload, so callers pass this builder; it still offers
      /// the inherited sales-team filter.
      /// </summary>
      public new IEnumerable<int> LoadItems(NoVisitReasonCodelistItemCollectionFilterBuilder filterBuilder)
      {
         return base.LoadItems(filterBuilder);
      }
   }

   public class NoVisitReasonCodelistItemCollectionFilterBuilder : CodelistItemCollectionFilterBuilder
   {
      private const string OnlyWithoutFlag =
         @"
         and not ((Codelist.CL_Flags & @flag) = @flag)";

      public void FilterCodelistsWithoutMandatoryPhotoOnly()
      {
         AddFilter(
            new Infrastructure.Filter(
               OnlyWithoutFlag,
               new DbIntParameter("flag", 1)));
      }
   }
}
