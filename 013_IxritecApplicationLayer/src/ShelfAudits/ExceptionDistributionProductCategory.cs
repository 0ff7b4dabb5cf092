/*
 * Holds a read-only view of one product category together with its distribution target exception
 * inside a monitoring answer. The constructor copies the category name and the current value, and
 * computes Difference once as the current value expressed as a percentage of the target. It wraps
 * the business-layer category and exception in application-layer objects, while the answer is kept
 * as passed in. IsReadOnly is virtual so EditableExceptionDistributionProductCategory can return
 * false.
 */
using BlDistributionMonitoringTargetException = Ixritec.BusinessLayer.Monitorings.DistributionMonitoringTargetException;
using BlProductCategory = Ixritec.BusinessLayer.Products.ProductCategory;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ExceptionDistributionProductCategory
    {
        private readonly Monitorings.MonitoringDistributionTargetException _monitoringDistributionTargetException;
        private readonly Products.ProductCategory _productCategory;
        private readonly Monitorings.MonitoringAnswer _monitoringAnswer;

        internal ExceptionDistributionProductCategory(Monitorings.MonitoringAnswer monitoringAnswer, BlProductCategory productCategory, BlDistributionMonitoringTargetException distributionMonitoringTargetException)
        {
            Name = productCategory.Name;
            // A missing current value counts as 0, which also makes Difference 0.
            CurrentValue = distributionMonitoringTargetException.CurrentValue.GetValueOrDefault();
            // Decimal arithmetic is used because CurrentValue is decimal. For example, current 3
            // and target 4 give 3 / 4 = 0.75, and 0.75 * 100 = 75. The value is fixed at
            // construction and does not follow later changes to the exception.
            Difference = (CurrentValue / distributionMonitoringTargetException.TargetValue) * 100;
            // New wrappers are built around the business-layer objects for the public properties.
            // The editable subclass keeps the originals separately.
            _productCategory = new Products.ProductCategory(productCategory);
            _monitoringDistributionTargetException = new Monitorings.MonitoringDistributionTargetException(distributionMonitoringTargetException);
            _monitoringAnswer = monitoringAnswer;
        }

        public string Name { get; private set; }

        public virtual bool IsReadOnly
        {
            get { return true; }
        }

        public decimal CurrentValue { get; private set; }

        public Monitorings.MonitoringDistributionTargetException MonitoringTargetException
        {
            get { return _monitoringDistributionTargetException; }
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
