/*
 * Pairs a typed value with a label id and looks the label text up again through a label loader
 * each time Label is read; the loader serves repeat ids from its shared cache.
 */
namespace Ixritec.BusinessLayer.Infrastructure
{
    public class CustomField<TValue>
    {
        private readonly int _labelInternalId;
        private readonly CustomFieldLabelLoader _customFieldLabelLoader = new CustomFieldLabelLoader();

        internal CustomField(int labelInternalId, TValue value)
        {
            _labelInternalId = labelInternalId;
            Value = value;
        }

        public string Label
        {
            get { return _customFieldLabelLoader.Load(_labelInternalId); }
        }

        public TValue Value { get; set; }
    }
}
