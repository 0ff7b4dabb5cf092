/*
 * Wraps an editable nullable date that keeps an original value beside the current one and forwards
 * edits, saves and reverts to callbacks supplied by the caller. Saving and reverting compare the
 * two values and call the matching callback only on a real change, then line the values back up. A
 * non-nullable field throws InvalidOperationException if it is empty when a save or set callback
 * would run.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Fields
{
  public class DateEditableField: EditableField<DateTime?>, IDateField
  {
    private readonly Action _save;
    private readonly Action<DateTime?> _revert;
    private readonly Func<DateTime?, Task> _setValue;
    private readonly bool _isNullable;

    internal DateEditableField(DateTime? value, DateFieldName fieldName, Action save, Action<DateTime?> revert, Func<DateTime?, Task> setValue, bool isNullable = true)
      : base(value)
    {
      _save = save;
      _revert = revert;
      _setValue = setValue;
      _isNullable = isNullable;
      Type = FieldType.Date;
      FieldName = fieldName;
    }

    public override FieldType Type { get; }
    public DateFieldName FieldName { get; }
    public bool IsNullable => _isNullable;

    /// <summary>
    /// Returns whether the value differed from the original, even when _save is null. A throw skips
    /// SetOriginalValue, so the change stays pending.
    /// </summary>
    internal override bool Save()
    {
      bool wasSaved = WasValueChaged();
      if ((_save != null) && wasSaved)
      {
        if (!Value.HasValue && !_isNullable)
        {
          throw new InvalidOperationException();
        }
        _save();
      }

      SetOriginalValue(Value);

      return wasSaved;
    }

    internal override bool RevertChanges()
    {
      bool wasSaved = WasValueChaged();
      if ((_revert != null)  && wasSaved)
      {
        _revert(OriginalValue);
      }

      SetValue(OriginalValue);
      return wasSaved;
    }

    protected override async Task SetNewValueAsync(DateTime? newValue, DateTime? oldValue)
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

    /// <summary>
    /// Null against null counts as unchanged, and null against any date counts as changed.
    /// Otherwise the two dates are compared.
    /// </summary>
    private bool WasValueChaged()
    {
      var value = Value;
      var originalValue = OriginalValue;
      if (value.HasValue != originalValue.HasValue)
      {
        return true;
      }

      if (!value.HasValue)
      {
        return false;
      }

      return value.GetValueOrDefault() != originalValue.GetValueOrDefault();
    }
  }
}
