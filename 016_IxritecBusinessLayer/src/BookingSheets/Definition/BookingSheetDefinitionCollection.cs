/*
 * Loads the booking sheet definitions that one customer and user may see, by giving the base
 * collection a where-clause built from SQL fragments and the parameters those fragments use. The
 * fragments keep only sheets that are assigned to the customer (directly, through a group valid
 * today, through a headquarters parent in the sales team, or to nobody), that sit in a sales team
 * shared by the user and the customer, that are valid today and not deactivated, and, unless asked
 * otherwise, that are not used as a task parameter. Load creates each item on demand by reading
 * the sheet's type and choosing the matching definition subclass. The configuration repository is
 * built on first use and then reused.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
    public class BookingSheetDefinitionCollection : BusinessObjectCollection<int, BookingSheetDefinition>
    {
        /// <summary>
        /// Drops sheets whose id is the command parameter of a booking-sheet task definition; this
        /// fragment is prepended only when the constructor is told to leave out task-linked sheets.
        /// </summary>
        private const string NotBookingSheetsLinkedToTask = @"
              and not exists(select 1
                            from TaskDefinition
                           where TaskDefinition.TD_Cmd = @taskCommandType
                             and TaskDefinition.TD_CmdParam = BookingSheet.BS_ID)";

        private const string BookingSheetOnlyCustomerStatement = @"
         and (   (BookingSheet.CUS_ID = @customerId) 
              or (BookingSheet.GRP_IDCus is not null
                  and exists (select 1 
                              from CusGroup
                              join GroupDefinition on GroupDefinition.GRP_ID = CusGroup.GRP_ID
                              where CusGroup.CUS_ID = @customerId
                              and CusGroup.GRP_ID = BookingSheet.GRP_IDCus
                              and Coalesce(date(GroupDefinition.GRP_From), date(@currentDateTimeBs)) <= date(@currentDateTimeBs) 
                              and Coalesce(date(GroupDefinition.GRP_Till), date(@currentDateTimeBs)) >= date(@currentDateTimeBs))) 
              or (BookingSheet.BS_CustomerHQ is not null
                    and exists ( select 1
                                  from CustomerSTParentChildView
                                  where CustomerSTParentChildView.ChildCusId = @cusId
                                     and CustomerSTParentChildView.SalesTeamId = BookingSheet.ST_ID
                                     and CustomerSTParentChildView.ParentCusId = BookingSheet.BS_CustomerHQ )
                 ) 
              or (    BookingSheet.CUS_ID is null 
                  and BookingSheet.GRP_IDCus is null
                  and BookingSheet.BS_CustomerHQ is null)
                 )";

        /// <summary>
        /// Compares dates only, and both bounds are inclusive, with a null bound left open; e.g. a
        /// sheet valid till 10 March is still listed at any time on 10 March.
        /// </summary>
        private const string OnlyValidBookingSheetStatement = @"
         and (   (date(BookingSheet.BS_ValidTill) >= date(@currentDateTimeBs))
              or 
                 (BookingSheet.BS_ValidTill is NULL))
         and (   (date(BookingSheet.BS_ValidFrom) <= date(@currentDateTimeBs))
              or 
                 (BookingSheet.BS_ValidFrom is NULL))";

        /// <summary>
        /// Requires the sheet to have a sales team that both the current user and the customer
        /// belong to, so this fragment excludes every sheet with no sales team.
        /// </summary>
        private const string BookingSheetOnlyStStatement = @"
         and ( BookingSheet.ST_ID is not null
               and exists (select 1 
                           from CustomerST
                              join User_TabST
                              on User_TabST.ST_ID = CustomerST.ST_ID
                                 and User_TabST.Usr_id = @usrId   
                                    and CustomerST.Cus_ID = @cusId
                                    and CustomerST.ST_ID = BookingSheet.ST_ID)
             )";

        private const string BookingSheetOnlyActivatedStatement = @"
         and BookingSheet.BS_Deactivated = 0";

        /// <summary>
        /// Reads only the stored type string, so Load can choose which definition class to
        /// construct.
        /// </summary>
        private const string BookingSheetTypeStatement = @"
         select BookingSheet.BS_IntType as IntType                
           from BookingSheet
          where BookingSheet.BS_ID = @bookingSheetId";

        private readonly Customer _customer;
        private readonly User _user;
        /// <summary>
        /// Null until one of the configuration getters runs InitBookingSheetConfigurationIfNeeded.
        /// </summary>
        private BookingSheetConfigurationRepository _bookingSheetConfigurationRepository;

        internal BookingSheetDefinitionCollection(Customer customer, User user, bool bookingSheetsLinkedToTask)
            : base("BS_ID", "BookingSheet",
                   (bookingSheetsLinkedToTask ?  "" : NotBookingSheetsLinkedToTask) +
                      BookingSheetOnlyCustomerStatement+
                      BookingSheetOnlyStStatement +
                      OnlyValidBookingSheetStatement +
                      BookingSheetOnlyActivatedStatement,
                   new DbIntParameter("customerId", customer.CustomerInternalId),
                   new DbIntParameter("cusId", customer.CustomerInternalId),
                   new DbIntParameter("usrId", user.UserInternalId),
                   new DbDateParameter("currentDateTimeBs", CurrentDateTime.Instance.Get()),
                   new DbIntParameter("taskCommandType", (int)TaskCommand.BookingSheet))
        {
            _customer = customer;
            _user = user;

            // The subquery yields 1 when the user has not seen the sheet for this customer, or has
            // no usage row for it, and 0 when the sheet has been seen. Unseen sheets therefore
            // come first, then the newest ValidFrom, then the name from A to Z.
            SetItemsOrder(new SortingDescription(@"
         coalesce((select not BookingSheetUsage.BSU_Seen
                     from BookingSheetUsage
                    where BookingSheetUsage.BS_ID = BookingSheet.BS_ID
                      and BookingSheetUsage.USR_ID = @usrId
                      and BookingSheetUsage.CUS_ID = @customerId limit 1), 1)", SortingDirection.Descending),
                          new SortingDescription("BookingSheet.BS_ValidFrom", SortingDirection.Descending),
                          new SortingDescription("BookingSheet.BS_Name", SortingDirection.Ascending));
        }

        public string GetActualConfigurationXml()
        {
            // Both getters make sure the repository exists before they read from it.
            InitBookingSheetConfigurationIfNeeded();
            return _bookingSheetConfigurationRepository.ConfigurationXml;
        }

        public string GetDefaultConfigurationXml()
        {
            InitBookingSheetConfigurationIfNeeded();
            return _bookingSheetConfigurationRepository.DefaultConfigurationXml;
        }

        public BookingSheetDefinition GetBookingSheetDefinition(int bookingSheetDefinitionInternalId)
        {
            return GetObjectByInternalId(bookingSheetDefinitionInternalId);
        }

        /// <summary>
        /// Rebuilds the order on every call and replaces the constructor's order. With
        /// useNewSorting set to false, the unseen-first key is left out and only ValidFrom
        /// descending and then name ascending apply.
        /// </summary>
        public IEnumerable<int> LoadItems(BookingSheetDefinitionCollectionFilterBuilder filterBuilder, bool useNewSorting = true)
        {
            var sorting = new List<SortingDescription>();
            if (useNewSorting)
            {
                sorting.Add(new SortingDescription(@"
         coalesce((select not BookingSheetUsage.BSU_Seen
                     from BookingSheetUsage
                    where BookingSheetUsage.BS_ID = BookingSheet.BS_ID
                      and BookingSheetUsage.USR_ID = @usrId
                      and BookingSheetUsage.CUS_ID = @customerId limit 1), 1)", SortingDirection.Descending));

            }
            sorting.AddRange(new[]
                            {
                                new SortingDescription("BookingSheet.BS_ValidFrom", SortingDirection.Descending),
                                new SortingDescription("BookingSheet.BS_Name", SortingDirection.Ascending)
                            });
            SetItemsOrder(sorting);
            return base.LoadItems(filterBuilder);
        }

        public BookingSheetDefinition GetBookingSheetDefinitionAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The base collection calls this whenever it needs the object for an id; the work is done
        /// in LoadBookingSheet.
        /// </summary>
        protected override BookingSheetDefinition Load(int bookingSheetDefinitionInternalId)
        {
            return LoadBookingSheet(bookingSheetDefinitionInternalId);
        }

        private BookingSheetDefinition LoadBookingSheet(int bookingSheetDefinitionInternalId)
        {
            var database = DatabaseContext.Current.Database;
            BookingSheetDefinition bookingSheetDefinitionToReturn;
            var bookingSheetTypeConverter = new BookingSheetTypeToDbValueConverter();
            using (var dataReaderRow = database.ExecuteQueryTopOne(BookingSheetTypeStatement, true,
                                                                   new DbIntParameter("bookingSheetId", bookingSheetDefinitionInternalId)))
            {
                // No row means that id does not exist in BookingSheet.
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                // Types other than Official and Suggested fall to the default branch and get the
                // plain base definition; every branch passes on the collection's customer and
                // user.
                switch (bookingSheetTypeConverter.Convert(dataReaderRow.GetStringValue("IntType", true)))
                {
                    case BookingSheetType.Official:
                        bookingSheetDefinitionToReturn = new OfficialBookingSheetDefinition(bookingSheetDefinitionInternalId, _customer, _user);
                        break;
                    case BookingSheetType.Suggested:
                        bookingSheetDefinitionToReturn = new SuggestedBookingSheetDefinition(bookingSheetDefinitionInternalId, _customer, _user);
                        break;
                    default:
                        bookingSheetDefinitionToReturn = new BookingSheetDefinition(bookingSheetDefinitionInternalId, _customer, _user);
                        break;
                }
            }
            return bookingSheetDefinitionToReturn;
        }

        /// <summary>
        /// Creates the repository on the first call only; later calls reuse the same instance.
        /// </summary>
        private void InitBookingSheetConfigurationIfNeeded()
        {
            if (_bookingSheetConfigurationRepository == null)
                _bookingSheetConfigurationRepository = new BookingSheetConfigurationRepository();
        }
    }
}
