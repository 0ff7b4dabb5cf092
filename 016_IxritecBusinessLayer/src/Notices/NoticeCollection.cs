/*
 * Lists the notices a customer and user may see. The base collection selects from Notice joined to
 * NoticeRecipient for the customer. It keeps only notices whose sales team is linked both to the
 * customer and to one of the user's sales teams, that are valid today and that have no route
 * assigned. Items are ordered unread first, then newest first. Load builds each Notice by id for
 * the same customer and user, and CreateNewNotice inserts an unsaved one.
 */
using System.Collections.Generic;

using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Notices
{
    public class NoticeCollection : BusinessObjectCollection<int, Notice>
    {
        /// <summary>
        /// The validity window is compared by date only, in local time, and a null bound leaves
        /// that side open. For example, a notice whose NTC_Till falls on the current date is still
        /// listed that day.
        /// </summary>
        private const string OnlyValidStatement =
         @" AND
             (   (date(substr(cast(Notice.NTC_Till as TEXT), 1, 10)) >= date(@currentDateTimeNotice,'localtime'))
              or 
                 (Notice.NTC_Till is NULL))
         and (   (date(substr(cast(Notice.NTC_From as TEXT), 1, 10)) <= date(@currentDateTimeNotice,'localtime'))
              or 
                 (Notice.NTC_From is NULL))";

        private const string OnlyCustomerStatement =
         @"
         join NoticeRecipient
           on NoticeRecipient.NTC_ID = Notice.NTC_ID
          and NoticeRecipient.CUS_ID = @recipientCustomerId";

        private const string OnlyNoticeSTStatement =
         @"
         and  Exists (select 1 from CustomerST
                        join User_TabST
                           on User_tabST.ST_ID = CustomerST.ST_ID
                              and User_tabST.Usr_id = @userId
                       where CustomerST.ST_ID = Notice.ST_ID
                              and CustomerST.Cus_id = @recipientCustomerId)";

        /// <summary>
        /// Joins on NoticeRecipient columns, so it must follow OnlyCustomerStatement in the table
        /// text built by the constructor.
        /// </summary>
        private const string NoticeReadStatusStatement =
         @"
         left outer join NoticeReadStatus
           on NoticeReadStatus.NTC_ID = NoticeRecipient.NTC_ID
          and NoticeReadStatus.CUS_ID = NoticeRecipient.CUS_ID
          and NoticeReadStatus.USR_ID = @userId";

        private const string NoticeRouteAvailabilityStatus =
         @"
         left outer join NoticeRouteAvailability
           on Notice.NTC_ID = NoticeRouteAvailability.NTC_ID";

        /// <summary>
        /// Because route rows are left-joined, a null ROU_ID means the notice has no route row.
        /// </summary>
        private const string OnlyNotAssignedToRoute =
         @"
         and NoticeRouteAvailability.ROU_ID is NULL";

        private readonly Customer _customer;

        private readonly User _user;

        /// <summary>
        /// The current time is taken once here, so every later load filters validity against that
        /// moment.
        /// </summary>
        internal NoticeCollection(Customer customer, User user)
            : base("Notice.NTC_ID", $@"Notice{OnlyCustomerStatement}{OnlyNoticeSTStatement}{NoticeReadStatusStatement}{NoticeRouteAvailabilityStatus}", $@"{OnlyValidStatement}{OnlyNotAssignedToRoute}",
                   new DbIntParameter("recipientCustomerId", customer.CustomerInternalId), new DbIntParameter("userId", user.UserInternalId), new DbDateTimeParameter("currentDateTimeNotice", CurrentDateTime.Instance.Get()))
        {
            // In SQLite's ascending order nulls sort first, so notices without a read row appear
            // together with those marked unread, ahead of read ones.
            SetItemsOrder(new SortingDescription("NoticeReadStatus.NS_Read", SortingDirection.Ascending), new SortingDescription("datetime(Notice.NTC_Created,'localtime')", SortingDirection.Descending));

            _customer = customer;
            _user = user;
        }

        public Notice GetNotice(int noticeInternalId)
        {
            return GetObjectByInternalId(noticeInternalId);
        }

        public Notice GetNoticeAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// The builder gets the customer and user parameters before the base applies its filters.
        /// Because this method hides the base method rather than overriding it, the parameters are
        /// set only when the call is made through a NoticeCollection reference.
        /// </summary>
        public new IEnumerable<int> LoadItems(NoticeCollectionFilterBuilder filterBuilder)
        {
            filterBuilder.SetParametersForFilter(_customer, _user);

            return base.LoadItems(filterBuilder);
        }

        public Notice CreateNewNotice()
        {
            var notice = new Notice(_customer, _user);

            InsertItem(notice);

            return notice;
        }

        protected override Notice Load(int primaryKey)
        {
            return new Notice(primaryKey, _customer, _user);
        }
    }
}
