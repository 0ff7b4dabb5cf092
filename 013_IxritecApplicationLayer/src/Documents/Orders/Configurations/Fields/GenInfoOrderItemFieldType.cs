/*
 * Turns an order item's general info entry of a given type into a field, read-only for read-only
 * items and chosen by a flag for editable items. The asynchronous path used by quick entry is not
 * supported.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System.Linq;
    using System.Threading.Tasks;

    using Core.Fields;

    using GeneralInfo;

    using BusinessLayer.GeneralInfo;

    internal class GenInfoOrderItemFieldType : ConfigurationOrderItemFieldType
    {
        private readonly GenInfoFieldRepository _genInfoFieldRepository;

        public GenInfoOrderItemFieldType()
            : base("GeneralInfo")
        {
            _genInfoFieldRepository = new GenInfoFieldRepository();
        }

        /// <summary>
        /// Filters the item's general info to the type named by fieldIdParameter and wraps the
        /// first match as a read-only field; with no match it returns null.
        /// </summary>
        public override FieldBase GetField(string fieldIdParameter, ReadOnlyOrderItem orderItem)
        {
            FieldBase field = null;

            BusinessLayer.GeneralInfo.GenInfoCollection coll = orderItem.GenInfoCollection;
            var filterBuilder = new GenInfoCollectionFilterBuilder();
            filterBuilder.FilterOnlyGenInfoWithType(fieldIdParameter);

            coll.LoadItems(filterBuilder);
            GenInfo genInfo = coll.FirstOrDefault();

            if(genInfo != null)
            {
                field = _genInfoFieldRepository.GetReadOnlyField(genInfo);
            }

            return field;
        }
        
        /// <summary>
        /// Same lookup; readOnly picks between a read-only field and an editable one for the first
        /// matching entry.
        /// </summary>
        public override FieldBase GetField(string fieldIdParameter, EditableOrderItem orderItem, bool readOnly)
        {
            FieldBase field = null;

            BusinessLayer.GeneralInfo.GenInfoCollection coll = orderItem.GenInfoCollection;
            var filterBuilder = new GenInfoCollectionFilterBuilder();
            filterBuilder.FilterOnlyGenInfoWithType(fieldIdParameter);

            coll.LoadItems(filterBuilder);
            GenInfo genInfo = coll.FirstOrDefault();

            if(genInfo != null)
            {
                // With readOnly false the repository's GetField builds the editable field.
                field = readOnly
                    ? _genInfoFieldRepository.GetReadOnlyField(genInfo)
                    : _genInfoFieldRepository.GetField(genInfo); 
            }

            return field;
        }

        /// <summary>
        /// Throws, so this type cannot be used where fields are built from an OrderProductItemBase,
        /// such as quick entry.
        /// </summary>
        public override async Task<FieldBase> GetFieldAsync(OrderProductItemBase orderItem)
        {
            throw new System.NotSupportedException();
        }
    }
}
