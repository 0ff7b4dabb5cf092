/*
 * Pairs a classification with an editable, permission-checked property that holds the node chosen
 * for a customer. When a pending modification request exists, the property starts from the
 * request's new value rather than the supplied node, so IsChanged is measured against that pending
 * value. The constructor must assign Classification, the node and the request before it builds the
 * property, because choosing the start value reads all three.
 */
using Ixritec.ApplicationLayer.Customers.Classifications;
using Ixritec.ApplicationLayer.Users;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationClassification
	{
		readonly ClassificationNode _node;
		readonly BlCustomers.CustomerModificationOfTypeClassificationNode _modificationRequest;
		readonly bool _isEditingCustomer;
		readonly CustomerModificationProperty<ClassificationNode> _classificationNode;

		internal CustomerModificationClassification(Classification classification, ClassificationNode node, int salesTeamInternalId, SecurityPermissionAccessLevel securityPermissionAccessLevel, BlCustomers.CustomerModificationOfTypeClassificationNode modificationRequest, bool isEditingCustomer)
		{
			Classification = classification;
			_node = node;
			_modificationRequest = modificationRequest;
			_isEditingCustomer = isEditingCustomer;
			SalesTeamInternalId = salesTeamInternalId;
			_classificationNode = new CustomerModificationProperty<ClassificationNode>(GetClassificationNodeForModificationProperty(), securityPermissionAccessLevel, _modificationRequest, _isEditingCustomer);
		}

		public Classification Classification { get; }

		public CustomerModificationProperty<ClassificationNode> ClassificationNode => _classificationNode;

		internal int SalesTeamInternalId { get; }

		ClassificationNode GetClassificationNodeForModificationProperty()
		{
			ClassificationNode classificationNode = _node;

			if (_modificationRequest != null)
				classificationNode = _modificationRequest.NewValue is BlCustomers.Classifications.ClassificationNode blClassificationNode ? new ClassificationNode(blClassificationNode, Classification.BlClassification) : null;

			return classificationNode;
		}
	}
}
