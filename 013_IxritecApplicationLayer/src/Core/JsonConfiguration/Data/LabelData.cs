/*
 * A label entry: a keyed value plus a background color string.
 */
namespace Ixritec.ApplicationLayer.Core.JsonConfiguration.Data
{
    public class LabelData<TKey> : BaseAttributeData<TKey>
    {
        public string BackgroundColor { get; set; }
    }
}
