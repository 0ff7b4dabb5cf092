/*
 * An optional title with the collection of fields shown under it, both fixed when the group is
 * created inside the assembly.
 */
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class FieldGroup
    {
        internal FieldGroup(
            string title,
            CollectionPresenter<FieldBase> fields)
        {
            Title = title;
            Fields = fields;
        }

        public string Title { get; private set; }
        public CollectionPresenter<FieldBase> Fields { get; private set; }
    }
}
