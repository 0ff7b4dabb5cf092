/*
 * Discount field that reports asynchronously whether it is applied, and raises an event on change.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public interface IDiscountField
    {
        event EventHandler<bool> IsAppliedChanged;

        Task<bool> GetIsAppliedAsync();
    }
}
