/*
 * One-from-many editable field whose options are manual discount values. It is keyed by a discount
 * id and carries an applied flag that is fetched by callback on first request and then cached.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Core.Fields
{
  public class EditableDiscountOneFromManyField : OneFromManyEditableField<ApplicableManualDiscountValueOption>, IDiscountField
  {
    private readonly Func<int, Task<bool>> _isAppliedFunc;
    private bool? _isApplied;

    internal EditableDiscountOneFromManyField(ApplicableManualDiscountValueOption value, OneFromManyFieldName fieldName, int discountId, Func<int, Task<bool>> isAppliedFunc, Action<ApplicableManualDiscountValueOption> save, Action<ApplicableManualDiscountValueOption> revert, Func<ApplicableManualDiscountValueOption, Task> setValue, Func<Task<CollectionPresenter<ApplicableManualDiscountValueOption>>> getPossibleValues) 
      : base(value, fieldName, save, revert, setValue, getPossibleValues)
    {
      DiscountId = discountId;
      _isAppliedFunc = isAppliedFunc;
      _isApplied = null;
    }

    internal int DiscountId { get; }

    /// <summary>
    /// Awaits _isAppliedFunc with DiscountId on the first call only; later calls return the stored
    /// result.
    /// </summary>
    public async Task<bool> GetIsAppliedAsync()
    {
      if (_isApplied == null)
      {
        var isApplied = await _isAppliedFunc(DiscountId);
        _isApplied = isApplied;
      }

      return _isApplied.Value;
    }

    public event EventHandler<bool> IsAppliedChanged;

    /// <summary>
    /// Updates the cache and notifies subscribers only on a real change. A call made before any
    /// load always counts as a change because the cache starts as null.
    /// </summary>
    internal void OnIsAppliedChanged(bool isApplied)
    {
      if (_isApplied != isApplied)
      {
        _isApplied = isApplied;
        IsAppliedChanged?.Invoke(this, _isApplied.Value);
      }
    }
  }
}
