/*
 * Represents a read-only row for one product category and its share-of-shelf target exception in a
 * monitoring answer. The constructor reads the category name and the current value, computes
 * Difference as the current value's percentage of the target, and wraps the business-layer
 * category and exception for the public properties. EditableExceptionShareOfShelfProductCategory
 * overrides the virtual IsReadOnly to return false.
 */
using BlProductCategory = Ixritec.BusinessLayer.Products.ProductCategory;
using BlShareOfShelfMonitoringTargetException = Ixritec.BusinessLayer.Monitorings.ShareOfShelfMonitoringTargetException;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ExceptionShareOfShelfProductCategory
    {
        private readonly Monitorings.MonitoringShareOfShelfTargetException _monitoringShareOfShelfTargetException;
        private readonly Products.ProductCategory _productCategory;
        private readonly Monitorings.MonitoringAnswer _monitoringAnswer;

        internal ExceptionShareOfShelfProductCategory(Monitorings.MonitoringAnswer monitoringAnswer, BlProductCategory productCategory, BlShareOfShelfMonitoringTargetException shareOfShelfMonitoringTargetException)
        {
            Name = productCategory.Name;
            // GetValueOrDefault turns a null current value into 0.
            CurrentValue = shareOfShelfMonitoringTargetException.CurrentValue.GetValueOrDefault();
            // The result is fixed when the object is built. For example, current 6 and target 8
            // give 6 / 8 = 0.75, which times 100 gives 75.
            Difference = (CurrentValue / shareOfShelfMonitoringTargetException.TargetValue) * 100;
            _productCategory = new Products.ProductCategory(productCategory);
            // Application-layer wrappers are created here. The originals are not stored by this
            // class.
            _monitoringShareOfShelfTargetException = new Monitorings.MonitoringShareOfShelfTargetException(shareOfShelfMonitoringTargetException);
            _monitoringAnswer = monitoringAnswer;
        }

        public string Name { get; private set; }

        public virtual bool IsReadOnly
        {
            get { return true; }
        }

        public decimal CurrentValue { get; private set; }

        public Monitorings.MonitoringShareOfShelfTargetException MonitoringTargetException
        {
            get { return _monitoringShareOfShelfTargetException; }
        }

        public Products.ProductCategory ProductCategory
        {
            get { return _productCategory; }
        }

        public Monitorings.MonitoringAnswer MonitoringAnswer
        {
            get { return _monitoringAnswer; }
        }

        internal decimal Difference { get; private set; }
    }
}
