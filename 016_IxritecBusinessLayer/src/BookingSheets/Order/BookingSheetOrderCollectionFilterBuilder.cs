/*
 * Builds SQL where-clause fragments that narrow a query over booking sheet order headers; each
 * public method adds exactly one Filter through the inherited AddFilter. The fragments defined
 * here open with "and", so they are appended after an existing condition of the surrounding query.
 * That query must already have BookingSheetOrderHeader in scope, and also BookingSheet for the
 * type and definition fragments, because they carry no join of their own. Single values are bound
 * as named parameters, while lists of ids, type codes or statuses are spliced into the macro
 * placeholders as comma-separated text. The type filter combines shared fragments about sync
 * state, payments and status into one OR branch per requested type.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Text;
   using Ixritec.BusinessLayer.Activities;
   using Ixritec.BusinessLayer.BookingSheets.Definition;
   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.SalesTeams;
   using Ixritec.BusinessLayer.Users;

   public class BookingSheetOrderCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
   {
      /// <summary>
      /// Placeholders that the list filters replace textually through string.Replace, so the values
      /// inside in(...) are literal text and not bound parameters.
      /// </summary>
      private const string BookingSheetDefinitionsMacro = "%definitions%";
      private const string BookingSheetDefinitionTypesMacro = "%definitionTypes%";
      private const string BookingSheetSalesTeamMacro = "%SalesTeams%";
      private const string BookingSheetCustomerMacro = "%Customer%";
      private const string BookingSheetOrderStatusesMacro = "%OrderStatuses%";

      /// <summary>
      /// Matches orders whose confirmer is the user, or, when nobody has confirmed, whose suggester
      /// is the user. Example: ConfirmedBy null and SuggestedBy 7 matches user 7, but ConfirmedBy 3
      /// and SuggestedBy 7 does not.
      /// </summary>
      private const string BookingSheetOrdersCreatedByUserStatement = @"
         and (   (BookingSheetOrderHeader.BSOH_ConfirmedBy = @userId)
              or (    (BookingSheetOrderHeader.BSOH_ConfirmedBy is null)
                  and (BookingSheetOrderHeader.BSOH_SuggestedBy = @userId)
                 )
             )";

      private const string OnlyDateStatement = @"
            and(     (      (BookingSheetOrderHeader.BSOH_DateConfirmed is not null) 
                        and (datetime(BookingSheetOrderHeader.BSOH_DateConfirmed,'localtime') >= datetime(@from,'localtime'))
                        and (datetime(BookingSheetOrderHeader.BSOH_DateConfirmed,'localtime') <= datetime(@till,'localtime'))
                     )
                or   (
                            (BookingSheetOrderHeader.BSOH_DateSuggested is not null) 
                        and (datetime(BookingSheetOrderHeader.BSOH_DateSuggested,'localtime') >= datetime(@from,'localtime'))
                        and (datetime(BookingSheetOrderHeader.BSOH_DateSuggested,'localtime') <= datetime(@till,'localtime'))
                     )  
               )";

      private const string OnlyCustomerStatement = @"
            and BookingSheetOrderHeader.CUS_ID in ("+BookingSheetCustomerMacro+")";

      private const string OnlyActivityStatement = @"
            and BookingSheetOrderHeader.APP_ID = @activityId";

      private const string OnlySalesTeamStatement = @"
            and BookingSheetOrderHeader.BS_ID in (select BookingSheet.BS_ID
                                                    from BookingSheet
                                                   where BookingSheet.ST_ID in(" + BookingSheetSalesTeamMacro + "))";

      /// <summary>
      /// The inner join on CustomerST matches the sheet's sales team and the order's customer, so
      /// an order without such a CustomerST row matches neither this fragment nor the one below.
      /// The test here requires every bit of the flag to be set, and the one below requires none of
      /// them.
      /// </summary>
      private const string OnlyWithDocumentBlockStatement = @"
            and BookingSheetOrderHeader.BS_ID in (select BookingSheet.BS_ID
                                                    from BookingSheet
                                                           join CustomerST on CustomerST.ST_ID = BookingSheet.ST_ID
                                                             and CustomerST.Cus_id = BookingSheetOrderHeader.CUS_ID 
                                                               and ((CustomerST.CST_FLAGS & @flagOrderBlock) = @flagOrderBlock))";

      private const string OnlyWithoutDocumentBlockStatement = @"
            and BookingSheetOrderHeader.BS_ID in (select BookingSheet.BS_ID
                                                    from BookingSheet
                                                           join CustomerST on CustomerST.ST_ID = BookingSheet.ST_ID
                                                             and CustomerST.Cus_id = BookingSheetOrderHeader.CUS_ID 
                                                               and ((CustomerST.CST_FLAGS & @flagOrderBlock) = 0))";

      public void FilterBookingSheetOrdersCreatedByUser(User creator)
      {
         // The parameter is named without "@" here, while the date filter passes "@from"; each
         // name is passed to DbIntParameter or DbDateTimeParameter exactly as written.
         AddFilter(new Filter(BookingSheetOrdersCreatedByUserStatement, new DbIntParameter("userId", creator.UserInternalId)));
      }

      public void FilterBookingSheetOrdersUsingFulltext(string searchText)
      {
         FullTextSearchBookingSheetDefinition definitionFulltextTable = new FullTextSearchBookingSheetDefinition();

         // The full-text table produces its own Filter, keyed to the BookingSheet.BS_ID column.
         AddFilter(definitionFulltextTable.GetFilter(searchText, "BookingSheet.BS_ID"));
      }

      public void FilterBookingSheetOrdersWithTypes(params BookingSheetType[] types)
      {
         // The statement names only the parameters its chosen types use, while the parameter array
         // always binds all five.
         AddFilter(new Filter(GetBookingSheetOrdersWithTypesStatement(types), GetBookingSheetOrdersWithTypesParams()));
      }

      private const string BookingSheetOrdersWithStatus = @"
         and BookingSheetOrderHeader.BSOH_Status = {0}";

      private const string BookingSheetOrdersWithoutStatus = @"
         and BookingSheetOrderHeader.BSOH_Status != {0}";

      /// <summary>
      /// Passes orders that are no longer in TemporaryBookingSheetOrders, or that have a payment
      /// item whose payment is not cancelled. Because the join is outer, a payment item with no
      /// Payment row also counts, since its cancel date reads as null.
      /// </summary>
      private const string BookingSheetOrdersWithPaydItemOrAfterSync = @"
         and (    not exists (select 1
                        from TemporaryBookingSheetOrders 
                        where TemporaryBookingSheetOrders.TBSOH_ID = BookingSheetOrderHeader.BSOH_ID) 
            or
                  exists (select 1
                        from PaymentItemBSO
                           left outer join Payment 
                              on Payment.PMT_ID = PaymentItemBSO.PMT_ID
                        where PaymentItemBSO.BSOH_ID = BookingSheetOrderHeader.BSOH_ID
                           and Payment.PMT_DateCancelled is null)
             )";

      /// <summary>
      /// This is the logical negation of the fragment above: still in the temporary table and with
      /// no live payment item.
      /// </summary>
      private const string BookingSheetOrdersWithoutPaydItemAndBeforeSync = @"
         and (    exists (select 1
                        from TemporaryBookingSheetOrders
                        where TemporaryBookingSheetOrders.TBSOH_ID = BookingSheetOrderHeader.BSOH_ID) 
            and
                  not exists (select 1
                        from PaymentItemBSO 
                           left outer join Payment 
                              on Payment.PMT_ID = PaymentItemBSO.PMT_ID
                        where PaymentItemBSO.BSOH_ID = BookingSheetOrderHeader.BSOH_ID
                           and Payment.PMT_DateCancelled is null)
             )";


      private const string BookingSheetOrdersBeforeSync = @"
         and exists (select 1
                     from TemporaryBookingSheetOrders
                     where TemporaryBookingSheetOrders.TBSOH_ID = BookingSheetOrderHeader.BSOH_ID)";

      private const string BookingSheetOrdersAfterSync = @"
         and not exists (select 1
                        from TemporaryBookingSheetOrders
                        where TemporaryBookingSheetOrders.TBSOH_ID = BookingSheetOrderHeader.BSOH_ID)";
      
      private const string BookingSheetOrdersWithDefinitionType = @"
         and BookingSheet.BS_IntType = {0}";

      private const string BookingSheetOrdersWithDefinitionTypes = @"
         and BookingSheet.BS_IntType in("+ BookingSheetDefinitionTypesMacro + ")";

      private const string BookingSheetOrdersWithDefinitions = @"
         and BookingSheet.BS_ID in("+ BookingSheetDefinitionsMacro + ")";


      public void FilterBookingSheetOrdersWithDefinition(params BookingSheetDefinition[] definitions)
      {
         // The internal ids are joined without quotes. Example: definitions with ids 4 and 9 give
         // "BookingSheet.BS_ID in(4,9)".
         AddFilter(new Filter(BookingSheetOrdersWithDefinitions.Replace(BookingSheetDefinitionsMacro,
            string.Join(",", definitions.Select(x => x.BookingSheetDefinitionInternalId)))));
      }

      public void FilterBookingSheetOrdersWithDefinitionTypes(params BookingSheetType[] definitionTypes)
      {
         BookingSheetDefinitionTypeToDbValueConverter converter = new BookingSheetDefinitionTypeToDbValueConverter();
         // Each converted type code is wrapped in single quotes before joining, because the codes
         // are compared as text.
         AddFilter(new Filter(BookingSheetOrdersWithDefinitionTypes.Replace(BookingSheetDefinitionTypesMacro,
            string.Join(",", definitionTypes.Select(x => "'" + converter.Convert(x) + "'")))));
      }

      public void FilterCancelledBookingSheetOders()
      {
         BookingSheetOrderStatusToDbValueConverter converter = new BookingSheetOrderStatusToDbValueConverter();

         // The Cancelled status is converted to its database value and bound as a parameter
         // instead of being placed in the SQL text.
         AddFilter(new Filter(string.Format(BookingSheetOrdersWithStatus, "@cancelStatusBookingSheetOrder"),
            new DbStringParameter("cancelStatusBookingSheetOrder", converter.Convert(BookingSheetOrderStatus.Cancelled), true)));
      }

      public void FilterNotCancelledBookingSheetOders()
      {
         BookingSheetOrderStatusToDbValueConverter converter = new BookingSheetOrderStatusToDbValueConverter();

         AddFilter(new Filter(string.Format(BookingSheetOrdersWithoutStatus, "@notCancelStatusBookingSheetOrder"),
            new DbStringParameter("notCancelStatusBookingSheetOrder", converter.Convert(BookingSheetOrderStatus.Cancelled), true)));
      }

      public void FilterBookingSheetOrderCreatedDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
      {
         // A missing lower bound becomes DateTime.MinValue, so the fragment, which always
         // references both parameters, never receives null.
         if (dateFrom == null)
         {
            dateFrom = DateTime.MinValue;
         }

         // A missing upper bound, or DateTime.MaxValue itself, is replaced by a value two days
         // before DateTime.MaxValue, so @till always carries a concrete date.
         if (dateTill == null || dateTill.Value.Equals(DateTime.MaxValue))
         {
            dateTill = DateTime.MaxValue.AddDays(-2);
         }

         AddFilter(new Filter(OnlyDateStatement,
            new DbDateTimeParameter("@from", dateFrom),
            new DbDateTimeParameter("@till", dateTill)));
      }

      public void FilterBookingSheetOrderCreatedForCustomers(params Customer[] customers)
      {
         AddFilter(new Filter(OnlyCustomerStatement.Replace(BookingSheetCustomerMacro, 
            string.Join(",", customers.Select(x => x.CustomerInternalId)))));
      }

      public void FilterBookingSheetOrderCreatedOnActivity(CustomerActivity activity)
      {
         AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
      }

      /// <summary>
      /// Builds the full set of status and type values that GetStatementForType can reference, each
      /// converted to its database form.
      /// </summary>
      private DbParameter[] GetBookingSheetOrdersWithTypesParams()
      {
         BookingSheetTypeToDbValueConverter bookingSheetTypeToDbValueConverter =
            new BookingSheetTypeToDbValueConverter();
         BookingSheetOrderStatusToDbValueConverter bookingSheetOrderStatusToDbValueConverter =
            new BookingSheetOrderStatusToDbValueConverter();

         List<DbParameter> resultingParams = new List<DbParameter>
         {
            new DbStringParameter("finalStatus", bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Final), true),
            new DbStringParameter("suggestedStatus", 
               bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Suggested), true),
            new DbStringParameter("cancelStatus", 
               bookingSheetOrderStatusToDbValueConverter.Convert(BookingSheetOrderStatus.Cancelled), true),
            new DbStringParameter("officialType", bookingSheetTypeToDbValueConverter.Convert(BookingSheetType.Official), true),
            new DbStringParameter("suggestedType", bookingSheetTypeToDbValueConverter.Convert(BookingSheetType.Suggested), true)
         };

         return resultingParams.ToArray();
      }

      private static string GetBookingSheetOrdersWithTypesStatement(IEnumerable<BookingSheetType> types)
      {
         StringBuilder statement = new StringBuilder();
         // The clause starts with an always-false term so that every requested type can be
         // appended with " or " without a special first case. With no types the result is " and (
         // 1<>1)", which matches no row. With two types it becomes " and ( 1<>1 or (...) or
         // (...))".
         statement.Append(" and ( 1<>1");

         foreach (BookingSheetType type in types)
         {
            statement.Append(" or ");
            statement.Append(GetStatementForType(type));
         }

         statement.Append(")");
         return statement.ToString();
      }

      /// <summary>
      /// Returns one parenthesised conjunction that opens with an always-true term, so every
      /// fragment can start with "and". A type the switch does not handle yields " ( 1=1  )", which
      /// matches every row.
      /// </summary>
      private static string GetStatementForType(BookingSheetType type)
      {
         string statement = " ( 1=1 ";

         switch (type)
         {
            case BookingSheetType.Official:

               // Official: an official sheet still before sync, with no live payment item, in
               // final status.
               statement += (string.Format(BookingSheetOrdersWithDefinitionType, "@officialType"))
                            + (BookingSheetOrdersWithoutPaydItemAndBeforeSync)
                            + (string.Format(BookingSheetOrdersWithStatus, "@finalStatus"));
               break;
            
            case BookingSheetType.FinalOfficial:

               // FinalOfficial: an official sheet that is synced or has a live payment item, in
               // any status, or an official sheet that is cancelled.
               statement += @" and (( 1=1 "
                            + (string.Format(BookingSheetOrdersWithDefinitionType, "@officialType"))
                            + (BookingSheetOrdersWithPaydItemOrAfterSync)
                            + @") or ( 1=1 "
                            + (string.Format(BookingSheetOrdersWithDefinitionType, "@officialType"))
                            + (string.Format(BookingSheetOrdersWithStatus, "@cancelStatus"))
                            + "))";
               break;
            case BookingSheetType.Suggested:

               // Suggested and FinalSuggested below both require suggested type and suggested
               // status; they differ only in whether the order is still in the temporary table.
               statement += (string.Format(BookingSheetOrdersWithDefinitionType, "@suggestedType"))
                            + (BookingSheetOrdersBeforeSync)
                            + (string.Format(BookingSheetOrdersWithStatus, "@suggestedStatus"));
               break;
            case BookingSheetType.FinalSuggested:

               statement += (string.Format(BookingSheetOrdersWithDefinitionType, "@suggestedType"))
                            + (BookingSheetOrdersAfterSync)
                            + (string.Format(BookingSheetOrdersWithStatus, "@suggestedStatus"));
               break;

            case BookingSheetType.ConfirmedSuggested:

               // ConfirmedSuggested mirrors Official, but for suggested sheets: before sync, no
               // live payment item, final status.
               statement += (string.Format(BookingSheetOrdersWithDefinitionType, "@suggestedType"))
                            + (BookingSheetOrdersWithoutPaydItemAndBeforeSync)
                            + (string.Format(BookingSheetOrdersWithStatus, "@finalStatus"));
               break;

            case BookingSheetType.FinalConfirmedSuggested:

               // FinalConfirmedSuggested: a suggested sheet in final status that is synced or has
               // a live payment item, or a suggested sheet that is cancelled.
               statement += @" and (( 1=1 "
                            + (string.Format(BookingSheetOrdersWithDefinitionType, "@suggestedType"))
                            + (BookingSheetOrdersWithPaydItemOrAfterSync)
                            + (string.Format(BookingSheetOrdersWithStatus, "@finalStatus"))
                            + @" ) or ( 1=1 "
                            + (string.Format(BookingSheetOrdersWithDefinitionType, "@suggestedType"))
                            + (string.Format(BookingSheetOrdersWithStatus, "@cancelStatus"))
                            + @" )) ";
               break;
         }

         statement += " )";

         return statement;
      }

      public void FilterBookingSheetOrdersBySalesTeam(params SalesTeam[] salesTeams)
      {
         // The sales team ids are spliced in unquoted, and the subquery keeps orders whose sheet
         // belongs to one of those teams.
         AddFilter(new Filter(OnlySalesTeamStatement.Replace(BookingSheetSalesTeamMacro,
            string.Join(",", salesTeams.Select(x => x.SalesTeamInternalId)))));
      }

      public void FilterBookingSheetOrdersCreatedOnCustomerWithDocumentBlock()
      {
         // The same flag constant is bound under the same parameter name for the block and
         // no-block variants; only the comparison in the statement differs.
         AddFilter(new Filter(OnlyWithDocumentBlockStatement,
            new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)));
      }

      public void FilterBookingSheetOrdersCreatedOnCustomerWithoutDocumentBlock()
      {
         AddFilter(new Filter(OnlyWithoutDocumentBlockStatement,
            new DbIntParameter("flagOrderBlock", CustomerSTData.FlagOrderingBlocked)));
      }

      /// <summary>
      /// Like the other list placeholders, this one is replaced with quoted, comma-separated text
      /// rather than bound parameters.
      /// </summary>
      private const string BookingSheetOrdersWithStatuses = @" and BookingSheetOrderHeader.BSOH_Status in("+ BookingSheetOrderStatusesMacro + ")";
      public void FilterOrdersWithStatuses(params BookingSheetOrderStatus[] statuses)
      {
         BookingSheetOrderStatusToDbValueConverter converter = new BookingSheetOrderStatusToDbValueConverter();

         // The statuses are joined with ", ", and each converted value is quoted. Example: two
         // statuses give "in('first', 'second')" with their database values in place of the names.
         AddFilter(new Filter(BookingSheetOrdersWithStatuses.Replace(BookingSheetOrderStatusesMacro,
            string.Join(", ", statuses.Select(x => "'" + converter.Convert(x) + "'")))));
      }
   }
}
