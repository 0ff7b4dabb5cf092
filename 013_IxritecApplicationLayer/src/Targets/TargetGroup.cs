/*
 * Pairs a business-layer codelist item with a presented collection of targets. UniqueId and Name
 * read from the codelist item and return null when it is missing.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Targets
{
    public class TargetGroup
    {
        private readonly BusinessLayer.Codelists.CodelistItem _codelistItem;
        private readonly CollectionPresenter<Target> _targets;

        internal TargetGroup(BusinessLayer.Codelists.CodelistItem codelistItem, CollectionPresenter<Target> targets)
        {
            _codelistItem = codelistItem;
            _targets = targets;
        }

        public int? UniqueId
        {
            get
            {
                int? result = null;
                if (_codelistItem != null)
                {
                    result = _codelistItem.CodelistItemInternalId;
                }

                return result;
            }
        }

        public string Name
        {
            get
            {
                string result = null;
                if (_codelistItem != null)
                {
                    result = _codelistItem.Value;
                }

                return result;
            }
        }

        public CollectionPresenter<Target> Targets
        {
            get { return _targets; }
        }

        /// <summary>
        /// Groups are compared by UniqueId alone; their target collections play no part.
        /// </summary>
        public override bool Equals(object obj)
        {
            var result = false;
            var item = obj as TargetGroup;

            if (item != null)
            {
                var id = UniqueId;
                var itemUniqueId = item.UniqueId;

                // Lifted nullable comparison: two groups without a codelist item have null ids and
                // compare equal, while null against a number is unequal.
                result = id == itemUniqueId;
            }

            return result;
        }
    }
}
