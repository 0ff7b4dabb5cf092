/*
 * Base for fields the user can change: it keeps the current value next to the value last saved, so
 * subclasses can tell whether anything changed. SetValueAsync stores the new value first and then
 * hands the new and old values to the subclass hook, which passes them on and may raise
 * ValueChanged. Subclasses save and revert through SetOriginalValue and SetValue, which change
 * state without raising any event.
 */
using System;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public abstract class EditableField<TValue> : EditableFieldBase
    {
        /// <summary>
        /// The current and original values start equal, so a new field counts as unchanged; it also
        /// starts enabled and not automatically entered.
        /// </summary>
        internal EditableField(TValue value)
        {
            _value = value;
            OriginalValue = value;

            _isEnabled = true;
            _isAutomaticallyEntered = false;
        }

        private TValue _value;
        public TValue Value => _value;

        public override bool IsFilledValue => _value != null;
        public override bool IsReadOnly => false;
        public virtual bool UserCanModifyDirectly => true;

        private bool _isEnabled;
        public bool IsEnabled
        {
            get => _isEnabled;
            internal set
            {
                // The event is raised only on a real change; setting the same value raises
                // nothing.
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    RaiseIsEnabledChanged();
                }
            }
        }

        private bool _isAutomaticallyEntered;
        public bool IsAutomaticallyEntered
        {
            get => _isAutomaticallyEntered;
            internal set
            {
                if (_isAutomaticallyEntered != value)
                {
                    _isAutomaticallyEntered = value;
                    RaiseIsAutomaticallyEnteredChanged();
                }
            }
        }

        internal TValue OriginalValue { get; private set; }

        /// <summary>
        /// Because _value is replaced before the hook runs, the hook sees Value equal to newValue;
        /// if the hook throws, the new value stays stored.
        /// </summary>
        public async Task SetValueAsync(TValue newValue)
        {
            var oldValue = _value;
            _value = newValue;

            await SetNewValueAsync(newValue, oldValue);
        }

        protected abstract Task SetNewValueAsync(TValue newVvalue, TValue oldValue);

        protected void SetOriginalValue(TValue value)
        {
            OriginalValue = value;
        }

        protected void SetValue(TValue value)
        {
            _value = value;
        }

        protected void RaiseValueChanged()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }

        private void RaiseIsEnabledChanged()
        {
            IsEnabledChanged?.Invoke(this, _isEnabled);
        }

        private void RaiseIsAutomaticallyEnteredChanged()
        {
            IsAutomaticallyEnteredChanged?.Invoke(this, _isAutomaticallyEntered);
        }

        public event EventHandler ValueChanged;
        public event EventHandler<bool> IsEnabledChanged;
        public event EventHandler<bool> IsAutomaticallyEnteredChanged;
    }
}
