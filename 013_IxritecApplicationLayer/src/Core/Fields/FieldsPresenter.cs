/*
 * Holds the field groups; AreGroupsVisible is true once any group has a non-null title, even an
 * empty string, and false when there are no groups.
 */
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Core.Fields
{
    public class FieldsPresenter
    {
        internal FieldsPresenter(CollectionPresenter<FieldGroup> groups)
        {
            FieldGroups = groups;
        }

        public bool AreGroupsVisible => FieldGroups.Any(x => x.Title != null);
        public CollectionPresenter<FieldGroup> FieldGroups { get; private set; }
    }
}
