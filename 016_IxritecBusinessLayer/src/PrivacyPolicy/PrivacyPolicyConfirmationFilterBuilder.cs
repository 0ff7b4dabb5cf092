/*
 * Filter builder for PrivacyPolicyConfirmationCollection.LoadItems. Its one method adds a
 * condition that keeps only confirmations made at or after a given moment.
 */
using System;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.PrivacyPolicy
{
    public class PrivacyPolicyConfirmationFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Filters

        /// <summary>
        /// Both sides go through datetime(...,'localtime') so they are compared on the same basis.
        /// The leading "and" joins the fragment to the collection's where clause.
        /// </summary>
        private const string PrivacyPolicyConfirmationStatement =
              @"
                                      and ((datetime(PrivacyPolicyConfirmation.PPC_Confirmed,'localtime') >= datetime(@dateFrom,'localtime')))";

        public void FilterPrivacyPolicyConfirmationFrom(DateTime dateFrom)
        {
            AddFilter(new Filter(PrivacyPolicyConfirmationStatement, new DbDateTimeParameter("dateFrom", dateFrom)));
        }

        #endregion
    }
}
