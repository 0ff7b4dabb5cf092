/*
 * Presents a classification-node modification to callers as application-layer wrappers that are
 * built on demand. Each getter runs its conversion inside CustomTaskScheduler.Schedule, writes
 * into a captured local and returns that local after the await, giving null when the underlying
 * value is absent.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers.Classifications;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using BlCustomers = Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers
{
	public class CustomerModificationOfTypeClassificationNode : CustomerModification
	{
		readonly BlCustomers.CustomerModificationOfTypeClassificationNode _customerModificationOfTypeClassificationNode;

		public CustomerModificationOfTypeClassificationNode(BlCustomers.CustomerModificationOfTypeClassificationNode customerModificationOfTypeClassificationNode) : base(customerModificationOfTypeClassificationNode)
		{
			_customerModificationOfTypeClassificationNode = customerModificationOfTypeClassificationNode;
		}

		/// <summary>
		/// Prefers the classification of the new value and falls back to that of the old one, so
		/// when the new value is null the old value's classification is still returned; the result
		/// is null when neither value has one.
		/// </summary>
		public async Task<Classifications.Classification> GetClassificationAsync()
		{
			Classifications.Classification result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				if (_customerModificationOfTypeClassificationNode.NewValue?.Classification != null)
				{
					result = new Classifications.Classification(_customerModificationOfTypeClassificationNode.NewValue.Classification);
				}
				else	if (_customerModificationOfTypeClassificationNode.OldValue?.Classification != null)
				{
					result = new Classifications.Classification(_customerModificationOfTypeClassificationNode.OldValue.Classification);
				}
			});

			return result;
		}

		public async Task<ClassificationNode> GetOldValueAsync()
		{
			ClassificationNode result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				if (_customerModificationOfTypeClassificationNode.OldValue != null)
				{
					// The node is wrapped with the classification it carries itself, which may
					// differ from the one GetClassificationAsync picks.
					result = new ClassificationNode(_customerModificationOfTypeClassificationNode.OldValue, _customerModificationOfTypeClassificationNode.OldValue.Classification);
				}
			});

			return result;
		}

		public async Task<ClassificationNode> GetNewValueAsync()
		{
			ClassificationNode result = null;

			await CustomTaskScheduler.Schedule(() =>
			{
				if (_customerModificationOfTypeClassificationNode.NewValue != null)
				{
					// Built the same way as the old value, so each call returns a fresh wrapper
					// instance.
					result = new ClassificationNode(_customerModificationOfTypeClassificationNode.NewValue, _customerModificationOfTypeClassificationNode.NewValue.Classification);
				}
			});

			return result;
		}
	}
}
