/*
 * Product detail tabs, read and written by Newtonsoft.Json through StringEnumTolerantConverter.
 */
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters;

namespace Ixritec.ApplicationLayer.Products.Configurations
{
	[JsonConverter(typeof(StringEnumTolerantConverter))]
	public enum ProductDetailTabItems
	{
		Overview,
		GeneralInfo,
		Attachments,
		CustomInfo,
		Packaging,
		Barcodes,
		Returnables,
		Availability,
	}
}
