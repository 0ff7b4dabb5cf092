/*
 * Editable decimal field tied to a discount id. It adds an applied flag that is loaded lazily
 * through a callback and then cached.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.Fields
{
  public class EditableDiscountDecimalField: DecimalEditableField, IDiscountField
  {
    private readonly Func<int, Task<bool>> _isAppliedFunc;
    private bool? _isApplied;

    internal EditableDiscountDecimalField(decimal? value, DecimalFieldName fieldName, int discountId, Func<int, Task<bool>> isAppliedFunc, Action<decimal?> save, Action<decimal?> revert, Func<decimal?, Task> setValue, int numberOfDigits, int numberOfDecimalPlaces, bool isNullable = true, CollectionPresenter<Range<decimal>> ranges = null)
      : base(value, fieldName, save, revert, setValue, numberOfDigits, numberOfDecimalPlaces, isNullable, ranges)
    {
      DiscountId = discountId;
      _isAppliedFunc = isAppliedFunc;
      _isApplied = null;
    }

    internal int DiscountId { get; }

    /// <summary>
    /// The callback runs only while the cache is empty; after that the cached flag is returned.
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
    /// Raises IsAppliedChanged only when the flag differs from the cache. Before the first load the
    /// cache is null, so any call fires the event and fills the cache, and GetIsAppliedAsync then
    /// skips the callback.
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
