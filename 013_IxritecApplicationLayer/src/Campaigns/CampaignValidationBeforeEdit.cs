/*
 * Checks, before a campaign is edited, whether its products can still be ordered and whether a
 * customer's usage limit has been reached. GetFailedValidationsBeforeEditAsync runs the three
 * private checks one after another. Each check does its collection loading inside
 * CustomTaskScheduler.Schedule, writes a local flag from that work, and returns the flag after the
 * await. Each failed check adds one Error entry, so the caller gets one result per failed rule.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using ValidationResultType = Ixritec.ApplicationLayer.Infrastructure.ValidationResultType;

namespace Ixritec.ApplicationLayer.Campaigns
{
	internal class CampaignValidationBeforeEdit
	{
		readonly Campaign _campaign;
		readonly Customer _customer;

		internal CampaignValidationBeforeEdit(Campaign campaign, Customer customer)
		{
			_campaign = campaign;
			_customer = customer;
		}

		/// <summary>
		/// The checks are awaited in sequence, not in parallel. The returned presenter wraps an
		/// empty list when every check passes, never null.
		/// </summary>
		internal async Task<CollectionPresenter<CampaignValidationBeforeEditResult>> GetFailedValidationsBeforeEditAsync()
		{
			var result = new List<CampaignValidationBeforeEditResult>();

			if (await AllCampaignProductsAreNotOrderableAsync())
			{
				result.Add(new CampaignValidationBeforeEditResult(ValidationResultType.Error, CampaignValidationBeforeEditFailure.AllCampaignProductsAreNotOrderable));
			}

			if (await SomeOfTheMandatoryConditionProductsAreNotOrderableAsync())
			{
				result.Add(new CampaignValidationBeforeEditResult(ValidationResultType.Error, CampaignValidationBeforeEditFailure.SomeOfTheMandatoryConditionProductsAreNotOrderable));
			}

			if (await IsMaximalUsageHasBeenReachedAsync())
			{
				result.Add(new CampaignValidationBeforeEditResult(ValidationResultType.Error, CampaignValidationBeforeEditFailure.MaximalUsageHasBeenReached));
			}

			return new CollectionPresenter<CampaignValidationBeforeEditResult>(result);
		}

		/// <summary>
		/// Only campaigns of type Multiplicated are examined; any other type returns false. The
		/// result turns true at the first product, group or group collection that carries a
		/// MinimalQuantity but cannot be satisfied because nothing in it is orderable.
		/// </summary>
		async Task<bool> SomeOfTheMandatoryConditionProductsAreNotOrderableAsync()
		{
			var someOfTheMandatoryConditionProductsAreNotOrderable = false;

			await CustomTaskScheduler.Schedule(() =>
			{
				if (_campaign.BlCampaign.Type == BusinessLayer.Campaigns.CampaignType.Multiplicated)
				{
					var campaignConditionGroups = _campaign.BlCampaign.CampaignConditionGroups;
					// The groups and, below, each group's products are loaded explicitly before
					// they are iterated.
					campaignConditionGroups.LoadItems();

					var anyNotOrderable = false;

					foreach (var campaignConditionGroup in campaignConditionGroups)
					{
						var campaignConditionProducts = campaignConditionGroup.CampaignConditionProducts;
						campaignConditionProducts.LoadItems();

						var anyOrderable = false;

						foreach (var campaignConditionProduct in campaignConditionProducts)
						{
							anyOrderable = anyOrderable || campaignConditionProduct.IsOrderable;
							// A single non-orderable product that has its own MinimalQuantity is
							// enough to fail, even if other products in the group are orderable.
							someOfTheMandatoryConditionProductsAreNotOrderable = someOfTheMandatoryConditionProductsAreNotOrderable || 
								(!campaignConditionProduct.IsOrderable && campaignConditionProduct.MinimalQuantity != null);

							if (someOfTheMandatoryConditionProductsAreNotOrderable)
							{
								break;
							}
						}
						// A group whose products are all non-orderable, or which has no products,
						// fails when the group itself has a MinimalQuantity.
						someOfTheMandatoryConditionProductsAreNotOrderable = someOfTheMandatoryConditionProductsAreNotOrderable || 
							(!anyOrderable && campaignConditionGroup.MinimalQuantity != null);

						if (someOfTheMandatoryConditionProductsAreNotOrderable)
						{
							break;
						}
						// This ends up true when at least one group had an orderable product; it
						// stays false when there are no groups.
						anyNotOrderable = anyNotOrderable || anyOrderable;
					}

					// This is reached when no group had an orderable product. The MinimalQuantity
					// on the group collection then decides the outcome.
					if (!anyNotOrderable)
					{
						if (campaignConditionGroups.MinimalQuantity != null)
						{
							someOfTheMandatoryConditionProductsAreNotOrderable = true;
						}
					}
				}
			});
			return someOfTheMandatoryConditionProductsAreNotOrderable;
		}

		/// <summary>
		/// Collects the products of every product group into one list and reports whether none of
		/// them is orderable.
		/// </summary>
		async Task<bool> AllCampaignProductsAreNotOrderableAsync()
		{
			var allCampaignProductsAreNotOrderable = false;

			await CustomTaskScheduler.Schedule(() =>
			{
				var campaignProducts = new List<BusinessLayer.Campaigns.CampaignProduct>();
				var campaignGroups = _campaign.BlCampaign.CampaignProductGroups;
				campaignGroups.LoadItems();

				foreach (var campaignGroup in campaignGroups)
				{
					var campaignProductsInGroup = campaignGroup.CampaignProducts;
					var sortingBuilder = new CampaignProductSortingBuilder();
					sortingBuilder.AddSortingByProductName(BusinessLayer.Infrastructure.SortingDirection.Ascending);
					// The products are loaded sorted by name ascending; the order has no effect on
					// the All test below.
					campaignProductsInGroup.LoadItems(sortingBuilder);
					campaignProducts.AddRange(campaignProductsInGroup);
				}

				// All over an empty list is true, so a campaign with no products at all is
				// reported as having no orderable products.
				allCampaignProductsAreNotOrderable = campaignProducts.All(x => !x.IsOrderable);
			});

			return allCampaignProductsAreNotOrderable;
		}

		/// <summary>
		/// For example, a customer with 3 recorded uses and a MaximalUsagePerCustomer of 3 has
		/// reached the limit, because the comparison is &gt;=. Non-multiplicated campaigns and a
		/// null customer both give false.
		/// </summary>
		async Task<bool> IsMaximalUsageHasBeenReachedAsync()
		{
			var isMaximalUsageReached = false;

			if (_campaign.IsMultiplicatedCampaign())
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					if (_customer != null)
					{
						var numberOfCampaignUses = _campaign.BlCampaign.GetNumberOfUsesPerCustomer(_customer.BlCustomer);

						isMaximalUsageReached = numberOfCampaignUses >= _campaign.MaximalUsagePerCustomer;
					}
				});
			}

			return isMaximalUsageReached;
		}
	}
}
