/*
 * Wraps a customer's business-layer classification assignment and loads its classification and its
 * node on CustomTaskScheduler. Each getter returns null when the business object has nothing
 * assigned.
 */
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.Customers.Classifications;
using BlClassification = Ixritec.BusinessLayer.Customers.Classifications.Classification;
using BlClassificationNode = Ixritec.BusinessLayer.Customers.Classifications.ClassificationNode;
using BlCustomerClassification = Ixritec.BusinessLayer.Customers.Classifications.CustomerClassification;

namespace Ixritec.ApplicationLayer.Customers.Classifications
{
    public class CustomerClassification
    {
        private readonly BlCustomerClassification _blCustomerClassification;

        internal CustomerClassification(BlCustomerClassification customerClassification)
        {
            this._blCustomerClassification = customerClassification;
        }

        /// <summary>
        /// The business property is read inside the scheduled delegate, and the result variable is
        /// read only after the await.
        /// </summary>
        public async Task<Classification> GetClassificationAsync()
        {
            Classification result = null;
            await CustomTaskScheduler.Schedule(delegate
                {
                    BlClassification blClassification = this._blCustomerClassification.Classification;
                    if (blClassification != null)
                    {
                        result = new Classification(blClassification);
                    }
                });

            return result;
        }

        public async Task<ClassificationNode> GetClassificationNodeAsync()
        {
            ClassificationNode result = null;
            await CustomTaskScheduler.Schedule(delegate
            {
                BlClassificationNode blClassificationNode = this._blCustomerClassification.ClassificationNode;
                if (blClassificationNode != null)
                {
                    // The node is paired with the customer's classification so that the returned
                    // node can load its children.
                    result = new ClassificationNode(blClassificationNode, this._blCustomerClassification.Classification);
                }
            });

            return result;
        }
    }
}
