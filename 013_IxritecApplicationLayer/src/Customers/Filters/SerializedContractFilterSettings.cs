/*
 * Holds contract filter settings stored under fixed key names, with a nested date setting that
 * pairs a date with a comparison operator.
 */
#region

using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Contracts;
using Ixritec.ApplicationLayer.Core.Filters;

#endregion

namespace Ixritec.ApplicationLayer.Customers.Filters
{
	[DataContract]
	internal class SerializedContractFilterSettings
	{
		/// <summary>
		/// Serialized data uses the DataMember key, not the property name, so renaming the property
		/// keeps the format but changing Name breaks it; Json.NET uses the given converter here
		/// instead of its default list handling.
		/// </summary>
		[DataMember(Name = "CONTRACT_TYPE")]
		[JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<Int32>))]
		internal List<Int32> ContractTypeInternalIds { get; set; }
		
		[DataMember(Name = "CONTRACT_STATUS")]
		[JsonConverter(typeof(CustomerListJsonConverterWithHistoricalValuesAsSingleObject<ContractStatus>))]
		internal List<ContractStatus> ContractStatuses { get; set; }
		
		[DataMember(Name = "CONTRACT_DATE")]
		internal SerializedContractDateFilterSettings Date { get; set; }
	}

	[DataContract]
	internal class SerializedContractDateFilterSettings
	{
		/// <summary>
		/// Null when no date is present, so callers must handle a missing date.
		/// </summary>
		[DataMember(Name = "value")]
		internal DateTime? ContractValidFrom { get; set; }
		
		[DataMember(Name = "compare")]
		internal FilterSettingOperator ContractDateOperator { get; set; }
	}
}
