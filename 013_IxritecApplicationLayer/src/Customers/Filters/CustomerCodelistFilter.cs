/*
 * Multi-select filter over codelist items, built for one of 24 filter types: Codelist1–12 and
 * SalesTeamCodelist1–12. The filter is active when at least one item is selected, and the delegate
 * passed in applies the selection to the customer builder. SetNewValue picks the id list that
 * matches Type from the serialized value and rebuilds the selection from AvailableValues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.Customers.Filters;

public class CustomerCodelistFilter : CustomerManyFromManyFilter<CodelistItem>
{
	public string CodelistLabel { get; private set; }

	/// <summary>
	/// Reports items only when the codelist offers at least one value.
	/// </summary>
	internal override bool HasAvailableItems => AvailableValues.Any();

	/// <summary>
	/// The creator supplies executeSetFilter, which decides how the selected items narrow the
	/// customer query. CodelistLabel is stored only for display.
	/// </summary>
	internal CustomerCodelistFilter(CustomerFilterType filterType, string codelistLabel, IEnumerable<CodelistItem> availableValues, global::System.Func<CustomerCollectionFilterBuilder, IEnumerable<CodelistItem>, Task> executeSetFilter)
		: base(filterType, availableValues, GetIsActive, executeSetFilter)
	{
		CodelistLabel = codelistLabel;
	}

	internal override void SetNewValue(SerializedCustomerFilterValue value)
	{
		// The result is null when Type has no case below or the stored list is null. Both are
		// treated as an empty selection, which clears the current one.
		List<int> codelistValuesByCodelistFilterType = GetCodelistValuesByCodelistFilterType(value);
		if (codelistValuesByCodelistFilterType == null)
		{
			codelistValuesByCodelistFilterType = new List<int>();
		}
		// SequenceEqual is order-sensitive. Selected ids [1, 2] against stored [2, 1] count as a
		// change and trigger a rebuild and OnValueChanged.
		if (!base.Values.Select((CodelistItem x) => x.CodelistItemInternalId).SequenceEqual(codelistValuesByCodelistFilterType))
		{
			base.Values.Clear();
			// The selection is rebuilt in AvailableValues order and keeps only ids that exist
			// there. For example, stored [5, 9] with only item 5 available selects just item 5.
			base.Values.AddRange(base.AvailableValues.Where((CodelistItem x) => codelistValuesByCodelistFilterType.Contains(x.CodelistItemInternalId)));
			OnValueChanged();
		}
	}

	private List<int> GetCodelistValuesByCodelistFilterType(SerializedCustomerFilterValue value)
	{
		List<int> result = null;
		// Each filter type reads its own id list from the serialized value. Codelist types read
		// CodelistN lists, and sales-team types read StCodelistN lists.
		switch (Type)
		{
		case CustomerFilterType.Codelist1:
			result = value.Codelist1InternalIds;
			break;
		case CustomerFilterType.Codelist2:
			result = value.Codelist2InternalIds;
			break;
		case CustomerFilterType.Codelist3:
			result = value.Codelist3InternalIds;
			break;
		case CustomerFilterType.Codelist4:
			result = value.Codelist4InternalIds;
			break;
		case CustomerFilterType.Codelist5:
			result = value.Codelist5InternalIds;
			break;
		case CustomerFilterType.Codelist6:
			result = value.Codelist6InternalIds;
			break;
		case CustomerFilterType.Codelist7:
			result = value.Codelist7InternalIds;
			break;
		case CustomerFilterType.Codelist8:
			result = value.Codelist8InternalIds;
			break;
		case CustomerFilterType.Codelist9:
			result = value.Codelist9InternalIds;
			break;
		case CustomerFilterType.Codelist10:
			result = value.Codelist10InternalIds;
			break;
		case CustomerFilterType.Codelist11:
			result = value.Codelist11InternalIds;
			break;
		case CustomerFilterType.Codelist12:
			result = value.Codelist12InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist1:
			result = value.StCodelist1InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist2:
			result = value.StCodelist2InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist3:
			result = value.StCodelist3InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist4:
			result = value.StCodelist4InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist5:
			result = value.StCodelist5InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist6:
			result = value.StCodelist6InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist7:
			result = value.StCodelist7InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist8:
			result = value.StCodelist8InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist9:
			result = value.StCodelist9InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist10:
			result = value.StCodelist10InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist11:
			result = value.StCodelist11InternalIds;
			break;
		case CustomerFilterType.SalesTeamCodelist12:
			result = value.StCodelist12InternalIds;
			break;
		}
		return result;
	}

	private static bool GetIsActive(IEnumerable<CodelistItem> codelistItems)
	{
		return codelistItems.Any();
	}
}
