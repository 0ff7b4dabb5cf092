/*
 * Holds one string per platform, mapped by Newtonsoft.Json to the JSON keys android, ios and
 * windows.
 */
using Newtonsoft.Json;

namespace Ixritec.ApplicationLayer.Activities
{
	public class ActivityStepExternalApplicationParameter
	{
		[JsonProperty("android")]
		public string Android { get; set; }

		[JsonProperty("ios")]
		public string iOS { get; set; }

		[JsonProperty("windows")]
		public string Windows { get; set; }
	}
}
