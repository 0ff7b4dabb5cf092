/*
 * Holds one discount as read from or written to a description string: percentage or absolute type,
 * its value, and a manual flag, all set only by the constructor.
 */
using System;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
	internal class CompensationDiscount
	{
		internal CompensationDiscount(CompensationDiscountType valueType, Decimal value, Boolean isManual)
		{
			ValueType = valueType;
			Value = value;
			IsManual = isManual;
		}

		internal CompensationDiscountType ValueType
		{
			get;
			private set;
		}

		internal Decimal Value
		{
			get;
			private set;
		}

		internal Boolean IsManual
		{
			get;
			private set;
		}
	}
}
