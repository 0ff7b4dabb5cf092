/*
 * Codelist entry for an activity type, built from a business-layer or external codelist item and
 * marked as location-related or not.
 */
using Ixritec.ApplicationLayer.Codelists;

namespace Ixritec.ApplicationLayer.Activities
{
    public class ActivityTypeCodelistItem : CodelistItem
    {
        internal ActivityTypeCodelistItem(BusinessLayer.Codelists.CodelistItem codelistItem, bool isLocation)
                : base(codelistItem)
        {
            IsLocation = isLocation;
        }

        internal ActivityTypeCodelistItem(ExternalActivitySupport.ICodelistItem codelistItem, bool isLocation)
            : base(codelistItem)
        {
            IsLocation = isLocation;
        }

        /// <summary>
        /// Set only by either constructor and read-only afterwards.
        /// </summary>
        public bool IsLocation { get; }
    }
}
