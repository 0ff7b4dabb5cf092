/*
 * Reads and writes per-customer campaign usage counts in MarkActUsage. Reading sums the usage of
 * one campaign and one customer over all orders. Saving first removes every usage row of the
 * order, then inserts one row for the given campaign.
 */
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Campaigns.Repository
{
    internal class CampaignRepository
    {
        private const string UsagePerCustomerStatement =
           "\r\n         select sum(MarkActUsage.MAU_Uses) as UsedCount" +
           "\r\n           from MarkActUsage" +
           "\r\n          where MarkActUsage.MA_ID = @campaignId" +
           "\r\n            and MarkActUsage.CUS_ID = @customerId";

        private const string SaveUsageCampaignStatement =
           "\r\n         insert into MarkActUsage(MA_ID, CUS_ID, ORD_TID, MAU_Uses) " +
           "\r\n         values (@campaignId, @customerId, @orderId, @usage)";

        private const string DeleteUsageCampaignStatement =
           "\r\n         delete from MarkActUsage\r\n          where MarkActUsage.ORD_TID = @orderId";

        /// <summary>
        /// Sums usage over all the customer's orders; with no rows the sum is null and the result
        /// is 0.
        /// </summary>
        internal int GetNumberOfUsesPerCustomer(Campaign campaign, Customer customer)
        {
            var countUsage = 0;

            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(UsagePerCustomerStatement, false,
                  new DbParameter[] { new DbIntParameter("customerId", customer.CustomerInternalId),
                                      new DbIntParameter("campaignId", campaign.CampaignInternalId) }))
            {
                if (dataReaderRow != null)
                {
                    countUsage = dataReaderRow.GetIntValue("UsedCount") ?? 0;
                }
            }

            return countUsage;
        }

        internal void SaveOrder(Campaign campaign, OrderDraft orderDraft, int usageCampaign)
        {
            // Removes all usage rows of this order, for every campaign, so saving the same order
            // again replaces its count instead of adding to it.
            DeleteOrderUsageCampaign(orderDraft.OrderInternalId);
            DatabaseContext.Current.Database.ExecuteNonQuery(SaveUsageCampaignStatement, false,
                   new DbParameter[] { new DbIntParameter("customerId", orderDraft.Customer.CustomerInternalId),
                                       new DbIntParameter("campaignId", campaign.CampaignInternalId) ,
                                       new DbIntParameter("orderId", orderDraft.OrderInternalId),
                                       new DbIntParameter("usage", usageCampaign)});
        }

        /// <summary>
        /// Deletes by order id alone, regardless of campaign or customer.
        /// </summary>
        internal void DeleteOrderUsageCampaign(int? orderInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteUsageCampaignStatement, false,
                   new DbParameter[] { new DbIntParameter("orderId", orderInternalId) });
        }
    }
}
