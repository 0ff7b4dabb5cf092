/*
 * Computes two totals for a stored payment: one including taxes and one excluding them. A single
 * query returns one aggregate row for order items and one for booking-sheet items. The method adds
 * up the two rows in memory and returns the amount with taxes in Item1 and the amount without
 * taxes in Item2.
 */
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;
using System.Linq;

namespace Ixritec.BusinessLayer.Payments.Repository
{
    internal class PaymentTotalValueRepository
    {
        /// <summary>
        /// Each half has SUM but no GROUP BY, so it always yields exactly one row, holding NULL
        /// when the payment has no items of that kind. Order items add three tax columns, with a
        /// missing tax counting as 0. Booking-sheet items add only their value, so their two totals
        /// are equal. For example, an order item of 100 with taxes 22, NULL and NULL plus a
        /// booking-sheet item of 50 gives 172 and 150.
        /// </summary>
        const string SelectPaymentTotalValueStatement = @"         
         SELECT SUM(PaymentItemORD.PMTI_Value + coalesce(PaymentItemORD.PMTI_TaxS, 0) + coalesce(PaymentItemORD.PMTI_TaxS2, 0) + coalesce(PaymentItemORD.PMTI_TaxS3, 0)) as TotalValue,
                SUM(PaymentItemORD.PMTI_Value) as TotalValueWithoutVAT  
         FROM Payment
            left outer join PaymentItemORD
              on PaymentItemORD.PMT_ID = Payment.PMT_ID            
         WHERE Payment.PMT_ID = @paymentInternalId
         union all
         SELECT SUM(PaymentItemBSO.PMTI_Value) as TotalValue,
                SUM(PaymentItemBSO.PMTI_Value) as TotalValueWithoutVAT
         FROM Payment
            left outer join PaymentItemBSO
              on PaymentItemBSO.PMT_ID = Payment.PMT_ID
         WHERE Payment.PMT_ID = @paymentInternalId";

        internal System.Tuple<decimal, decimal> GetTotalValues(HistoricalPayment historicalPayment)
        {
            System.Tuple<decimal, decimal> totalValues;
            using (var dataReaders = DatabaseContext.Current.Database.ExecuteQuery(SelectPaymentTotalValueStatement,
                                                                                    true,
                                                                                    new DbIntParameter("paymentInternalId", historicalPayment.PaymentInternalId)))
            {
                // A NULL total from a half with no items counts as 0, so a payment with no items
                // returns (0, 0).
                decimal totalValue = dataReaders.Sum(dbDataReaderData => dbDataReaderData.GetDecimalValue("TotalValue") ?? default(decimal));
                decimal totalValueWithoutVAT = dataReaders.Sum(dbDataReaderData => dbDataReaderData.GetDecimalValue("TotalValueWithoutVAT") ?? default(decimal));
                totalValues = new System.Tuple<decimal, decimal>(totalValue, totalValueWithoutVAT);
            }

            return totalValues;
        }
    }
}
