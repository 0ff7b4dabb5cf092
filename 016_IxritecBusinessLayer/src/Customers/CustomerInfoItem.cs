/*
 * Pairs a text with the parameters attached to it, both fixed at construction and exposed
 * read-only.
 */
using System.Collections.Generic;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerInfoItem
    {
        internal CustomerInfoItem(string text, IEnumerable<CustomerInfoParameter> parameters)
        {
            Text = text;
            Paramters = parameters;
        }

        public string Text { get; }

        public IEnumerable<CustomerInfoParameter> Paramters { get; }
    }
}
