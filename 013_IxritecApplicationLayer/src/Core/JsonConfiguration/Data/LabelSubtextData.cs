/*
 * An attribute entry with a flag marking it as subtext.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class LabelSubtextData<TKey> : BaseAttributeData<TKey>
    {
        public bool IsSubtext { get; set; }
    }
}
