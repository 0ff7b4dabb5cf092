/*
 * Holds the settings for an action created from a custom KPI exception. The creation type is fixed
 * at construction, while the subject, note, optional task priority and codelist type stay
 * settable.
 */
using Ixritec.BusinessLayer.Tasks;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.StoreRatings.Exceptions
{
    public class CustomKpiExceptionAction
    {
        public CustomKpiExceptionAction(CustomKpiExceptionActionCreationType creationType)
        {
            this.CreationType = creationType;
        }


        public CustomKpiExceptionActionCreationType CreationType { get; }
        public string Subject { get; set; }
        public string Note { get; set; }
        public TaskPriority? Priority { get; set; }
        public CodelistItem Type { get; set; }
    }
}
