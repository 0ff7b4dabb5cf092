/*
 * Wholesaler picker for an editable order draft, built on the searchable single-selection field.
 * No save delegate is passed, so Save only moves the baseline. A chosen value goes straight to the
 * draft through SetWholesalerAsync, while reverting writes the original customer's underlying
 * record back onto the draft's order directly. Both search paths ask the draft for wholesalers and
 * then page the result into customers.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class WholesalerEditableField : OneFromManySearchEditableField<Customer>
    {
        private readonly EditableOrderDraft _editableOrderDraft;

        /// <summary>
        /// The lambdas capture the draft passed here, which is the same one kept in
        /// _editableOrderDraft.
        /// </summary>
        internal WholesalerEditableField(
            Customer value,
            EditableOrderDraft editableOrderDraft)
        : base(value, OneFromManyFieldName.Wholesaler, OneFromManySearchFieldName.Wholesaler, null,
            val => SaveWholesaler(editableOrderDraft, val),
            val => SaveWholesalerAsync(editableOrderDraft, val),
            (searchText, startIndex, length) => GetAvailableAllWholesalersAsync(editableOrderDraft, searchText, startIndex, length))
        {
            _editableOrderDraft = editableOrderDraft;
        }

        public override FieldType Type => FieldType.Wholesaler;

        /// <summary>
        /// Without paging the whole result is fetched, with start 0 and length equal to the
        /// result's Count.
        /// </summary>
        public async Task<CollectionPresenter<Customer>> GetAvailableRelatedWholesalersAsync(string searchText)
        {
            var availableRelatedWholesalers = await _editableOrderDraft.GetAvailableRelatedWholesalersAsync(searchText);
            return await availableRelatedWholesalers.GetCustomersAsync(0, availableRelatedWholesalers.Count);
        }
        public async Task<CollectionPresenter<Customer>> GetAvailableRelatedWholesalersAsync(string searchText, int startIndex, int length)
        {
            var availableRelatedWholesalers = await _editableOrderDraft.GetAvailableRelatedWholesalersAsync(searchText);
            return await availableRelatedWholesalers.GetCustomersAsync(startIndex, length);
        }

        /// <summary>
        /// Null paging falls back to the full list: with no start or length and 25 matches,
        /// GetCustomersAsync is called with 0 and 25.
        /// </summary>
        private static async Task<CollectionPresenter<Customer>> GetAvailableAllWholesalersAsync(
            EditableOrderDraft editableOrderDraft, string searchText, int? startIndex, int? length)
        {
            var availableAllWholesalers = await editableOrderDraft.GetAvailableAllWholesalersAsync(searchText);
            int realStartIndex = startIndex ?? 0;
            int realLength = length ?? availableAllWholesalers.Count;
            return await availableAllWholesalers.GetCustomersAsync(realStartIndex, realLength);
        }

        private static async Task SaveWholesalerAsync(EditableOrderDraft editableOrderDraft, Customer wholesaler)
        {
            await editableOrderDraft.SetWholesalerAsync(wholesaler);
        }

        private static void SaveWholesaler(EditableOrderDraft editableOrderDraft, Customer wholesaler)
        {
            // A null wholesaler clears the draft's wholesaler.
            editableOrderDraft.BlOrderDraft.Wholesaler = wholesaler?.BlCustomer;
        }
    }
}
