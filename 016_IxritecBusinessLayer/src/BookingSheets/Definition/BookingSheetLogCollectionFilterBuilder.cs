/*
 * Builds the extra conditions passed to BookingSheetLogCollection.LoadItems. Every method adds one
 * clause that starts with "and", so calling several methods narrows the result further.
 */
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class BookingSheetLogCollectionFilterBuilder: BusinessObjectCollectionFilterBuilder
   {
      #region Public Methods

      public void FilterBookingSheetLogsCreatedByUser(Users.User creator)
      {
         // Matches on the creator's internal id only.
         AddFilter(new Filter(BookingSheetLogsCreatedByUserStatement, new DbIntParameter("userId", creator.UserInternalId)));
      }

      public void FilterBookingSheetLogsUsingFulltext(string searchText)
      {
         var fullTextSearchBookingSheetDefinition = new FullTextSearchBookingSheetDefinition();

         // The full-text filter is tied to BookingSheet.BS_ID, so matches are made per booking
         // sheet, not per log.
         AddFilter(fullTextSearchBookingSheetDefinition.GetFilter(searchText, "BookingSheet.BS_ID"));
      }

      public void FilterBookingSheetLogsWithDefinition(params BookingSheetDefinition[] definitions)
      {
         // The ids are written straight into the SQL text instead of being bound as parameters.
         // For example, definitions with ids 4 and 7 turn the clause into "in(4,7)".
         AddFilter(new Filter(BookingSheetLogsWithDefinitions.Replace(BookingSheetDefinitionsMacro, string.Join(",", definitions.Select(x => x.BookingSheetDefinitionInternalId)))));
      }

      public void FilterBookingSheetLogsCreatedOnActivity(CustomerActivity activity)
      {
         AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
      }

      #endregion

      #region Private code

      private const string BookingSheetDefinitionsMacro = "%definitions%";

      private const string BookingSheetLogsCreatedByUserStatement =
@"
         and BookingSheetLog.BSL_CreatedBy = @userId";

      private const string OnlyActivityStatement =
@"
            and BookingSheetLog.APP_ID = @activityId";

      private const string BookingSheetLogsWithDefinitions =
@"
         and BookingSheet.BS_ID in(%definitions%)";

      #endregion
   }
}
