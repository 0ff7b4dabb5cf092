/*
 * Records one validation finding: how severe it is (Type) and which failure it was. Both values
 * are set at construction and can only be changed inside the assembly.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Customers
{
    public class OneTimeCustomerValidationResult
    {
        internal OneTimeCustomerValidationResult(
            ValidationResultType type, OneTimeCustomerValidationFailure identification)
        {
            Type = type;
            Identification = identification;
        }

        public ValidationResultType Type { get; internal set; }

        public OneTimeCustomerValidationFailure Identification { get; internal set; }
    }
}
