/*
 * Base for campaign-list filters: each subclass reports its type and whether it is active, can
 * clear its value, and writes its criteria into a collection filter builder asynchronously, while
 * listeners hear of value changes through ValueChanged.
 */
using System;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
using Ixritec.BusinessLayer.Campaigns;
    using System.Threading.Tasks;


    public abstract class CampaignFilter
    {
        internal abstract Task<bool> SetFilter(CampaignCollectionFilterBuilder filter);

        public abstract CampaignFilterType Type { get; }
        public abstract bool IsActive { get; }
        internal abstract bool HasAvailableItems { get; }
        public abstract void ClearValue();

        public event EventHandler ValueChanged;

        protected void OnValueChanged()
        {
            // Copying the event into a local before the null check means the delegate that gets
            // invoked is the one that was checked.
            var handler = ValueChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        internal abstract bool WasChanged { get; }
    }
}
