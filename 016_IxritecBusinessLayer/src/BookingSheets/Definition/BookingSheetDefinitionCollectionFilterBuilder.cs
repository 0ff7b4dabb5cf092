/*
 * Collects optional extra conditions for BookingSheetDefinitionCollection.LoadItems. Each public
 * method appends one SQL fragment and its parameters through AddFilter, so combining several
 * methods narrows the result to sheets that meet all of them. Fragments that mention @usrId,
 * @customerId, @cusId or @currentDateTimeBs bind none of these names themselves and depend on the
 * parameters the collection's constructor supplies. Each codelist filter first checks that the
 * given item belongs to the matching booking-sheet codelist.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Order;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class BookingSheetDefinitionCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Each of the six codelist fragments compares one BS_CL column with the internal id of a
        /// codelist item.
        /// </summary>
        private const string OnlyBookingSheetDefinitionsWhereCodelist1Statement = @"
         and BookingSheet.BS_CL1 = @codelist1";

        private const string OnlyBookingSheetDefinitionsWhereCodelist2Statement = @"
         and BookingSheet.BS_CL2 = @codelist2";

        private const string OnlyBookingSheetDefinitionsWhereCodelist3Statement = @"
         and BookingSheet.BS_CL3 = @codelist3";

        private const string OnlyBookingSheetDefinitionsWhereCodelist4Statement = @"
         and BookingSheet.BS_CL4 = @codelist4";

        private const string OnlyBookingSheetDefinitionsWhereCodelist5Statement = @"
         and BookingSheet.BS_CL5 = @codelist5";

        private const string OnlyBookingSheetDefinitionsWhereCodelist6Statement = @"
         and BookingSheet.BS_CL6 = @codelist6";

        /// <summary>
        /// Keeps only sheets that the subquery maps to 1, meaning there is no usage row for this
        /// user and customer, or the row is marked as not seen.
        /// </summary>
        private const string OnlyNewBookingSheetDefinitionsStatement = @"
         and 
         coalesce((select not BookingSheetUsage.BSU_Seen
                     from BookingSheetUsage
                    where BookingSheetUsage.BS_ID = BookingSheet.BS_ID
                      and BookingSheetUsage.USR_ID = @usrId
                      and BookingSheetUsage.CUS_ID = @customerId limit 1), 1) = 1 ";

        /// <summary>
        /// Excludes a sheet that has already been answered on the activity, shown either by an
        /// order header for it in suggested or final status or by any log entry for that activity
        /// and sheet. A header in any other status does not exclude the sheet by itself.
        /// </summary>
        private const string OnlyNotAnsweredBookingSheetsOnActivityStatement = @"
         and not exists (select 1 
                           from BookingSheetOrderHeader
                          where BookingSheetOrderHeader.BS_ID = BookingSheet.BS_ID
                            and BookingSheetOrderHeader.APP_ID = @filterActivityId
                            and BookingSheetOrderHeader.BSOH_Status in (@suggestedStatus, @confirmedStatus)
                        )
         and not exists (select 1 
                           from BookingSheetLog
                          where BookingSheetLog.APP_ID = @filterActivityId
                            and BookingSheetLog.BS_ID = BookingSheet.BS_ID
                        )";

        /// <summary>
        /// Requires an active deployment of the sheet to this customer whose dates include today;
        /// dates are compared without time, and a null bound is open.
        /// </summary>
        private const string OnlyDeployedBookingSheetDefinitionsStatement = @"
         and exists (select 1 
                      from ActiveDeployment 
                    where BookingSheet.BS_ID = ActiveDeployment.BS_ID
                    and ActiveDeployment.CUS_ID = @cusId
                    and (   (date(ActiveDeployment.AD_ValidTill) >= date(@currentDateTimeBs))
                         or (ActiveDeployment.AD_ValidTill is NULL))
                    and (   (date(ActiveDeployment.AD_ValidFrom) <= date(@currentDateTimeBs))
                         or (ActiveDeployment.AD_ValidFrom is NULL)
                        ))";

        private const string OnlyEnabledBookingSheetDefinitionsStatement = @"
         and BookingSheet.BS_Enabled = 1";

        /// <summary>
        /// FullTextSearchBookingSheetDefinition handles the search text and the matching, and
        /// returns a filter keyed on BS_ID.
        /// </summary>
        public void FilterBookingSheetDefinitionsUsingFulltext(string searchText)
        {
            var fullTextSearchBookingSheetDefinition = new FullTextSearchBookingSheetDefinition();
            AddFilter(fullTextSearchBookingSheetDefinition.GetFilter(searchText, "BS_ID"));
        }

        public void FilterOnlyNewBookingSheetDefinitions()
        {
            // Applies as a condition the same unseen test that the collection uses as its first
            // sort key.
            AddFilter(new Filter(OnlyNewBookingSheetDefinitionsStatement));
        }

        public void FilterBookingSheetDefinitionsWhereCodelist1ValueIs(CodelistItem codelist1Value)
        {
            // Throws ArgumentException for an item from a different codelist, e.g. a codelist-2
            // item passed here; the same check guards each of the six codelist methods.
            if (codelist1Value.CodelistInternalId != (int)CodelistItemId.BookingSheetDefinitionCodelist1)
                throw new ArgumentException();

            AddFilter(new Filter(OnlyBookingSheetDefinitionsWhereCodelist1Statement,
                                 new DbIntParameter("codelist1", codelist1Value.CodelistItemInternalId)));
        }

        public void FilterBookingSheetDefinitionsWhereCodelist2ValueIs(CodelistItem codelist2Value)
        {
            if (codelist2Value.CodelistInternalId != (int)CodelistItemId.BookingSheetDefinitionCodelist2)
                throw new ArgumentException();
            AddFilter(new Filter(OnlyBookingSheetDefinitionsWhereCodelist2Statement,
                                 new DbIntParameter("codelist2", codelist2Value.CodelistItemInternalId)));
        }

        public void FilterBookingSheetDefinitionsWhereCodelist3ValueIs(CodelistItem codelist3Value)
        {
            if (codelist3Value.CodelistInternalId != (int)CodelistItemId.BookingSheetDefinitionCodelist3)
                throw new ArgumentException();
            AddFilter(new Filter(OnlyBookingSheetDefinitionsWhereCodelist3Statement,
                                 new DbIntParameter("codelist3", codelist3Value.CodelistItemInternalId)));
        }

        public void FilterBookingSheetDefinitionsWhereCodelist4ValueIs(CodelistItem codelist4Value)
        {
            if (codelist4Value.CodelistInternalId != (int)CodelistItemId.BookingSheetDefinitionCodelist4)
                throw new ArgumentException();
            AddFilter(new Filter(OnlyBookingSheetDefinitionsWhereCodelist4Statement,
                                 new DbIntParameter("codelist4", codelist4Value.CodelistItemInternalId)));
        }

        public void FilterBookingSheetDefinitionsWhereCodelist5ValueIs(CodelistItem codelist5Value)
        {
            if (codelist5Value.CodelistInternalId != (int)CodelistItemId.BookingSheetDefinitionCodelist5)
                throw new ArgumentException();
            AddFilter(new Filter(OnlyBookingSheetDefinitionsWhereCodelist5Statement,
                                 new DbIntParameter("codelist5", codelist5Value.CodelistItemInternalId)));
        }

        public void FilterBookingSheetDefinitionsWhereCodelist6ValueIs(CodelistItem codelist6Value)
        {
            if (codelist6Value.CodelistInternalId != (int)CodelistItemId.BookingSheetDefinitionCodelist6)
                throw new ArgumentException();
            AddFilter(new Filter(OnlyBookingSheetDefinitionsWhereCodelist6Statement,
                                 new DbIntParameter("codelist6", codelist6Value.CodelistItemInternalId)));
        }

        public void FilterBookingSheetDefinitionsNotAnsweredOnActivity(CustomerActivity activity)
        {
            var converter = new BookingSheetOrderStatusToDbValueConverter();
            // The statuses are bound as the database strings the converter returns, so the IN list
            // matches stored BSOH_Status values.
            AddFilter(new Filter(OnlyNotAnsweredBookingSheetsOnActivityStatement, new DbIntParameter("filterActivityId", activity.GetActivityInternalId()),
                                 new DbStringParameter("suggestedStatus", converter.Convert(BookingSheetOrderStatus.Suggested), true),
                                 new DbStringParameter("confirmedStatus", converter.Convert(BookingSheetOrderStatus.Final), true)));
        }

        public void FilterDeployedBookingSheetDefinitions()
        {
            // Binds no parameters of its own; @cusId and @currentDateTimeBs come from the
            // collection's constructor.
            AddFilter(new Filter(OnlyDeployedBookingSheetDefinitionsStatement));
        }

        public void FilterOnlyEnabledBookingSheetDefinitions()
        {
            AddFilter(new Filter(OnlyEnabledBookingSheetDefinitionsStatement));
        }
    }
}
