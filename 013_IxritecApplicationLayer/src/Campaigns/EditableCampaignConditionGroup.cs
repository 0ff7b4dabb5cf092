/*
 * Editable view of one campaign condition group inside an order draft. It wraps the group's
 * products as editable or read-only entries and works out the group's total quantity from the
 * draft's order items. For multiplicated campaigns it caches the maximum campaign quantity, and
 * for other campaigns it caches the current and next quantity scales. When a product quantity
 * changes, RaiseTotalQuantityChangedEvent refreshes these cached values, posts the matching UI
 * events and then calls the totalQuantityChanged callback supplied by the owner. The blocking
 * business-layer calls run inside CustomTaskScheduler.Schedule.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Infrastructure;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Documents.Orders;
using EditableOrderItem = Ixritec.BusinessLayer.Documents.Orders.EditableOrderItem;

namespace Ixritec.ApplicationLayer.Campaigns
{
	public class EditableCampaignConditionGroup : ReadOnlyCampaignConditionGroup
	{
		readonly Campaign _campaign;
		readonly EditableOrderDraft _editableOrderDraft;
		readonly BusinessLayer.Campaigns.CampaignConditionGroup _blCampaignConditionGroup;
		readonly List<EditableOrderItem> _editableOrderItems;
		readonly EditableCampaignConditionPresenter _editableCampaignConditionPresenter;
		readonly Func<EditableCampaignConditionGroup, EditableCampaignConditionProduct, Task> _totalQuantityChanged;

		/// <summary>
		/// This stays null until GetCampaignConditionProductsAsync has run; it then holds both
		/// editable and read-only entries.
		/// </summary>
		List<CampaignOrderConditionProduct> _campaignConditionProducts;
		/// <summary>
		/// Item1 tells whether Item2 has been computed, so a computed null is not mistaken for "not
		/// loaded yet".
		/// </summary>
		Tuple<bool, int?> _actualMaxCampaignProduct;
		CampaignConditionGroupScale _minScale;
		/// <summary>
		/// This starts true so that the first scale getter computes the scales; after that, only
		/// RaiseTotalQuantityChangedEvent recomputes them.
		/// </summary>
		bool _setScales;
		CampaignConditionGroupScale _actualScale;
		CampaignConditionGroupScale _nextScale;
		bool _isMaxScaleReached;

		private EditableCampaignConditionGroup(
			EditableCampaignConditionPresenter editableCampaignConditionPresenter,
			Campaign campaign, 
			EditableOrderDraft editableOrderDraft,
			BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup,
			List<EditableOrderItem> editableOrderItems,
			Func<EditableCampaignConditionGroup, EditableCampaignConditionProduct, Task> totalQuantityChanged) 
			: base(campaign, editableOrderDraft, campaignConditionGroup, editableOrderItems)
		{
			_campaign = campaign;
			_editableOrderDraft = editableOrderDraft;
			_blCampaignConditionGroup = campaignConditionGroup;
			_editableOrderItems = editableOrderItems;
			_editableCampaignConditionPresenter = editableCampaignConditionPresenter;
			_totalQuantityChanged = totalQuantityChanged;
			_actualMaxCampaignProduct = new Tuple<bool, int?>(false, null);
			_setScales = true;
		}

		public event EventHandler TotalQuantityChanged;
		public event EventHandler MaxQuantityCampaignProductsChanged;
		public event EventHandler ScaleChanged;

		/// <summary>
		/// Before the products have been loaded this returns a new empty list. Afterwards it
		/// returns only the editable entries, cast from the stored base type.
		/// </summary>
		internal List<EditableCampaignConditionProduct> CampaignConditionProducts
		{
			get
			{
				if (_campaignConditionProducts == null)
				{
					return new List<EditableCampaignConditionProduct>();
				}

				return _campaignConditionProducts
					.Where(x => !x.IsReadOnly)
					.Select(x => (EditableCampaignConditionProduct)x)
					.ToList();
			}
		}

		/// <summary>
		/// Adds up, in the group's unit, the quantities of the draft items that are campaign
		/// condition products of this group. For example, 2 items of a unit holding 12 pieces, with
		/// a group unit package of 6 pieces, give 2 * 12 / 6 = 4. The result is null when UnitName
		/// is null.
		/// </summary>
		public async Task<decimal?> GetTotalQuantityAsync()
		{
			decimal? totalQuantity = null;

			var packageMinName = UnitName;

			if (packageMinName != null)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					totalQuantity = 0;
					var campaignConditionProductItems = _editableOrderItems.Where(x => 
						x.Type != null && 
						x.Type.Type.Equals(OrderItemTypeType.CampaignConditionProduct) &&
						((OrderCampaignConditionItemType)x.Type).CampaignConditionGroup != null &&
						((OrderCampaignConditionItemType)x.Type).CampaignConditionGroup.CampaignConditionGroupInternalId == _blCampaignConditionGroup.CampaignConditionGroupInternalId).ToList();
					
					foreach (var orderItem in campaignConditionProductItems)
					{
						var packages = orderItem.Product.GetAllPackages();
						// Packages are loaded only when not already loaded.
						if (!packages.IsLoaded)
						{
							packages.LoadItems();
						}
						var packageMin = packages.FirstOrDefault(x => x.Name == packageMinName);

						// An item without a unit, or whose product has no package with the group's
						// unit name, counts as 0.
						totalQuantity +=  orderItem.Unit != null && packageMin != null ? ((orderItem.Quantity * orderItem.Unit.Qty) / packageMin.Qty) : 0;
					}
				});

				// Truncates to three decimals, for example 2.34567 becomes 2.345. Truncation is
				// safe here because totalQuantity was set to 0 before the scheduled sum.
				totalQuantity = (Math.Floor((totalQuantity.Value * 1000)) / 1000);
			}

			return totalQuantity;
		}

		/// <summary>
		/// Rebuilds the product list on every call. Editable entries from the previous call are
		/// disposed first, so only the newest entries stay live.
		/// </summary>
		public async Task<CollectionPresenter<CampaignOrderConditionProduct>> GetCampaignConditionProductsAsync()
		{
			CollectionPresenter<CampaignOrderConditionProduct> result = null;

			if (_campaignConditionProducts != null)
			{
				foreach (var editableCampaignConditionProduct in _campaignConditionProducts
					.Where(x => !x.IsReadOnly)
					.Select(x => (EditableCampaignConditionProduct)x))
				{
					editableCampaignConditionProduct.Dispose();
				}
			}

			// When no filter has been set, an empty filter builder is used so that LoadItems
			// always gets one.
			var filterBuilder = FilterBuilder ?? new CampaignConditionProductCollectionFilterBuilder();

			await CustomTaskScheduler.Schedule(() =>
			{
				var campaignConditionProducts = _blCampaignConditionGroup.CampaignConditionProducts;
				campaignConditionProducts.LoadItems(filterBuilder, SortingBuilder);

				_campaignConditionProducts = new List<CampaignOrderConditionProduct>();

				foreach (var campaignConditionProduct in campaignConditionProducts)
				{
					// The entry is linked to the first draft item with the same product id. If no
					// draft item matches, the value passed is null.
					var orderItem = _editableOrderItems.FirstOrDefault(x => x.Product.ProductInternalId.Equals(campaignConditionProduct.ProductInternalId));
					// Only orderable products become editable, and these receive
					// RaiseTotalQuantityChangedEvent as their change callback. Non-orderable
					// products are shown read-only.
					if (campaignConditionProduct.IsOrderable)
					{
						_campaignConditionProducts.Add(
							new EditableCampaignConditionProduct(
								this,
								_campaign,
								_editableCampaignConditionPresenter, 
								_editableOrderItems,
								orderItem, 
								_editableOrderDraft, 
								campaignConditionProduct,
								UnitName,
								_campaign.Type,
								RaiseTotalQuantityChangedEvent)
							);
					}
					else
					{
						_campaignConditionProducts.Add(
							new ReadOnlyCampaignConditionProduct(
								orderItem, 
								_editableOrderDraft, 
								campaignConditionProduct,
								UnitName,
								_campaign.Type)
							);
					}
				}

				result = new CollectionPresenter<CampaignOrderConditionProduct>(_campaignConditionProducts);
			});

			return result;
		}

		/// <summary>
		/// The value is computed once, on first use, and only for multiplicated campaigns. For
		/// other campaigns it stays at its initial null.
		/// </summary>
		public async Task<int?> GetMaxCampaignProductsAsync()
		{
			if (this.IsMultiplicatedCampaign() && !_actualMaxCampaignProduct.Item1)
			{
				await SetMaxCampaignProductByOnlyGroupAsync();
			}

			return _actualMaxCampaignProduct.Item2;
		}

		/// <summary>
		/// The first scale returned by GetScalesAsync is cached. While no scale exists, each call
		/// asks again.
		/// </summary>
		public async Task<CampaignConditionGroupScale> GetMinScaleAsync()
		{
			await SetMinScaleAsync();
			return _minScale;
		}

		public async Task<CampaignConditionGroupScale> GetActualScaleAsync()
		{
			await SetScalesIfNeededAsync();
			return _actualScale;
		}

		public async Task<CampaignConditionGroupScale> GetNextScaleAsync()
		{
			await SetScalesIfNeededAsync();
			return _nextScale;
		}

		public async Task<bool> GetIsMaxScaleReachedAsync()
		{
			await SetScalesIfNeededAsync();

			return _isMaxScaleReached;
		}

		/// <summary>
		/// Returns null for campaigns that are not multiplicated, or when no rule below fires. An
		/// Error means this group blocks the campaign; a Warning means this group is the limiting
		/// one, reported only while the customer limit is not reached and the assist setting is on.
		/// </summary>
		public async Task<ValidationResultType?> GetValidationAsync()
		{
			ValidationResultType? result = null;

			if (this.IsMultiplicatedCampaign())
			{
				// The customer limit is awaited before scheduling so that the scheduled block can
				// read it as a plain bool.
				var isCustomerLimitReachedAsync = await _editableCampaignConditionPresenter.IsCustomerLimitReachedAsync();

				switch (_campaign.BlCampaign.ConditionsMetByType)
				{
					case CampaignConditionsMetByType.AllGroups:
						{
							await CustomTaskScheduler.Schedule(() =>
							{
								var maxCampaignProductByOnlyGroup = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyGroup(_campaign.BlCampaign, _blCampaignConditionGroup);

								// With AllGroups, every group must allow at least one campaign
								// product, so a group that allows fewer is an error by itself.
								if (maxCampaignProductByOnlyGroup < 1)
								{
									result = ValidationResultType.Error;
								}
								else if (!isCustomerLimitReachedAsync && ApplicationSessionContext.Instance.ExperimentalSettings.AreAssistCampaignConditionActive)
								{
									var maxCampaignProduct = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProduct(_campaign.BlCampaign);

									// This group sets the overall maximum. It is flagged when the
									// largest group or the header would allow more.
									if (maxCampaignProduct == maxCampaignProductByOnlyGroup)
									{
										var maxCampaignProductByOnlyMaxOrHeader = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyMaxGroupOrHeader(_campaign.BlCampaign);

										if (maxCampaignProductByOnlyGroup < maxCampaignProductByOnlyMaxOrHeader)
										{
											result = ValidationResultType.Warning;
										}
									}
								}
							});
							break;
						}
					case CampaignConditionsMetByType.EitherGroup:
						{
							await CustomTaskScheduler.Schedule(() =>
							{
								var maxCampaignProductByOnlyAllGroups = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyAllGroups(_campaign.BlCampaign, false);
								var maxCampaignProductByOnlyGroup = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyGroup(_campaign.BlCampaign, BlCampaignConditionGroup);

								// With EitherGroup, a group that allows nothing is an error only
								// when all groups together also allow nothing.
								if (maxCampaignProductByOnlyGroup == 0)
								{
									if (maxCampaignProductByOnlyAllGroups == 0)
									{
										result = ValidationResultType.Error;
									}
								}
								else if (!isCustomerLimitReachedAsync && ApplicationSessionContext.Instance.ExperimentalSettings.AreAssistCampaignConditionActive)
								{
									var maxCampaignProductByOnlyAllWithoutConditionsGroups = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyAllGroups(_campaign.BlCampaign, true);
									var maxCampaignProduct = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProduct(_campaign.BlCampaign);

									// The true argument on the earlier call selects the
									// groups-without-conditions figure. A warning follows when
									// that figure holds back the overall maximum below what the
									// header allows.
									if (maxCampaignProduct >= maxCampaignProductByOnlyAllWithoutConditionsGroups)
									{
										var maxCampaignProductByOnlyHeader = _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyHeader(_campaign.BlCampaign);

										if (maxCampaignProductByOnlyAllWithoutConditionsGroups < maxCampaignProductByOnlyHeader)
										{
											result = ValidationResultType.Warning;
										}
									}
								}
							});
							break;
						}
				}
			}

			return result;
		}

		/// <summary>
		/// Disposes only the editable product entries; the read-only entries are left alone.
		/// </summary>
		internal void Dispose()
		{
			if (_campaignConditionProducts != null)
			{
				foreach (var editableCampaignConditionProduct in _campaignConditionProducts
					.Where(x => !x.IsReadOnly)
					.Select(x => (EditableCampaignConditionProduct)x))
				{
					editableCampaignConditionProduct.Dispose();
				}
			}
		}

		/// <summary>
		/// This is the callback given to each editable product. It posts TotalQuantityChanged,
		/// refreshes either the maximum campaign quantity or the scales, and then notifies the
		/// owner through _totalQuantityChanged.
		/// </summary>
		internal async Task RaiseTotalQuantityChangedEvent(EditableCampaignConditionProduct editableCampaignConditionProduct)
		{
			// The handler is copied to a local so that the null check and the posted call use the
			// same delegate.
			var handler = TotalQuantityChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() => 
				{
					handler(this, EventArgs.Empty);
				});
			}

			if (this.IsMultiplicatedCampaign())
			{
				var oldMaxCampaignProduct = _actualMaxCampaignProduct.Item2;

				await SetMaxCampaignProductByOnlyGroupAsync();

				// A null maximum is treated as 0, so a change from null to 0 does not count as a
				// change.
				if ((oldMaxCampaignProduct ?? 0) != (_actualMaxCampaignProduct.Item2 ?? 0))
				{
					// When the maximum changed, the owner is called with nulls rather than with
					// this group and product. The other groups are then told through the
					// presenter, and finally this group's own event is raised.
					await _totalQuantityChanged(null, null);
					_editableCampaignConditionPresenter.RaiseAllMaxQuantityCampaignProductsChangedEvent(this, editableCampaignConditionProduct);
					RaiseMaxQuantityCampaignProductsChangedEvent();
				}
				else
				{
					await _totalQuantityChanged(this, editableCampaignConditionProduct);
				}
			}
			else
			{
				var actualScale = _actualScale;

				await SetScalesAsync();

				// Scales are compared with Equals. ScaleChanged is raised only when the actual
				// scale differs; the owner is called with this group and product in both cases.
				if (!Equals(actualScale, _actualScale))
				{
					RaiseScaleChangedChangedEvent();
					await _totalQuantityChanged(this, editableCampaignConditionProduct);
				}
				else
				{
					await _totalQuantityChanged(this, editableCampaignConditionProduct);
				}
			}
		}

		/// <summary>
		/// Like the scale event below, this posts its handler to the UI context instead of calling
		/// it on the current thread.
		/// </summary>
		internal void RaiseMaxQuantityCampaignProductsChangedEvent()
		{
			var handler = MaxQuantityCampaignProductsChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() =>
				{
					handler(this, EventArgs.Empty);
				});
			}
		}

		internal void RaiseScaleChangedChangedEvent()
		{
			var handler = ScaleChanged;
			if (handler != null)
			{
				ApplicationSessionContext.Instance.PostInUiContext(() =>
				{
					handler(this, EventArgs.Empty);
				});
			}
		}

		/// <summary>
		/// The constructor is private, so this factory is the only way to create a group from
		/// outside the class.
		/// </summary>
		[SchedulerInvocationRequired]
		internal static EditableCampaignConditionGroup Create(
			EditableCampaignConditionPresenter editableCampaignConditionPresenter,
			Campaign campaign,
			EditableOrderDraft editableOrderDraft,
			BusinessLayer.Campaigns.CampaignConditionGroup campaignConditionGroup,
			List<EditableOrderItem> editableOrderItems,
			Func<EditableCampaignConditionGroup, EditableCampaignConditionProduct, Task> totalQuantityChanged)
		{
			return new EditableCampaignConditionGroup(
				editableCampaignConditionPresenter,
				campaign,
				editableOrderDraft,
				campaignConditionGroup,
				editableOrderItems,
				totalQuantityChanged);
		}

		private async Task SetMaxCampaignProductByOnlyGroupAsync()
		{
			await CustomTaskScheduler.Schedule(() =>
			{
				// This recomputes the value every time it is called and marks it as loaded.
				_actualMaxCampaignProduct = new Tuple<bool, int?>(true, _editableOrderDraft.BlOrderDraft.GetMaxCampaignProductByOnlyGroup(_campaign.BlCampaign, _blCampaignConditionGroup));
			});
		}

		private async Task SetMinScaleAsync()
		{
			if (_minScale == null)
			{
				var scales = await GetScalesAsync();
				_minScale = scales.FirstOrDefault();
			}
		}

		private async Task SetScalesIfNeededAsync()
		{
			if (_setScales)
			{
				await SetScalesAsync();
				_setScales = false;
			}
		}

		/// <summary>
		/// Sorts the scales by BuyQuantity descending before both setters run, because each setter
		/// relies on that order.
		/// </summary>
		private async Task SetScalesAsync()
		{
			var scales = await GetScalesAsync();
			var scalesOrderByQtyDesc = scales.OrderByDescending(x => x.BuyQuantity).ToArray();

			var totalQuantity = await GetTotalQuantityAsync();

			SetActualScale(totalQuantity, scalesOrderByQtyDesc);
			SetNextScale(totalQuantity, scalesOrderByQtyDesc);
		}

		/// <summary>
		/// Picks the largest scale whose BuyQuantity is at or below the total. For example, with
		/// scales 10, 20 and 50 and a total of 25, the actual scale is 20. It is null when the
		/// total is null or below every scale.
		/// </summary>
		private void SetActualScale(decimal? totalQuantity, CampaignConditionGroupScale[] scalesOrderByQtyDesc)
		{
			_actualScale = null;

			if (totalQuantity != null)
			{
				foreach (var scale in scalesOrderByQtyDesc)
				{
					if (totalQuantity.Value >= scale.BuyQuantity)
					{
						_actualScale = scale;
						break;
					}
				}
			}
		}

		/// <summary>
		/// Picks the smallest scale above the total, or the top scale when the total already
		/// reaches it. With scales 50, 20 and 10: a total of 15 gives 20; a total of 5 gives 10; a
		/// total of 60 gives 50 with _isMaxScaleReached true. With no scales, the next scale stays
		/// null.
		/// </summary>
		private void SetNextScale(decimal? totalQuantity, CampaignConditionGroupScale[] scalesOrderByQtyDesc)
		{
			_nextScale = null;
			_isMaxScaleReached = false;

			if (totalQuantity != null)
			{
				var isTheFirstTime = true;
				foreach (var scale in scalesOrderByQtyDesc)
				{
					// This can only match on the first, highest scale, which is the case where the
					// maximum has been reached.
					if (totalQuantity.Value >= scale.BuyQuantity && isTheFirstTime)
					{
						_nextScale = scale;
						_isMaxScaleReached = totalQuantity.Value >= scale.BuyQuantity;
						break;
					}

					// Each scale above the total replaces the previous candidate, so the last one
					// kept is the closest above the total.
					if (totalQuantity.Value < scale.BuyQuantity)
					{
						_nextScale = scale;
						_isMaxScaleReached = false;
						isTheFirstTime = false;
						continue;
					}

					// The first scale at or below the total, after a higher one has been seen,
					// ends the search.
					break;
				}
			}
		}
	}
}
