using BlFacingsMonitoringTargetException = Ixritec.BusinessLayer.Monitorings.FacingsMonitoringTargetException;
using BlProduct = Ixritec.BusinessLayer.Products.Product;

namespace Ixritec.ApplicationLayer.ShelfAudits
{
    /// <summary>
    /// Represents exception facings product
    /// </summary>
    public class ExceptionFacingsProduct : Products.Product
    {
        private readonly Monitorings.MonitoringFacingsTargetException _monitoringFacingsTargetException;
        private readonly Monitorings.MonitoringAnswer _monitoringAnswer;

        /// <summary>
        /// Read-only view of a product that missed its facings target.
        /// </summary>
        internal ExceptionFacingsProduct(Monitorings.MonitoringAnswer monitoringAnswer, BlProduct product, BlFacingsMonitoringTargetException facingsMonitoringTargetException)
            : base(product)
        {
            // A missing current value becomes 0.
            CurrentValue = facingsMonitoringTargetException.CurrentValue.GetValueOrDefault();
            // The int is cast to decimal first so the division is not integer division: 2 of 5
            // gives 40, not 0. A zero target throws.
            Difference = (decimal)CurrentValue / facingsMonitoringTargetException.TargetValue * 100;
            _monitoringFacingsTargetException = new Monitorings.MonitoringFacingsTargetException(facingsMonitoringTargetException);
            _monitoringAnswer = monitoringAnswer;
        }

        public virtual bool IsReadOnly
        {
            get { return true; }
        }

        /// <summary>
        /// Current value of the facings monitoring target
        /// </summary>
        public int CurrentValue { get; private set; }

        /// <summary>
        /// Facings monitoring target exception
        /// </summary>
        public Monitorings.MonitoringFacingsTargetException MonitoringTargetException
        {
            get { return _monitoringFacingsTargetException; }
        }

        /// <summary>
        /// Related monitoring answer
        /// </summary>
        public Monitorings.MonitoringAnswer MonitoringAnswer
        {
            get { return _monitoringAnswer; }
        }

        /// <summary>
        /// Current value as a percentage of the target value
        /// </summary>
        internal decimal Difference { get; private set; }
    }
}
