/*
 * Presents grouped editable fields of an order product and saves them: SaveAsync runs each
 * non-read-only field's Save on the custom task scheduler and then signals completion through
 * OnFieldsSaved.
 */
namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.Fields
{
    using System.Threading.Tasks;

    using Core.AyncSupport;
    using Core.Fields;
    using Core.Presenters;

    public class EditableOrderProductFieldsPresenter : EditableFieldsPresenter
    {
        private readonly CollectionPresenter<FieldGroup> _groups;
        private readonly OrderProduct _orderProduct;

        internal EditableOrderProductFieldsPresenter(CollectionPresenter<FieldGroup> groups, OrderProduct orderProduct)
            : base(groups)
        {
            _groups = groups;
            _orderProduct = orderProduct;
        }

        /// <summary>
        /// Every group is walked in order; read-only fields are skipped, and OnFieldsSaved runs
        /// only after the whole scheduled loop has finished.
        /// </summary>
        public override async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (FieldGroup group in _groups)
                {
                    foreach (FieldBase field in group.Fields)
                    {
                        if (!field.IsReadOnly)
                        {
                            ((EditableFieldBase) field).Save();
                        }
                    }
                }
            });

            OnFieldsSaved();
        }
    }
}
