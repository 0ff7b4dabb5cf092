/*
 * Turns an order's general info entry of a given type into a field, read-only or editable, using a
 * shared GenInfoFieldRepository.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using Core.Fields;
    using GeneralInfo;

    using System.Linq;

    using BusinessLayer.GeneralInfo;

    internal class GenInfoOrderFieldType : ConfigurationOrderFieldType
    {
        private GenInfoFieldRepository _genInfoFieldRepository;

        internal GenInfoOrderFieldType()
            : base("GeneralInfo")
        {
            _genInfoFieldRepository = new GenInfoFieldRepository();
        }

        /// <summary>
        /// Loads the order's general info items filtered to the type named by fieldIdParameter and
        /// uses the first match; with no match it returns null.
        /// </summary>
        internal override FieldBase GetReadOnlyField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            BusinessLayer.GeneralInfo.GenInfoCollection coll = order.GenInfoCollection;
            var filterBuilder = new GenInfoCollectionFilterBuilder();
            filterBuilder.FilterOnlyGenInfoWithType(fieldIdParameter);

            // Loading happens on every call, so the collection reflects only the type just
            // requested.
            coll.LoadItems(filterBuilder);
            GenInfo genInfo = coll.FirstOrDefault();

            if(genInfo != null)
            {
                field = _genInfoFieldRepository.GetReadOnlyField(genInfo);
            }

            return field;
        }

        /// <summary>
        /// Same lookup as the read-only version, but the repository builds an editable field.
        /// </summary>
        internal override FieldBase GetEditableField(string fieldIdParameter, Order order)
        {
            FieldBase field = null;

            BusinessLayer.GeneralInfo.GenInfoCollection coll = order.GenInfoCollection;
            var filterBuilder = new GenInfoCollectionFilterBuilder();
            filterBuilder.FilterOnlyGenInfoWithType(fieldIdParameter);

            coll.LoadItems(filterBuilder);
            GenInfo genInfo = coll.FirstOrDefault();

            if(genInfo != null)
            {
                field = _genInfoFieldRepository.GetField(genInfo);
            }

            return field;
        }
    }
}
