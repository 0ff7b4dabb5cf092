/*
 * Holds the details of one check payment; the requirement settings of the check payment method
 * type it was created from decide which optional fields may be set.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Payments {
  public class CheckPaymentMethod : PaymentMethod {
    private string _bankName;
    private string _number;
    private string _photoName;

    internal CheckPaymentMethod(CheckPaymentMethodType paymentMethodType) {
      PaymentMethodType = paymentMethodType;
      // The check date defaults to the current time from CurrentDateTime and can still be changed.
      Date = CurrentDateTime.Instance.Get();
    }

    public CheckPaymentMethodType PaymentMethodType { get; }

    public string Number {
      get => _number;
      set {
        // Setting a field whose requirement type is Hidden throws, even when the value is null;
        // reading is not guarded, so a hidden field just returns its unset value.
        if (PaymentMethodType.NumberRequirementType == PaymentFieldRequirementType.Hidden)
          throw new InvalidOperationException(
            "Check number has requirement type set to hidden and cannot be set in this state");
        _number = value;
      }
    }

    public DateTime Date { get; set; }

    public string BankName {
      get => _bankName;
      set {
        // Same rule as Number, checked against BankRequirementType; PhotoName below uses
        // PhotoRequirementType.
        if (PaymentMethodType.BankRequirementType == PaymentFieldRequirementType.Hidden)
          throw new InvalidOperationException(
            "Bank name has requirement type set to hidden and cannot be set in this state");
        _bankName = value;
      }
    }

    public string PhotoName {
      get => _photoName;
      set {
        if (PaymentMethodType.PhotoRequirementType == PaymentFieldRequirementType.Hidden)
          throw new InvalidOperationException(
            "Photo name has requirement type set to hidden and cannot be set in this state");
        _photoName = value;
      }
    }

    public override PaymentMethodTypes Type => PaymentMethodTypes.Check;
  }
}
