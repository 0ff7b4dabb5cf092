/*
 * Internal pair of a date and a nullable payments sum.
 */
using System;

namespace Ixritec.ApplicationLayer.Payments
{
    class PaymentsSumData
    {
        internal DateTime Date { get; set; }
        internal decimal? PaymentsSum { get; set; }
    }
}
