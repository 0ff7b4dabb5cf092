/*
 * A customer change that sets the node chosen for one classification. It keeps the classification
 * plus old and new nodes, and stores each node as its internal id written with invariant-culture
 * digits. The first constructor builds the change for a stored row; the second builds a new change
 * with its approval flag.
 */
using System;
using System.Globalization;
using Ixritec.BusinessLayer.Customers.Classifications;

namespace Ixritec.BusinessLayer.Customers
{
    public class CustomerModificationOfTypeClassificationNode : CustomerModification
    {
        internal CustomerModificationOfTypeClassificationNode(int customerModificationRequestInternalId, int customerModificationInternalId, Classification classification)
            : base(customerModificationRequestInternalId, customerModificationInternalId)
        {
            this.Classification = classification;
        }

        internal CustomerModificationOfTypeClassificationNode(CustomerField customerField, bool requiresApproval, Classification classification)
            : base(customerField, requiresApproval)
        {
            this.Classification = classification;
        }

        public Classification Classification { get; }

        public ClassificationNode OldValue { get; internal set; }

        public ClassificationNode NewValue { get; internal set; }

        public override CustomerFieldType Type
        {
            get
            {
                return CustomerFieldType.ClassificationNode;
            }
        }

        internal override string OldDbValue
        {
            get
            {
                // A null node maps to null. Example: node id 42 is stored as "42".
                return this.OldValue == null ? null : this.OldValue.ClassificationNodeInternalId.ToString(CultureInfo.InvariantCulture);
            }
        }

        internal override string NewDbValue
        {
            get
            {
                return this.NewValue == null ? null : this.NewValue.ClassificationNodeInternalId.ToString(CultureInfo.InvariantCulture);
            }
        }

        internal override void InitValues(string oldValue, string newValue)
        {
            int outputValue;
            // The reverse of the Db values: "42" becomes a node built from 42. Null or text that
            // does not parse as an integer, such as "abc", gives null.
            this.OldValue = oldValue != null && int.TryParse(oldValue, out outputValue) ? new ClassificationNode(outputValue) : null;
            this.NewValue = newValue != null && int.TryParse(newValue, out outputValue) ? new ClassificationNode(outputValue) : null;
        }
    }
}
