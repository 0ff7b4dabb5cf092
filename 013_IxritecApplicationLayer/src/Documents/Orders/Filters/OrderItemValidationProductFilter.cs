using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters
{
    using Order = Ixritec.BusinessLayer.Documents.Orders.Order;

    /// <summary>
    /// order item validation product filter in class are returned availablevalues
    /// based on inspection status
    /// </summary>
    public class OrderItemValidationProductFilter : OrderProductOneFromManyFilter<ValidationResultFilterType?>
    {
        /// <summary>
        ///Constructor
        /// AvailableValues == ValidationResultFilterType WarningsOnly | ValidationResultFilterType ErrorsOnly | ValidationResultFilterType WarningsOrErrors
        /// </summary>
        internal OrderItemValidationProductFilter()
            : this(new List<ValidationResultFilterType?>
                {
                    ValidationResultFilterType.WarningsOnly,
                    ValidationResultFilterType.ErrorsOnly,
                    ValidationResultFilterType.WarningsOrErrors
                })
        {
        }

        /// <summary>
        /// returns true if filter has available items
        /// if its AvailableValues.Lenght 0 
        /// return false
        /// </summary>
        internal override bool HasAvailableItems
        {
            // Always true with the default constructor's three values. With the other constructor
            // it depends on the list passed in.
            get { return AvailableValues.Any(); }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="availableValues">available Values</param>
        internal OrderItemValidationProductFilter(IEnumerable<ValidationResultFilterType?> availableValues)
            : base(OrderProductFilterType.OrderItemValidation,
                availableValues, GetIsActive, ExecuteSetFilter)
        {
        }

        /// <summary>
        /// return Task.FromResult(0)
        /// This class does not require a filter
        /// </summary>
        /// <param name="productCollectionFilterBuilder">filter</param>
        /// <param name="order">order</param>
        /// <param name="validationResultType">validationResultType</param>
        /// <returns>Task.FromResult(0)</returns>
        private static Task ExecuteSetFilter(ProductCollectionFilterBuilder productCollectionFilterBuilder, Order order, ValidationResultFilterType? validationResultType)
        {
            // No restriction is applied to the product builder, even when the filter is active and
            // SetFilter reports true.
            return Task.FromResult(0);
        }

        /// <summary>
        ///  GetIsActive(OrderProductOneFromManyFilter) is true if current Value is not null
        /// </summary>
        /// <param name="validationResultType">Value</param>
        /// <returns>
        /// true if Value != null,
        /// </returns>
        private static bool GetIsActive(ValidationResultFilterType? validationResultType)
        {
            // Null means no validation state is selected, which is the value after ClearValue.
            return validationResultType != null;
        }
    }
}
