/*
 * Base of the built-in and custom receivable flags, holding the active state and a color. The
 * color is resolved from its configuration text once, at construction.
 */
using System;

namespace Ixritec.ApplicationLayer.ReceivablePayments.Configurations.ReceivableFlags
{
    public abstract class ReceivableFlag
    {
        private readonly bool _isActive;
        private readonly ReceivableFlagColors _color;

        protected ReceivableFlag(bool isActive, string color)
        {
            _isActive = isActive;
            _color = GetColorEnum(color);
        }

        public bool IsActive
        {
            get { return _isActive; }
        }

        public ReceivableFlagColors Color
        {
            get { return _color; }
        }

        private ReceivableFlagColors GetColorEnum(string colorText)
        {
            // An empty, null or whitespace color falls back to Red. Other text must name a member
            // exactly, because Enum.Parse is case-sensitive here; an unknown name throws
            // ArgumentException, and a numeric string is accepted as that number.
            ReceivableFlagColors result = ReceivableFlagColors.Red;
            if (!string.IsNullOrWhiteSpace(colorText))
            {
                result = (ReceivableFlagColors)Enum.Parse(typeof(ReceivableFlagColors), colorText);
            }
            return result;
        }
    }
}
