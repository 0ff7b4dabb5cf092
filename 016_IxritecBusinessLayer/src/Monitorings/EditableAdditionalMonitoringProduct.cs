/*
 * An additional product in an editable monitoring that moves between the NotAdded and Added
 * states. Add and Remove change the state, update the answer storage proxy, clear cached data and
 * then raise StateChanged, so listeners see storage that is already updated.
 */
using System;

namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Дополнительный мониторингуемый товар.
    /// </summary>
    public class EditableAdditionalMonitoringProduct : EditableMonitoringProduct
    {
        /// <summary>
        /// The same proxy passed to the base, kept here for inserting and removing this product.
        /// </summary>
        private readonly EditableMonitoringAnswerStorageProxy _editableMonitoringAnswerStorageProxy;

        internal EditableAdditionalMonitoringProduct(int productId, EditableMonitoringAnswerStorageProxy editableMonitoringAnswerStorageProxy, AdditionalMonitoringProductState state)
            : base(productId, editableMonitoringAnswerStorageProxy)
        {
            _editableMonitoringAnswerStorageProxy = editableMonitoringAnswerStorageProxy;
            State = state;
        }

        public override MonitoringProductType Type => MonitoringProductType.Additional;

        /// <summary>
        /// Состояние
        /// </summary>
        public AdditionalMonitoringProductState State { get; private set; }

        /// <summary>
        /// Добавление товара - из notAdded в added
        /// </summary>
        public void Add()
        {
            // Calling Add when the product is already Added does nothing and raises no event;
            // Remove behaves the same way for NotAdded.
            if (State.Equals(AdditionalMonitoringProductState.NotAdded))
            {
                State = AdditionalMonitoringProductState.Added;
                _editableMonitoringAnswerStorageProxy.InsertProduct(ProductInternalId);
                ClearCache();
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Удаление товара - из added в notAdded
        /// </summary>
        public void Remove()
        {
            if (State.Equals(AdditionalMonitoringProductState.Added))
            {
                State = AdditionalMonitoringProductState.NotAdded;
                _editableMonitoringAnswerStorageProxy.RemoveProduct(ProductInternalId);
                ClearCache();
                // Only removal triggers the share-of-shelf recalculation; Add does not call it.
                UpdateRecalculateHierarchyShareOfShelf();
                StateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Описывает изменение статуса добавления доп. товара.
        /// </summary>
        public event EventHandler StateChanged;
    }
}
