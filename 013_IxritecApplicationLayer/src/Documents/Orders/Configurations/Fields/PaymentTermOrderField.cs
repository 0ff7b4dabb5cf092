using System;
using Ixritec.ApplicationLayer.Core.Fields;
using Ixritec.ApplicationLayer.PaymentTerms;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    /// <summary>
    /// Payment term pick list of an order draft. It is enabled only when the configuration lets
    /// the term be changed, and it takes over the draft's term whenever the draft asks for a
    /// payment term refresh (the business layer changed it).
    /// </summary>
    internal class PaymentTermOrderField : OneFromManyEditableField<PaymentTerm>
    {
        private readonly EditableOrderDraft _editableOrderDraft;

        internal PaymentTermOrderField(PaymentTerm value, EditableOrderDraft editableOrderDraft)
            : base(value,
                   OneFromManyFieldName.PaymentTerm,
                   paymentTerm => editableOrderDraft.SetPaymentTerm(paymentTerm),
                   null,
                   editableOrderDraft.SetPaymentTermAsync,
                   editableOrderDraft.GetAvailablePaymentTermsAsync)
        {
            _editableOrderDraft = editableOrderDraft;
            IsEnabled = editableOrderDraft.IsPaymentTermEditable;
            _editableOrderDraft.PaymentTermRefreshNeeded += HandleEditableOrderDraftOnPaymentTermRefreshNeeded;
        }

        private async void HandleEditableOrderDraftOnPaymentTermRefreshNeeded(object sender, EventArgs e)
        {
            var paymentTerm = await _editableOrderDraft.GetPaymentTermAsync();
            SetValue(paymentTerm);
            SetOriginalValue(paymentTerm);
            RaiseValueChanged();
        }
    }
}
