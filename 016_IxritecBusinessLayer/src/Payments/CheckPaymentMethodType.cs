/*
 * Check payment method type that, on top of its historical base, can create new CheckPaymentMethod
 * instances bound to itself.
 */
namespace Ixritec.BusinessLayer.Payments {
  public class CheckPaymentMethodType : HistoricalCheckPaymentMethodType {
    internal CheckPaymentMethodType(int paymentTypeInternalId)
      : base(paymentTypeInternalId) { }


    public CheckPaymentMethod GetPaymentMethod() {
      return new CheckPaymentMethod(this);
    }
  }
}
