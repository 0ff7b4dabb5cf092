/*
 * Wraps business-layer monitoring targets of three kinds, distribution, facings and out of stock,
 * as application-layer objects. Each target class copies its description, value and exception flag
 * from its business-layer object once, in the constructor, and maps the business-layer operator
 * onto the application-layer MonitoringTargetOperator. Each exception subclass passes its
 * business-layer exception object to the base constructor and keeps a reference to it for internal
 * access. It resolves the user action on demand by running the business-layer lookup through
 * CustomTaskScheduler and wrapping any result in a CodelistItem. Facings targets carry an int
 * value, while the other two carry decimal values.
 */
using System;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ProductBasket;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Products;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Monitorings
{
    /// <summary>
    /// Represents a monitoring target
    /// </summary>
    public class MonitoringDistributionTarget
    {
        /// <summary>
        /// All values are copied here, and the private setters are assigned nowhere else, so the
        /// object keeps the state the business-layer target had at construction.
        /// </summary>
        internal MonitoringDistributionTarget(BusinessLayer.Monitorings.DistributionMonitoringTarget distributionMonitoringTarget)
        {
            TargetDescription = distributionMonitoringTarget.TargetDescription;
            TargetValue = distributionMonitoringTarget.TargetValue;

            // Only MoreOrEqual and LessOrEqual are mapped. Any other business-layer operator
            // leaves TargetOperator at its default enum value, and no exception is thrown.
            switch (distributionMonitoringTarget.TargetOperator)
            {
                case BusinessLayer.Monitorings.MonitoringTargetOperator.MoreOrEqual:
                    {
                        TargetOperator = MonitoringTargetOperator.MoreOrEqual;
                        break;
                    }
                case BusinessLayer.Monitorings.MonitoringTargetOperator.LessOrEqual:
                    {
                        TargetOperator = MonitoringTargetOperator.LessOrEqual;
                        break;
                    }
            }

            // The exception flag is copied as-is, so a base target built from an exception object
            // still reports its flag even though it offers no user-action lookup.
            IsException = distributionMonitoringTarget.IsException;
        }

        /// <summary>
        /// Target description.
        /// </summary>
        public string TargetDescription { get; private set; }

        /// <summary>
        /// Target value.
        /// </summary>
        public decimal TargetValue { get; private set; }

        /// <summary>
        /// Target operator.
        /// </summary>
        public MonitoringTargetOperator TargetOperator { get; private set; }

        /// <summary>
        /// Indication whether it is an exception target.
        /// </summary>
        public bool IsException { get; private set; }
    }

    /// <summary>
    /// Represents an monitoring target that is in exception.
    /// </summary>
    public class MonitoringDistributionTargetException : MonitoringDistributionTarget
    {
        /// <summary>
        /// Stored so that the user action can be looked up later and so that internal callers can
        /// reach the business-layer object through BlDistributionMonitoringTargetException.
        /// </summary>
        private readonly BusinessLayer.Monitorings.DistributionMonitoringTargetException _distributionMonitoringTargetException;

        /// <summary>
        /// The business-layer exception object is accepted by the base constructor, so the
        /// description, value, operator and flag come from the same object that is stored below.
        /// </summary>
        internal MonitoringDistributionTargetException(BusinessLayer.Monitorings.DistributionMonitoringTargetException distributionMonitoringTargetException)
            : base(distributionMonitoringTargetException)
        {
            _distributionMonitoringTargetException = distributionMonitoringTargetException;
        }

        internal BusinessLayer.Monitorings.DistributionMonitoringTargetException BlDistributionMonitoringTargetException
        {
            get
            {
                return _distributionMonitoringTargetException;
            }
        }

        /// <summary>
        /// Gets user action.
        /// </summary>
        /// <returns>The user action</returns>
        public async Task<CodelistItem> GetUserActionAsync()
        {
            // Stays null when the business layer returns no user action, so callers receive null
            // rather than an empty CodelistItem.
            CodelistItem userAction = null;

            // The lookup and the wrapping both run in the scheduled delegate, and userAction is
            // read only after the awaited work completes.
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Codelists.CodelistItem blUserAction = _distributionMonitoringTargetException.GetUserAction();
                if (blUserAction != null)
                    userAction = new CodelistItem(blUserAction);
            });

            return userAction;
        }
    }

    /// <summary>
    /// Represents a monitoring facings target
    /// </summary>
    public class MonitoringFacingsTarget
    {
        /// <summary>
        /// Same copying and operator mapping as the distribution target, except that TargetValue is
        /// taken as an int.
        /// </summary>
        internal MonitoringFacingsTarget(BusinessLayer.Monitorings.FacingsMonitoringTarget facingsMonitoringTarget)
        {
            TargetDescription = facingsMonitoringTarget.TargetDescription;
            TargetValue = facingsMonitoringTarget.TargetValue;

            // Unmapped operators leave TargetOperator at its default, as in the distribution
            // target.
            switch (facingsMonitoringTarget.TargetOperator)
            {
                case BusinessLayer.Monitorings.MonitoringTargetOperator.MoreOrEqual:
                    {
                        TargetOperator = MonitoringTargetOperator.MoreOrEqual;
                        break;
                    }
                case BusinessLayer.Monitorings.MonitoringTargetOperator.LessOrEqual:
                    {
                        TargetOperator = MonitoringTargetOperator.LessOrEqual;
                        break;
                    }
            }

            IsException = facingsMonitoringTarget.IsException;
        }

        /// <summary>
        /// Target description.
        /// </summary>
        public string TargetDescription { get; private set; }

        /// <summary>
        /// Target value.
        /// </summary>
        public int TargetValue { get; private set; }

        /// <summary>
        /// Target operator.
        /// </summary>
        public MonitoringTargetOperator TargetOperator { get; private set; }

        /// <summary>
        /// Indication whether it is an exception target.
        /// </summary>
        public bool IsException { get; private set; }
    }

    /// <summary>
    /// Represents an monitoring target that is in exception.
    /// </summary>
    public class MonitoringFacingsTargetException : MonitoringFacingsTarget
    {
        /// <summary>
        /// Kept for the user-action lookup and for internal access through
        /// BlFacingsMonitoringTargetException.
        /// </summary>
        private readonly BusinessLayer.Monitorings.FacingsMonitoringTargetException _facingsMonitoringTargetException;

        /// <summary>
        /// The base constructor copies the facings fields from this same exception object.
        /// </summary>
        internal MonitoringFacingsTargetException(BusinessLayer.Monitorings.FacingsMonitoringTargetException facingsMonitoringTargetException)
            : base(facingsMonitoringTargetException)
        {
            _facingsMonitoringTargetException = facingsMonitoringTargetException;
        }

        internal BusinessLayer.Monitorings.FacingsMonitoringTargetException BlFacingsMonitoringTargetException
        {
            get
            {
                return _facingsMonitoringTargetException;
            }
        }

        /// <summary>
        /// Gets user action.
        /// </summary>
        /// <returns>The user action</returns>
        public async Task<CodelistItem> GetUserActionAsync()
        {
            // Null is returned when the business layer has no user action for this facings
            // exception.
            CodelistItem userAction = null;

            // The result is assigned inside the scheduled delegate and is returned only after the
            // await.
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Codelists.CodelistItem blUserAction = _facingsMonitoringTargetException.GetUserAction();
                if (blUserAction != null)
                    userAction = new CodelistItem(blUserAction);
            });

            return userAction;
        }
    }

    /// <summary>
    /// Represents a monitoring out of stock target
    /// </summary>
    public class MonitoringOutOfStockTarget
    {
        /// <summary>
        /// Copies the out-of-stock target's fields once. TargetValue stays decimal, unlike the int
        /// used for facings.
        /// </summary>
        internal MonitoringOutOfStockTarget(BusinessLayer.Monitorings.OutOfStockMonitoringTarget outOfStockMonitoringTarget)
        {
            TargetDescription = outOfStockMonitoringTarget.TargetDescription;
            TargetValue = outOfStockMonitoringTarget.TargetValue;

            // Unmapped operators leave TargetOperator at its default, as in the other two target
            // classes.
            switch (outOfStockMonitoringTarget.TargetOperator)
            {
                case BusinessLayer.Monitorings.MonitoringTargetOperator.MoreOrEqual:
                    {
                        TargetOperator = MonitoringTargetOperator.MoreOrEqual;
                        break;
                    }
                case BusinessLayer.Monitorings.MonitoringTargetOperator.LessOrEqual:
                    {
                        TargetOperator = MonitoringTargetOperator.LessOrEqual;
                        break;
                    }
            }

            IsException = outOfStockMonitoringTarget.IsException;
        }

        /// <summary>
        /// Target description.
        /// </summary>
        public string TargetDescription { get; private set; }

        /// <summary>
        /// Target value.
        /// </summary>
        public decimal TargetValue { get; private set; }

        /// <summary>
        /// Target operator.
        /// </summary>
        public MonitoringTargetOperator TargetOperator { get; private set; }

        /// <summary>
        /// Indication whether it is an exception target.
        /// </summary>
        public bool IsException { get; private set; }
    }

    /// <summary>
    /// Represents an monitoring target that is in exception.
    /// </summary>
    public class MonitoringOutOfStockTargetException : MonitoringOutOfStockTarget
    {
        /// <summary>
        /// Kept for the user-action lookup and for internal access through
        /// BlOutOfStockMonitoringTargetException.
        /// </summary>
        private readonly BusinessLayer.Monitorings.OutOfStockMonitoringTargetException _outOfStockMonitoringTargetException;

        /// <summary>
        /// The base constructor copies the out-of-stock fields from this same exception object.
        /// </summary>
        internal MonitoringOutOfStockTargetException(BusinessLayer.Monitorings.OutOfStockMonitoringTargetException outOfStockMonitoringTargetException)
            : base(outOfStockMonitoringTargetException)
        {
            _outOfStockMonitoringTargetException = outOfStockMonitoringTargetException;
        }

        internal BusinessLayer.Monitorings.OutOfStockMonitoringTargetException BlOutOfStockMonitoringTargetException
        {
            get
            {
                return _outOfStockMonitoringTargetException;
            }
        }

        /// <summary>
        /// Gets user action.
        /// </summary>
        /// <returns>The user action</returns>
        public async Task<CodelistItem> GetUserActionAsync()
        {
            // Null is returned when the business layer reports no user action.
            CodelistItem userAction = null;

            // The business-layer lookup and the CodelistItem wrapping both run inside the
            // scheduled delegate.
            await CustomTaskScheduler.Schedule(() =>
            {
                BusinessLayer.Codelists.CodelistItem blUserAction = _outOfStockMonitoringTargetException.GetUserAction();
                if (blUserAction != null)
                    userAction = new CodelistItem(blUserAction);
            });

            // Read after the await, so the value reflects the completed lookup.
            return userAction;
        }
    }
}
