/*
 * Reads every stored check payment number from the history table into a new list, one string per
 * row, with no filtering or ordering. The reader is disposed before the list is returned.
 */
namespace Ixritec.BusinessLayer.Payments.Repository
{
    using System.Collections.Generic;
    using System.Linq;
    using Infrastructure;
    using Infrastructure.Database;
    using Infrastructure.Database.DbWrappers;

    internal class PaymentHistoryNumbersRepository
    {
        private const string SelectCheckPaymentHistoryNumbersStatement = @"
         SELECT CheckPaymentNumberHistory.CHPMT_Number as CHPMT_Number
         from CheckPaymentNumberHistory";

        internal List<string> GetHistoryNumbers()
        {
            List<string> result = new List<string>();

            using (var reader = DatabaseContext.Current.Database.ExecuteQuery(SelectCheckPaymentHistoryNumbersStatement, false))
            {
                result.AddRange(reader.Select(row => row.GetStringValue("CHPMT_Number", true)));
            }

            return result;
        }
    }
}
