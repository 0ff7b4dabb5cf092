/*
 * Adapts a business-layer custom KPI exception, whose label and configured actions decide how
 * tasks are created from it. Manual and automatic task creation each take the first action of the
 * matching creation type and pass it to GetCreationDataForTask. That method captures the action's
 * subject, note, priority and type in delegates, which fill macros from the value actions and the
 * item count when they are invoked. Manual creation returns data even when no manual action
 * exists, while automatic creation returns null in that case.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.StoreRatings;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public abstract class CustomKpiException<T> : KpiException
    {
        private readonly BusinessLayer.StoreRatings.CustomKpiException _customKpiException;
        private KpiExceptionMacroActionDelegate<T> _macroActionWithValue;
        /// <summary>
        /// May be null, in which case the target-based macro value is passed on as null.
        /// </summary>
        private KpiExceptionMacroActionDelegate<T> _macroActionWithValueAndTarget;

        internal CustomKpiException(BusinessLayer.StoreRatings.CustomKpiException customKpiException, StoreRatingRepository storeRatingRepository, ProductCategory productCategory, KpiExceptionMacroActionDelegate<T> noteActionWithValue, KpiExceptionMacroActionDelegate<T> noteActionWithValueAndTarget = null)
            : base(storeRatingRepository, productCategory)
        {
            _macroActionWithValue = noteActionWithValue;
            _macroActionWithValueAndTarget = noteActionWithValueAndTarget;
            _customKpiException = customKpiException;
        }

        public override string Label
        {
            get { return _customKpiException.Label; }
        }

        public KpiExceptionTaskCreationData<T> GetTaskCreationData()
        {
            // If no manual action exists, data is still built, with null subject, note, priority
            // and type.
            var exceptionAction = _customKpiException.KpiExceptionActions.FirstOrDefault(x => x.CreationType == BusinessLayer.StoreRatings.Exceptions.CustomKpiExceptionActionCreationType.Manual);
            return GetCreationDataForTask(exceptionAction);
        }

        internal KpiExceptionTaskCreationData<T> GetAutomaticTaskCreationData()
        {
            KpiExceptionTaskCreationData<T> result = null;

            // Only the first automatic action is used, and any later ones are ignored.
            var exceptionAction = _customKpiException.KpiExceptionActions.FirstOrDefault(x => x.CreationType == BusinessLayer.StoreRatings.Exceptions.CustomKpiExceptionActionCreationType.Automatic);

            if (exceptionAction != null)
            {
                result = GetCreationDataForTask(exceptionAction);
            }

            return result;
        }

        private KpiExceptionTaskCreationData<T> GetCreationDataForTask(BusinessLayer.StoreRatings.Exceptions.CustomKpiExceptionAction exceptionAction)
        {
            BusinessLayer.Codelists.CodelistItem type = null;
            Ixritec.BusinessLayer.Tasks.TaskPriority? taskPriority = null;
            string subject = null;
            string note     = null;

            // A null action leaves all four values null, so the resulting data carries no
            // template, priority or type.
            if (exceptionAction != null)
            {
                subject = exceptionAction.Subject;
                note = exceptionAction.Note;
                type = exceptionAction.Type;
                taskPriority = exceptionAction.Priority;
            }

            // Each delegate awaits the value action, and the value-and-target action when present,
            // on the same items, and then enumerates them again to count them. The priority is
            // cast to the application TaskPriority by its numeric value. The type is wrapped in an
            // application CodelistItem only when it is set.
            return new KpiExceptionTaskCreationData<T>(async items => GetTaskSubjectWithReplaceMacros(subject, await _macroActionWithValue(items), _macroActionWithValueAndTarget != null ? await  _macroActionWithValueAndTarget(items) : null, items.Count()),
                                                       async products => GetTaskNoteWithReplaceMacros(note, await _macroActionWithValue(products), _macroActionWithValueAndTarget != null ? await _macroActionWithValueAndTarget(products) : null, products.Count()),
                                                       (TaskPriority?)taskPriority,
                                                       type != null ? new CodelistItem(type) : null);
        }
    }
}
