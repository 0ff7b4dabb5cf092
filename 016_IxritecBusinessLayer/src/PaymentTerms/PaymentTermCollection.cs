/*
 * Collection of payment terms keyed by PT_ID of the PaymentTerm table; lookups by id or position
 * go to the base class, whose Load override builds each term from the master table.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.PaymentTerms {
  public class PaymentTermCollection : BusinessObjectCollection<int, PaymentTerm> {
    public PaymentTermCollection() : base("PT_ID", "PaymentTerm") { }

    public PaymentTerm GetPaymentTerm(int paymentTermInternalId) {
      return GetObjectByInternalId(paymentTermInternalId);
    }

    public PaymentTerm GetPaymentTermAtIndex(int index) {
      return GetObjectAtIndex(index);
    }

    protected override PaymentTerm Load(int primaryKey) {
      return new PaymentTerm(primaryKey);
    }
  }
}
