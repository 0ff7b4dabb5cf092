/*
 * Holds an editing session for one campaign inside an order draft. It lazily creates a condition
 * presenter and a product-list presenter and hands this instance to each, and it exposes internal
 * helpers to revert or prune the draft's order items, cap campaign uses and build product
 * sortings. Validation combines the product-list presenter's product check, the business draft's
 * own validation filtered to this campaign, and the budgets' overspent status. Saving and
 * reverting both go through the condition presenter, then the product list, then clear the draft's
 * product items and raise change events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Budgets;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using ValidationResultType = Ixritec.ApplicationLayer.Infrastructure.ValidationResultType;
using OrderValidationFailure = Ixritec.BusinessLayer.Documents.Orders.OrderValidationFailure;
using CustomOrderProductSorting = Ixritec.ApplicationLayer.Documents.Orders.CustomOrderProductSorting;

namespace Ixritec.ApplicationLayer.Campaigns
{
	public class EditableCampaignOrder : IDisposable
	{
		#region Fields

		/// <summary>
		/// Backing fields for the lazy properties; each stays null until its property is first
		/// read, which Dispose relies on to skip presenters never created.
		/// </summary>
		private EditableCampaignConditionPresenter _editableCampaignConditionPresenter;
		private EditableCampaignProductListPresenter _editableCampaignProductListPresenter;
		private ReadOnlyCampaignOrder _readOnlyCampaignOrder;
		/// <summary>
		/// Cached after the first customer-limit lookup in GetMaximalNumberOfUsesAsync, so later
		/// calls skip GetCustomerAsync.
		/// </summary>
		private Customer _customer;

		#endregion

		#region Constructors

		/// <summary>
		/// Stores both arguments as given with no null checks.
		/// </summary>
		internal EditableCampaignOrder(Campaign campaign, EditableOrderDraft editableOrderDraft)
		{
			Campaign = campaign;
			EditableOrderDraft = editableOrderDraft;
		}
		#endregion Constructors

		#region Properties

		public Campaign Campaign { get; }

		internal EditableOrderDraft EditableOrderDraft { get; }

		public EditableCampaignConditionPresenter EditableCampaignConditionPresenter
		{
			get
			{
				if (_editableCampaignConditionPresenter == null)
				{
					// Created at most once per instance and bound to this order, so Dispose can
					// release it.
					_editableCampaignConditionPresenter = new EditableCampaignConditionPresenter(this);
				}

				return _editableCampaignConditionPresenter;
			}
		}

		public EditableCampaignProductListPresenter EditableCampaignProductListPresenter
		{
			get
			{
				if (_editableCampaignProductListPresenter == null)
				{
					_editableCampaignProductListPresenter = new EditableCampaignProductListPresenter(this);
				}

				return _editableCampaignProductListPresenter;
			}
		}

		public ReadOnlyCampaignOrder OrderedCampaign
		{
			get
			{
				if (_readOnlyCampaignOrder == null)
				{
					// Read-only view over the same Campaign and draft; Dispose does not touch it.
					_readOnlyCampaignOrder = new ReadOnlyCampaignOrder(Campaign, EditableOrderDraft);
				}

				return _readOnlyCampaignOrder;
			}
		}

		#endregion Properties

		#region Method (external)

		/// <summary>
		/// For a multiplied campaign, the list is allowed when the draft reports no cap or a cap
		/// above zero, for example null gives true and 0 gives false. Otherwise it is allowed only
		/// once at least one condition group has reached its scale.
		/// </summary>
		public async Task<bool> IsAllowedEditableCampaignProductListPresenterAsync()
		{
			bool result = false;
			if (Campaign.IsMultiplicatedCampaign())
			{
				// The business-layer call runs through CustomTaskScheduler; result is set inside
				// the lambda and read only after the await completes.
				await CustomTaskScheduler.Schedule(() =>
				{
					int? maxCampaignProduct = EditableOrderDraft.BlOrderDraft.GetMaxCampaignProduct(Campaign.BlCampaign);
					result = maxCampaignProduct == null || maxCampaignProduct > 0;
				});
			}
			else
			{
				result = await EditableCampaignConditionPresenter.LeastOneGroupReachedScaleAsync();
			}

			return result;
		}

		/// <summary>
		/// Disposes only the presenters that were actually created through their properties.
		/// </summary>
		public void Dispose()
		{
			if (_editableCampaignConditionPresenter != null)
			{
				_editableCampaignConditionPresenter.Dispose();
			}

			if (_editableCampaignProductListPresenter != null)
			{
				_editableCampaignProductListPresenter.Dispose();
			}
		}

		public async Task<CollectionPresenter<CampaignValidationResult>> GetFailedValidationsAsync()
		{
			List<CampaignValidationResult> result = new List<CampaignValidationResult>();
			
			// The product list presenter is created on demand, so products already held by the
			// draft are counted even if the rep never opened the product list.
			if (!await EditableCampaignProductListPresenter.IsAnyCampaignProductAsync())
			{
				result.Add(new CampaignValidationResult(ValidationResultType.Error, CampaignValidationFailure.ZeroCampaignProducts));
			}
			else
			{
				// Waits until the draft's internal pricing has finished before the business
				// validation runs.
				await EditableOrderDraft.WaitForInternalPricingFinishedAsync();

				await CustomTaskScheduler.Schedule(() =>
				{
					OrderValidation validation = EditableOrderDraft.BlOrderDraft.Validate(false);

					// Only failures whose campaign matches this one by CampaignInternalId count. A
					// too-many-products failure is reported and the return skips the zero-products
					// check, so at most one of the two is added here.
					if (validation.FailedValidations.FirstOrDefault(x => x.Campaign != null
						&& x.Campaign.CampaignInternalId == Campaign.BlCampaign.CampaignInternalId
						&& x.Identification.Equals(OrderValidationFailure.MoreCampaignProductsThanPossible)) != null)
					{
						result.Add(new CampaignValidationResult(ValidationResultType.Error, CampaignValidationFailure.MoreCampaignProductsThanPossible));
						return;
					}

					if (validation.FailedValidations.FirstOrDefault(x => x.Campaign != null
						&& x.Campaign.CampaignInternalId == Campaign.BlCampaign.CampaignInternalId
						&& x.Identification.Equals(OrderValidationFailure.ZeroCampaignProducts)) != null)
					{
						result.Add(new CampaignValidationResult(ValidationResultType.Error, CampaignValidationFailure.ZeroCampaignProducts));
					}
				});
			}

			// Runs whether or not products were found above, so the result can hold both
			// ZeroCampaignProducts and SomeBudgetsExceeded. Only budgets with a positive spent
			// amount and OverspentError status count.
			if (EditableCampaignProductListPresenter.ActualCampaignBudgets.Any(x => x.SpentAmount > 0 && x.AvailableStatus.Equals(BudgetAvailabilityStatus.OverspentError)))
			{
				result.Add(new CampaignValidationResult(ValidationResultType.Error, CampaignValidationFailure.SomeBudgetsExceeded));
			}

			return new CollectionPresenter<CampaignValidationResult>(result);
		}

		/// <summary>
		/// Conditions are reverted before the product list, then the draft's product items are
		/// cleared and product change events raised so listeners refresh.
		/// </summary>
		public async Task RevertChangesAsync()
		{
			await EditableCampaignConditionPresenter.RevertChangesAsync();
			await EditableCampaignProductListPresenter.RevertChangesAsync();
			EditableOrderDraft.ClearProductItems();
			EditableOrderDraft.RaiseProductsChangedEvents();
		}

		/// <summary>
		/// Zero-quantity lines are dropped from both presenters before the draft events fire, then
		/// the applied-campaign event and the campaign's total-quantity event follow.
		/// </summary>
		public async Task SaveAsync()
		{
			await EditableCampaignConditionPresenter.ClearItemsWithZeroQuantityAsync();
			await EditableCampaignProductListPresenter.ClearItemsWithZeroQuantityAsync();
			EditableOrderDraft.ClearProductItems();
			EditableOrderDraft.RaiseProductsChangedEvents();
			EditableOrderDraft.RaiseAppliedCampaignChangedEvent(Campaign);
			Campaign.RaiseTotalQuantityChangedEvent();
		}

		#endregion Method (external)

		#region Methods (internal)

		/// <summary>
		/// Lines added since the originals were taken are removed, the others get back their
		/// quantity and unit. Without originals (never loaded) nothing changes.
		/// </summary>
		internal async Task RevertOrderItemsAsync(List<Tuple<BusinessLayer.Documents.Orders.EditableOrderItem, decimal, ProductPackage>> originalOrderItems,
			Func<List<BusinessLayer.Documents.Orders.EditableOrderItem>> loadOrderItems)
		{
			// A null list means originals were never captured, so nothing is scheduled.
			// loadOrderItems is invoked once, inside the scheduled task.
			if (originalOrderItems != null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var orderItems = EditableOrderDraft.BlOrderDraft.OrderItems;
					foreach (var orderItem in loadOrderItems())
					{
						// Originals are matched by OrderItemInternalId; Item2 holds the quantity
						// and Item3 the unit, and the first match wins if ids repeat.
						var original = originalOrderItems.FirstOrDefault(x => x.Item1.OrderItemInternalId == orderItem.OrderItemInternalId);
						if (original == null)
						{
							orderItems.RemoveOrderRow(orderItem);
						}
						else
						{
							orderItem.Unit = original.Item3;
							orderItem.Quantity = original.Item2;
						}
					}
				});
			}
		}

		/// <summary>
		/// Removes only lines whose quantity equals exactly zero, taken from the caller's delegate,
		/// from the business draft's order rows.
		/// </summary>
		internal async Task RemoveOrderItemsWithZeroQuantityAsync(Func<List<BusinessLayer.Documents.Orders.EditableOrderItem>> loadOrderItems)
		{
			await CustomTaskScheduler.Schedule(() =>
			{
				var orderItems = EditableOrderDraft.BlOrderDraft.OrderItems;
				foreach (var orderItem in loadOrderItems().Where(x => x.Quantity == decimal.Zero))
				{
					orderItems.RemoveOrderRow(orderItem);
				}
			});
		}

		/// <summary>
		/// When the customer limit is reached, the result is the per-customer maximum minus uses so
		/// far, for example 5 allowed and 3 used gives 2. Otherwise it is the draft's maximum
		/// campaign product count, or 1 when the draft reports no cap.
		/// </summary>
		internal async Task<int?> GetMaximalNumberOfUsesAsync()
		{
			int? result = default(int?);

			if (await IsCustomerLimitReachedAsync())
			{
				// Fetched only on this branch and reused on later calls.
				_customer = _customer ?? await EditableOrderDraft.GetCustomerAsync();

				await CustomTaskScheduler.Schedule(() =>
				{
					int numberOfUsesPerCustomer = Campaign.BlCampaign.GetNumberOfUsesPerCustomer(_customer.BlCustomer);
					result = Campaign.MaximalUsagePerCustomer - numberOfUsesPerCustomer;
				});
			}

			else
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					int? maxCampaignProduct = EditableOrderDraft.BlOrderDraft.GetMaxCampaignProduct(Campaign.BlCampaign);

					result = maxCampaignProduct ?? 1;
				});
			}

			return result;
		}

		internal async Task<bool> IsCustomerLimitReachedAsync()
		{
			return await Campaign.IsCustomerLimitReachedAsync();
		}

		/// <summary>
		/// Sortings are looked up for the draft's customer through the draft's configuration.
		/// </summary>
		internal async Task<IEnumerable<IOrderProductSorting>> GetAvailableSortingsAsync()
		{
			return await EditableOrderDraft.Configuration.GetAvailableProductSortingAsync(EditableOrderDraft.GetCustomer().BlCustomer, false, false);
		}

		/// <summary>
		/// Every type except product id and product name adds an ascending name sort after its main
		/// key as a tie-breaker; a type not listed yields a builder with no sorting.
		/// </summary>
		internal CampaignProductSortingBuilder GetOrderSortingBuilder(IOrderProductSorting sorting)
		{
			Ixritec.BusinessLayer.Customers.Customer blCustomer = EditableOrderDraft.GetCustomer().BlCustomer;
			BusinessLayer.SalesTeams.SalesTeam salesTeam = EditableOrderDraft.GetSalesTeam().BlSalesTeam;
			CampaignProductSortingBuilder result = new CampaignProductSortingBuilder();
		
			switch (sorting.SortingType)
			{
				case OrderProductSorting.ProductIdAscending:
					result.AddSortingByProductId(SortingDirection.Ascending);
					break;
				case OrderProductSorting.ProductNameAscending:
					result.AddSortingByProductName(SortingDirection.Ascending);
					break;
				case OrderProductSorting.ProductSequenceNumberAscending:
					result.AddSortingByProductSequenceNumber(SortingDirection.Ascending);
					result.AddSortingByProductName(SortingDirection.Ascending);
					break;
				case OrderProductSorting.ProductListingSequenceNumberAscending:
					// Listing and must-list sequences are ranked for the draft's customer together
					// with a one-element array holding the draft's sales team.
					result.AddSortingByProductListingSequenceNumber(blCustomer, new[] { salesTeam }, SortingDirection.Ascending);
					result.AddSortingByProductName(SortingDirection.Ascending);
					break;
				case OrderProductSorting.ProductPowerSequenceNumberAscending:
					result.AddSortingByProductMinimumMustListSequenceNumber(blCustomer, new[] { salesTeam }, SortingDirection.Ascending);
					result.AddSortingByProductName(SortingDirection.Ascending);
					break;
				case OrderProductSorting.CustomSorting:
					// Custom sorting uses the business draft together with the business-layer
					// sorting carried by the application-layer CustomOrderProductSorting.
					result.AddSortingByCustom(EditableOrderDraft.BlOrderDraft, ((CustomOrderProductSorting)sorting).BlCustomOrderProductSorting);
					result.AddSortingByProductName(SortingDirection.Ascending);
					break;
			}

			return result;
		}
		#endregion Methods (internal)
	}
}
