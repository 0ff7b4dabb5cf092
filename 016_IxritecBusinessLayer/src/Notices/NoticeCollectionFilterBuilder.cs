/*
 * Lets callers ask for unread notices only. The request is only a flag until
 * NoticeCollection.LoadItems calls SetParametersForFilter with its customer and user. That call
 * adds a condition that excludes notices the user has marked read for that customer.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Notices
{
    public class NoticeCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Notices with no read row, or with NS_Read other than 1, pass this filter. It uses its
        /// own parameter names, separate from those of NoticeCollection's base query.
        /// </summary>
        private const string OnlyFilterUnreadNoticesStatement =
         @"
         and Notice.NTC_ID not in (select NoticeReadStatus.NTC_ID 
                                     from NoticeReadStatus
                                    where NoticeReadStatus.CUS_ID = @readCustomerId
                                      and NoticeReadStatus.USR_ID = @readUserId
                                      and NoticeReadStatus.NS_Read = 1)";

        public void FilterUnreadNotices()
        {
            _unreadNoticesFilterApplied = true;
        }

        /// <summary>
        /// Adds the filter only when FilterUnreadNotices was called earlier; otherwise it leaves
        /// the builder unchanged.
        /// </summary>
        internal void SetParametersForFilter(Customer customer, User user)
        {
            if (_unreadNoticesFilterApplied)
            {
                AddFilter(new Filter(OnlyFilterUnreadNoticesStatement, 
                                     new DbIntParameter("readCustomerId", customer.CustomerInternalId), 
                                     new DbIntParameter("readUserId", user.UserInternalId)));
            }
        }

        private bool _unreadNoticesFilterApplied;
    }
}
