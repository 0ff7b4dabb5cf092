/*
 * Describes which receivables to select: an optional customer and the relation to it. The
 * parameterless constructor means no customer and ReceivableRelation.All; both values are fixed
 * after construction.
 */
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class ReceivableFilter
    {
        public ReceivableFilter()
        {
            Customer = null;
            Relation = ReceivableRelation.All;
        }

        public ReceivableFilter(Customer customer, ReceivableRelation receivableRelation)
        {
            Customer = customer;
            Relation = receivableRelation;
        }

        public Customer Customer { get; }
        public ReceivableRelation Relation { get; }
    }
}
