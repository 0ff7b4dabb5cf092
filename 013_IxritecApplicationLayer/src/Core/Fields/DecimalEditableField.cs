/*
 * Editable nullable decimal field that saves and reverts through callbacks like the other editable
 * fields. It also checks its value against optional allowed ranges, a maximum number of decimal
 * places and a maximum total digit count. Before a changed value reaches the save callback, both
 * validation and nullability are checked.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using System.Linq;
using Ixritec.ApplicationLayer.Infrastructure;

namespace Ixritec.ApplicationLayer.Core.Fields
{
  public class DecimalEditableField: EditableField<decimal?>, IDecimalField
  {
    private readonly Action<decimal?> _save;
    private readonly Action<decimal?> _revert;
    private readonly Func<decimal?, Task> _setValue;
    private readonly bool _isNullable;

    internal DecimalEditableField(decimal? value, DecimalFieldName fieldName, Action<decimal?> save, Action<decimal?> revert, Func<decimal?, Task> setValue, int numberOfDigits, int numberOfDecimalPlaces, bool isNullable = true, CollectionPresenter<Range<decimal>> ranges = null)
      : base(value)
    {
      _save = save;
      _revert = revert;
      _setValue = setValue;
      _isNullable = isNullable;
      Type = FieldType.Decimal;
      NumberOfDigits = numberOfDigits;
      NumberOfDecimalPlaces = numberOfDecimalPlaces;
      AllowedRanges = ranges;
      FieldName = fieldName;
    }

    public override FieldType Type { get; }
    public DecimalFieldName FieldName { get; }
    public bool IsNullable => _isNullable;

    public bool IsValueValid => HasAnswerValidRange && HasValidDecimalPlaces && HasValidNumbeOfDigits;

    public int NumberOfDigits { get; }
    public int NumberOfDecimalPlaces { get; }
    public CollectionPresenter<Range<decimal>> AllowedRanges { get; }

    /// <summary>
    /// True when the value is null or no ranges are given. Otherwise the value must fall inside at
    /// least one range, with both bounds inclusive.
    /// </summary>
    public bool HasAnswerValidRange
    {
      get
      {
        var hasValue = true;
        if (Value != null  && AllowedRanges != null && AllowedRanges.Count > 0)
        {
          hasValue = AllowedRanges.Any(range => range.Maximum >= Value && range.Minimum <= Value);
        }
        return hasValue;
      }
    }

    public bool HasValidDecimalPlaces
    {
      get
      {
        if (Value != null)
        {
          // decimal.GetBits element 3 holds the scale in bits 16–23, which is byte 2 of its
          // little-endian bytes. Trailing zeros count, so 1.50m has scale 2 and fails when
          // NumberOfDecimalPlaces is 1.
          var decimalPlaces = BitConverter.GetBytes(decimal.GetBits((decimal)Value)[3])[2];
          return decimalPlaces <= NumberOfDecimalPlaces;
        }

        return true;
      }
    }

    public bool HasValidNumbeOfDigits
    {
      get
      {
        if (Value != null)
        {
          // Counts integer-part digits as floor(log10(|v|) + 1). For example, 123.45 gives
          // floor(3.09) = 3, which is allowed when NumberOfDigits 5 minus 2 places leaves 3;
          // 1234.5 gives 4 and fails. Zero yields negative infinity and passes.
          var countDigits = Math.Floor(Math.Log10((double)Math.Abs((decimal)Value)) + 1) <= NumberOfDigits - NumberOfDecimalPlaces;

          return countDigits && HasValidDecimalPlaces;
        }
        return true;
      }
    }

    internal override bool Save()
    {
      bool wasSaved = WasValueChanged();
      if ((_save != null) && wasSaved)
      {
        // Validation runs only when a change is about to be saved. A throw skips SetOriginalValue
        // and leaves the change pending.
        if (!IsValueValid || (!Value.HasValue && !_isNullable))
        {
          throw new InvalidOperationException();
        }
        _save(Value);
      }

      SetOriginalValue(Value);

      return wasSaved;
    }

    internal override bool RevertChanges()
    {
      bool wasSaved = WasValueChanged();
      if ((_revert != null) && wasSaved)
      {
        _revert(OriginalValue);
      }

      SetValue(OriginalValue);
      return wasSaved;
    }

    protected override async Task SetNewValueAsync(decimal? newValue, decimal? oldValue)
    {
      if (_setValue != null)
      {
        if (!Value.HasValue && !_isNullable)
        {
          throw new InvalidOperationException();
        }
        await _setValue(newValue);
      }

      if (newValue != oldValue)
      {
        RaiseValueChanged();
      }
    }

    private bool WasValueChanged()
    {
      return Value != OriginalValue;
    }
  }
}
