/*
 * Presents one product category and its out-of-stock target exception from a monitoring answer as
 * a read-only row. The constructor takes the name from the business-layer category and the current
 * value from the exception. It derives Difference as current divided by target times 100, then
 * wraps the category and exception in application-layer types. IsReadOnly returns true here and is
 * overridden to false in EditableExceptionOutOfStockProductCategory.
 */
using BlOutOfStockMonitoringTargetException = Ixritec.BusinessLayer.Monitorings.OutOfStockMonitoringTargetException;
using BlProductCategory = Ixritec.BusinessLayer.Products.ProductCategory;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    public class ExceptionOutOfStockProductCategory
    {
        private readonly Monitorings.MonitoringOutOfStockTargetException _monitoringOutOfStockTargetException;
        private readonly Products.ProductCategory _productCategory;
        private readonly Monitorings.MonitoringAnswer _monitoringAnswer;

        internal ExceptionOutOfStockProductCategory(Monitorings.MonitoringAnswer monitoringAnswer, BlProductCategory productCategory, BlOutOfStockMonitoringTargetException outOfStockMonitoringTargetException)
        {
            Name = productCategory.Name;
            // A null current value is read as 0.
            CurrentValue = outOfStockMonitoringTargetException.CurrentValue.GetValueOrDefault();
            // Computed once, in decimal. For example, current 1 and target 5 give 1 / 5 * 100 =
            // 20.
            Difference = (CurrentValue / outOfStockMonitoringTargetException.TargetValue) * 100;
            _productCategory = new Products.ProductCategory(productCategory);
            // The public MonitoringTargetException returns this wrapper, not the business-layer
            // exception passed in.
            _monitoringOutOfStockTargetException = new Monitorings.MonitoringOutOfStockTargetException(outOfStockMonitoringTargetException);
            _monitoringAnswer = monitoringAnswer;
        }

        public string Name { get; private set; }

        public virtual bool IsReadOnly
        {
            get { return true; }
        }

        public decimal CurrentValue { get; private set; }

        public Monitorings.MonitoringOutOfStockTargetException MonitoringTargetException
        {
            get { return _monitoringOutOfStockTargetException; }
        }

        public Products.ProductCategory ProductCategory
        {
            get { return _productCategory; }
        }

        /// <summary>
        /// Related Monitoring Answer
        /// </summary>
        public Monitorings.MonitoringAnswer MonitoringAnswer
        {
            get { return _monitoringAnswer; }
        }

        /// <summary>
        /// Visible only inside the assembly. It holds the percentage computed in the constructor.
        /// </summary>
        internal decimal Difference { get; private set; }
    }
}
