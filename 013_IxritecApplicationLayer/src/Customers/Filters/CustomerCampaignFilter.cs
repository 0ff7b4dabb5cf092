/*
 * Filters customers by campaigns whose selected periods intersect a window that starts at DateFrom
 * and spans DisplayedDay days, optionally narrowed to one campaign type. GetCampaignsAsync and
 * SetFilter build the same campaign filter and load the same lazily created CampaignCollection on
 * CustomTaskScheduler. The first turns the result into timeline data, and the second restricts the
 * customer builder to those campaigns. SetNewValue restores the value from serialized settings,
 * and ClearValue returns it to the inactive defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Campaigns;
using Ixritec.ApplicationLayer.Campaigns.Data;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.ColorPalettes;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Campaigns;
using Ixritec.BusinessLayer.Customers;
using Campaign = Ixritec.ApplicationLayer.Campaigns.Campaign;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class CustomerCampaignFilter : CustomerFilter
{
	/// <summary>
	/// Created on first read and shared by both GetCampaignsAsync and SetFilter, so each call loads
	/// into this same instance.
	/// </summary>
	private CampaignCollection _campaignCollection;

	public CampaignFilterValue Value { get; set; }

	public IEnumerable<CampaignPeriodType> PeriodTypes { get; private set; }

	public IEnumerable<CodelistItem> CampaignTypes { get; private set; }

	public IEnumerable<CampaignDisplayedDaysType> DayPeriods { get; private set; }

	public override CustomerFilterType Type => CustomerFilterType.Campaigns;

	/// <summary>
	/// Only a start date activates the filter. Choosing a campaign type or period types alone
	/// leaves it inactive.
	/// </summary>
	public override bool IsActive => Value.DateFrom.HasValue;

	internal override bool HasAvailableItems => true;

	private CampaignCollection CampaignCollection
	{
		get
		{
			if (_campaignCollection == null)
			{
				// The first read needs ApplicationSessionContext.Instance.CurrentUser to be set,
				// because the collection is bound to that user's BL user.
				_campaignCollection = new CampaignCollection(ApplicationSessionContext.Instance.CurrentUser.BlUser);
			}
			return _campaignCollection;
		}
	}

	internal CustomerCampaignFilter(IEnumerable<CampaignPeriodType> periodTypes, IEnumerable<CodelistItem> campaignTypes)
	{
		Value = new CampaignFilterValue();
		// The value gets its own copy of the list, so every offered period type starts selected.
		// PeriodTypes keeps the full set so that ClearValue can restore it.
		Value.PeriodTypes = periodTypes.ToList();
		PeriodTypes = periodTypes;
		CampaignTypes = campaignTypes;
		// Lists every member of CampaignDisplayedDaysType as a choice.
		DayPeriods = GetValues<CampaignDisplayedDaysType>();
	}

	public async Task<CampaignTimeLineData> GetCampaignsAsync()
	{
		// Stays null when the filter is inactive, so callers receive null rather than empty
		// timeline data.
		CampaignTimeLineData timelineData = null;
		if (IsActive)
		{
			await CustomTaskScheduler.Schedule(delegate
			{
				CampaignCollectionFilterBuilder campaignCollectionFilterBuilder = new CampaignCollectionFilterBuilder();
				// The window end is DateFrom plus the enum's integer value minus one, so the start
				// day is counted. For example, a member with value 14 and a start on the 1st gives
				// a window that ends on the 14th.
				campaignCollectionFilterBuilder.FilterCampaignsWherePeriodIntersects(ConvertToCampaignPeriods(Value.PeriodTypes), Value.DateFrom, Value.DateFrom.Value.AddDays((int)Value.DisplayedDay - 1));
				if (Value.CampaignType != null)
				{
					campaignCollectionFilterBuilder.FilterCampaignsWhereCampaignTypeIs(Value.CampaignType.BlCodelistItem);
				}
				CampaignCollection.LoadItems(campaignCollectionFilterBuilder);
				// Wraps each BL campaign in an application-layer Campaign and gives it a color
				// type from CampaignColorManager.
				List<Campaign> campaigns = CampaignCollection.Select(delegate(Ixritec.BusinessLayer.Campaigns.Campaign x)
				{
					Campaign campaign = new Campaign(x);
					campaign.ColorType = CampaignColorManager.Instance.GetCampaignColorType(campaign);
					return campaign;
				}).ToList();
				// Pairs the collection's overall campaign range with the wrapped campaigns.
				timelineData = new CampaignTimeLineData(CampaignCollection.GetCampaignsRange(), campaigns);
			});
		}
		return timelineData;
	}

	/// <summary>
	/// Resets to the inactive state: no date, no type, all offered period types in a fresh list,
	/// and FourteenDays as the span.
	/// </summary>
	public override void ClearValue()
	{
		Value.DateFrom = null;
		Value.CampaignType = null;
		Value.PeriodTypes = new List<CampaignPeriodType>(PeriodTypes);
		Value.DisplayedDay = CampaignDisplayedDaysType.FourteenDays;
	}

	internal override async Task<bool> SetFilter(CustomerCollectionFilterBuilder filter)
	{
		bool result = false;
		// The object cast makes the null test a reference comparison. When there is no builder or
		// no date, the method returns false without doing any work.
		if ((object)filter != null && IsActive)
		{
			await CustomTaskScheduler.Schedule(delegate
			{
				CampaignCollectionFilterBuilder campaignCollectionFilterBuilder = new CampaignCollectionFilterBuilder();
				campaignCollectionFilterBuilder.FilterCampaignsWherePeriodIntersects(ConvertToCampaignPeriods(Value.PeriodTypes), Value.DateFrom, Value.DateFrom.Value.AddDays((int)Value.DisplayedDay - 1));
				if (Value.CampaignType != null)
				{
					campaignCollectionFilterBuilder.FilterCampaignsWhereCampaignTypeIs(Value.CampaignType.BlCodelistItem);
				}
				CampaignCollection.LoadItems(campaignCollectionFilterBuilder);
				// Narrows the customer query to customers of the campaigns that were just loaded.
				filter.FilterCustomersFromCampaings(CampaignCollection);
				result = true;
			});
		}
		return result;
	}

	internal override void SetNewValue(SerializedCustomerFilterValue value)
	{
		// When CampaignFilterValue.Equals reports the settings as equal, nothing is copied and
		// OnValueChanged does not fire.
		if (!Value.Equals(value.CampaignFilterSettings))
		{
			Value.DateFrom = value.CampaignFilterSettings.From;
			// The stored TimeRange is cast through int into the enum. A missing range falls back
			// to FourteenDays, the same default that ClearValue uses.
			Value.DisplayedDay = (value.CampaignFilterSettings.TimeRange.HasValue ? ((CampaignDisplayedDaysType)(int)value.CampaignFilterSettings.TimeRange.Value) : CampaignDisplayedDaysType.FourteenDays);
			// Matches by internal id among the offered CampaignTypes. An id not found there leaves
			// CampaignType null, which means no type restriction.
			Value.CampaignType = CampaignTypes.FirstOrDefault((CodelistItem x) => x.CodelistItemInternalId == value.CampaignFilterSettings.CampaignTypeId);
			// An empty stored period list becomes all three period types rather than none.
			Value.PeriodTypes = (value.CampaignFilterSettings.CampaignPeriodTypes.Any() ? new List<CampaignPeriodType>(value.CampaignFilterSettings.CampaignPeriodTypes) : new List<CampaignPeriodType>
			{
				CampaignPeriodType.InStorePeriod,
				CampaignPeriodType.PlanningPeriod,
				CampaignPeriodType.WHBuyingPeriod
			});
			OnValueChanged();
		}
	}

	/// <summary>
	/// Maps each application period type to its BL CampaignPeriod. A type with no case is left out
	/// of the result.
	/// </summary>
	private IEnumerable<CampaignPeriod> ConvertToCampaignPeriods(IEnumerable<CampaignPeriodType> campaignPeriodTypes)
	{
		List<CampaignPeriod> list = new List<CampaignPeriod>();
		foreach (CampaignPeriodType campaignPeriodType in campaignPeriodTypes)
		{
			switch (campaignPeriodType)
			{
			case CampaignPeriodType.InStorePeriod:
				list.Add(CampaignPeriod.InStore);
				break;
			case CampaignPeriodType.PlanningPeriod:
				list.Add(CampaignPeriod.Planning);
				break;
			case CampaignPeriodType.WHBuyingPeriod:
				list.Add(CampaignPeriod.WholesalerBuying);
				break;
			}
		}
		return list;
	}

	/// <summary>
	/// Enum.GetValues returns an untyped Array, so each element is cast back to T.
	/// </summary>
	private static IEnumerable<T> GetValues<T>()
	{
		return from object value in global::System.Enum.GetValues(typeof(T))
			select (T)value;
	}
}
