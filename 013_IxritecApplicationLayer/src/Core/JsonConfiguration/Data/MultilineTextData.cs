/*
 * A keyed text entry with a MaxLines count; ListItemConfiguration uses it for the title.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class MultilineTextData<TKey> : BaseAttributeData<TKey>
    {
        public int MaxLines { get; set; }
    }
}
