/*
 * Gives a read-only application-layer view of a business-layer custom KPI exception action,
 * exposing its subject and its creation type. The creation type is cast by numeric value, so the
 * two enums must keep matching values.
 */
using Ixritec.ApplicationLayer.Products;
using Ixritec.BusinessLayer.StoreRatings;
using Ixritec.BusinessLayer.StoreRatings.Exceptions;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    public class CustomKpiExceptionAction
    {
        private readonly BusinessLayer.StoreRatings.Exceptions.CustomKpiExceptionAction _customKpiException;

        internal CustomKpiExceptionAction(BusinessLayer.StoreRatings.Exceptions.CustomKpiExceptionAction customKpiExceptionAction)
        {
            _customKpiException = customKpiExceptionAction;
        }
   
        public string Subject
        {
            get { return _customKpiException.Subject; }
        }

        public CustomKpiExceptionActionCreationType CreationType
        {
            get { return (CustomKpiExceptionActionCreationType)_customKpiException.CreationType; }
        }
    }
}
