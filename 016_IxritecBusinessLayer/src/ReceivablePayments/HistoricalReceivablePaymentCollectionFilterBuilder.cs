/*
 * Collects where-clause fragments that narrow a historical payment collection by date range,
 * full-text search, customers, status or activity. Each method adds one filter through AddFilter,
 * and the builder is then passed to the collection's LoadItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.ReceivablePayments
{
	public class HistoricalReceivablePaymentCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
	{
		const string OnlyDateStatement = @"
         and (   (datetime(ReceivablePayment.RP_Date,'localtime') >= datetime(@dateFrom,'localtime'))
              and(datetime(ReceivablePayment.RP_Date,'localtime') <= datetime(@dateTill,'localtime')))";

		const string OnlyCustomersStatement = @"
         and ReceivablePayment.CUS_ID in (@customerId)";

		const string OnlyStatusStatement = @"
         and ReceivablePayment.RP_Status = @status";

		const string OnlyActivityStatement = @"
         and ReceivablePayment.APP_ID = @activityId";

		/// <summary>
		/// Both bounds are inclusive and compared in local time. A missing start becomes
		/// DateTime.MinValue, and a missing end, or DateTime.MaxValue itself, becomes two days
		/// below DateTime.MaxValue.
		/// </summary>
		public void FilterHistoricalPaymentsWherePaymentDateIsBetween(DateTime? dateFrom, DateTime? dateTill)
		{
			if (!dateFrom.HasValue)
			{
				dateFrom = DateTime.MinValue;
			}

			if (!dateTill.HasValue || dateTill.Value.Equals(DateTime.MaxValue))
			{
				dateTill = (DateTime.MaxValue).AddDays(-2);
			}

			AddFilter(new Filter(OnlyDateStatement,
				new DbDateTimeParameter("@dateFrom", dateFrom),
				new DbDateTimeParameter("@dateTill", dateTill)));
		}

		public void FilterHistoricalPaymentsUsingFulltext(string searchText)
		{
			var fullTextSearchReceivablePayment = new FullTextSearchReceivablePayment();
			AddFilter(fullTextSearchReceivablePayment.GetFilter(searchText, "RP_TID"));
		}

		public void FilterHistoricalPaymentsForCustomers(IEnumerable<Customer> customers)
		{
			// The ids are inlined into the SQL, not passed as parameters. For example, ids 3 and 7
			// give "3,7,", the trailing comma is removed, and the clause becomes in (3,7). An
			// empty sequence adds 1 = 2, which matches no payment.
			var selectedCustomerIds = customers.Aggregate("", (current, customer) => current + customer.CustomerInternalId + ",");

			AddFilter(selectedCustomerIds != String.Empty ?
				new Filter(OnlyCustomersStatement.Replace("@customerId", selectedCustomerIds.Remove(selectedCustomerIds.Length - 1))) :
				new Filter(" and (1 = 2) "));
		}

		public void FilterHistoricalPaymentsWithStatus(ReceivablePaymentStatus status)
		{
			// The status enum is compared as its database identifier string.
			var converter = new ReceivablePaymentStatusConverter();
			AddFilter(new Filter(OnlyStatusStatement,
				new DbStringParameter("@status", converter.GetDbIdentifier(status), true)));
		}

		public void FilterHistoricalPaymentsCreatedOnActivity(CustomerActivity activity)
		{
			AddFilter(new Filter(OnlyActivityStatement,
				new DbIntParameter("activityId", activity.GetActivityInternalId())));
		}
	}
}
