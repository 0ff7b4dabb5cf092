/*
 * Extends the field presenter with bulk save and revert. Each one walks every group and field
 * inside a single job on CustomTaskScheduler and calls Save or RevertChanges on each field that is
 * not read-only. Only saving raises FieldsSaved, after the scheduled job has been awaited.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class EditableFieldsPresenter : FieldsPresenter
    {
        private readonly CollectionPresenter<FieldGroup> _groups;

        internal EditableFieldsPresenter(CollectionPresenter<FieldGroup> groups)
            : base(groups)
        {
            _groups = groups;
        }

        public virtual async Task SaveAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (FieldGroup fieldGroup in _groups)
                {
                    foreach (FieldBase field in fieldGroup.Fields)
                    {
                        // The cast relies on every field that reports IsReadOnly as false deriving
                        // from EditableFieldBase, as EditableField does; read-only Field types are
                        // skipped. The bool each Save returns is ignored.
                        if (!field.IsReadOnly)
                        {
                            ((EditableFieldBase)field).Save();
                        }
                    }
                }
            });
            // Raised once, even when no field had changes.
            OnFieldsSaved();
        }

        public virtual async Task RevertChangesAsync()
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (FieldGroup fieldGroup in _groups)
                {
                    foreach (FieldBase field in fieldGroup.Fields)
                    {
                        if (!field.IsReadOnly)
                        {
                            ((EditableFieldBase)field).RevertChanges();
                        }
                    }
                }
            });
        }

        internal event EventHandler FieldsSaved;

        protected void OnFieldsSaved()
        {
            FieldsSaved?.Invoke(this, EventArgs.Empty);
        }
    }
}
