/*
 * Holds the business-layer customer group it was built with and returns that same instance through
 * the internal BlCustomerGroup; the class has no public members.
 */
namespace Ixritec.ApplicationLayer.Groups
{
    /// <summary>
    /// Wraps a business-layer customer group.
    /// </summary>
    public class CustomerGroup
    {
        private readonly BusinessLayer.Groups.CustomerGroup _customerGroup;

        internal CustomerGroup(BusinessLayer.Groups.CustomerGroup customerGroup)
        {
            _customerGroup = customerGroup;
        }

        internal BusinessLayer.Groups.CustomerGroup BlCustomerGroup
        {
            get { return _customerGroup; }
        }
    }
}
