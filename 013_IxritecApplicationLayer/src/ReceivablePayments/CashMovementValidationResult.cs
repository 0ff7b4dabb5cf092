/*
 * Results of validating a cash movement: empty sum, overdrawn desk, sum above the maximum, or no
 * running trip.
 */
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Ixritec.BusinessLayer.ReceivablePayments;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
	public enum CashMovementValidationResult
	{
		Ok,
		SumIsEmpty,
		CashDeskWasOverdrawn,
		SumIsHigherAsMaximalAllowedSum,
		NoRunningTrip
	}
}
