/*
 * Single-selection field whose selectable items come from one search delegate taking search text,
 * start index and length.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class OneFromManySearchEditableField<TValue> : OneFromManyEditableField<TValue>, IOneFromManySearchField
        where TValue : class
    {
        private readonly Func<string,int?,int?, Task<CollectionPresenter<TValue>>> _getPossibleValues;

        /// <summary>
        /// The provider given to the base calls the search delegate with all three arguments null,
        /// so the inherited parameterless GetPossibleValuesAsync asks for an unfiltered, unpaged
        /// list.
        /// </summary>
        internal OneFromManySearchEditableField(
            TValue value,
            OneFromManyFieldName fieldName,
            OneFromManySearchFieldName searchFieldName,
            Action<TValue> save,
            Action<TValue> revert,
            Func<TValue, Task> setValue,
            Func<string, int?, int?, Task<CollectionPresenter<TValue>>> getPossibleValues)
            : base(value, fieldName, save, revert, setValue, () => getPossibleValues(null,null,null))
        {
            SearchFieldName = searchFieldName;
            _getPossibleValues = getPossibleValues;
        }

        public OneFromManySearchFieldName SearchFieldName { get; }

        /// <summary>
        /// Overrides the Type that the base constructor stored, so this field reports
        /// OneFromManySearch.
        /// </summary>
        public override FieldType Type => FieldType.OneFromManySearch;

        /// <summary>
        /// Search without paging: start index and length are passed as null.
        /// </summary>
        public async Task<CollectionPresenter<TValue>> GetPossibleValuesAsync(string searchText) => await _getPossibleValues(searchText, null, null);
        public async Task<CollectionPresenter<TValue>> GetPossibleValuesAsync(string searchText, int startIndex, int length) => await _getPossibleValues(searchText, startIndex, length);
    }
}
