/*
 * Base for campaign product filters: subclasses report their type and whether they are active, can
 * clear their value, and raise ValueChanged to tell listeners.
 */
using System;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public abstract class CampaignProductFilterBase
    {
        public abstract CampaignProductFilterType Type { get; }
        public abstract bool IsActive { get; }
        internal abstract bool HasAvailableItems { get; }
        public abstract void ClearValue();

        public event EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            // The local copy ensures the invoked delegate is the one checked for null.
            var handler = ValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        internal abstract bool WasChanged { get; }
    }
}
