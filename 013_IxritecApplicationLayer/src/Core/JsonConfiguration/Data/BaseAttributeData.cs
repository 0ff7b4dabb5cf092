/*
 * An attribute entry that adds a keyed Value to the empty-value flag.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class BaseAttributeData<TKey> : BaseEmptyAttributeData
    {
        public TKey Value { get; set; }
    }
}
