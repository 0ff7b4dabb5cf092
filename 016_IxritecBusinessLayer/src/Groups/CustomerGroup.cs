using System;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Groups
{
    /// <summary>
    /// A class for managing customer groups.
    /// </summary>
    /// <remarks>
    /// See also <seealso cref="Group"/>.
    /// </remarks>
    public class CustomerGroup : Group
    {
        /// <summary>
        /// Lazy, so the group's customers are loaded only on first access and then reused for this
        /// instance.
        /// </summary>
        private readonly Lazy<CustomerCollection> _customerCollection;

        /// <summary>
        /// Sets the internal group id.
        /// </summary>
        /// <param name="groupId"></param>
        public CustomerGroup(int groupId) : base(groupId)
        {
            _customerCollection = new Lazy<CustomerCollection>(() => new CustomerCollection(groupId));
        }

        /// <summary>
        /// Returns all customers of the group.
        /// </summary>
        public CustomerCollection Customers => _customerCollection.Value;
    }
}
