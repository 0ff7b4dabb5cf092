/*
 * Internal payment item that raises BudgetChanged and accepts a nullable validation result type.
 */
using System;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Payments
{
	internal interface IEditableBudgetPaymentItem : IPaymentItem
	{
		event EventHandler BudgetChanged;

		void SetValidationResultType(ValidationResultType? validationResultType);
	}
}
