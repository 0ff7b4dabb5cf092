/*
 * Holds one detail tab's key, used by ModuleDetailsConfiguration's tab list.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class ItemDetailTabsData<TKey>
    {
        public TKey Value { get; set; }
    }
}
