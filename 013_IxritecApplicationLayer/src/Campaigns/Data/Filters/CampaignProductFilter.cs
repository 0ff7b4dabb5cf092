/*
 * Narrows the product filter base so that applying a filter takes a caller-chosen builder type,
 * and holds an orderable setting value.
 */
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Campaigns.Data.Filters
{
    public abstract class CampaignProductFilter<TFilterBuilder> : CampaignProductFilterBase
    {
        internal abstract Task<bool> SetFilter(TFilterBuilder filter);
    }

    public class CampaignProductFilterSettingsValue
    {
        public CampaignProductOrderableFilterValueType OrderableValue { get; internal set; }
    }
}
