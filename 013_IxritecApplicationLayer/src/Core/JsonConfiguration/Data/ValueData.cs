/*
 * The primary and secondary keyed values of a list item; either may be null.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class ValueData<TKey>
    {
        public BaseAttributeData<TKey> Primary { get; set; }

        public BaseAttributeData<TKey> Secondary { get; set; }
    }
}
