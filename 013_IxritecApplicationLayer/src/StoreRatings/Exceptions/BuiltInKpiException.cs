/*
 * Wraps a business-layer built-in KPI exception for the application layer. It copies that
 * exception's count and looks up, through the repository's formatter, a task subject template and
 * a label for the given built-in KPI type. GetTaskCreationData hands out delegates that run the
 * supplied note action over a set of items, and it leaves priority and type null.
 */
using System;
using System.Linq;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Tasks;
using Ixritec.BusinessLayer.StoreRatings;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class BuiltInKpiException<T> : KpiException
    {
        private readonly string _subject;
        private readonly string _label;
        private readonly KpiExceptionMacroActionDelegate<T> _noteAction;

        internal BuiltInKpiException(BusinessLayer.StoreRatings.BuiltInKpiException blException, StoreRatingRepository storeRatingRepository, ProductCategory productCategory, KeyPerformanceIndicatorBuiltInType keyPerformanceIndicatorBuiltInType, KpiExceptionMacroActionDelegate<T> noteAction)
            : base(storeRatingRepository, productCategory)
        {
            _noteAction = noteAction;
            _subject = storeRatingRepository.StoreRatingFormater.GetSubjectForTask(keyPerformanceIndicatorBuiltInType);
            _label = storeRatingRepository.StoreRatingFormater.GetLabelForBuiltInException(keyPerformanceIndicatorBuiltInType);
            Count = blException.Count;
        }
        
        public override string Label
        {
            get { return _label; }
        }
        
        public KpiExceptionTaskCreationData<T> GetTaskCreationData()
        {
            // The subject delegate fills the subject macros from the note action's result and the
            // item count, with no target value. The note delegate returns the note action's result
            // unchanged.
            return new KpiExceptionTaskCreationData<T>(async exceptions => GetTaskSubjectWithReplaceMacros(_subject, await _noteAction(exceptions), null, exceptions.Count()),
                                       async products => await _noteAction(products), null, null);
        }
    }
}
