/*
 * Names every configurable product field, from ids and flags through prices, reserved values,
 * packaging and the twelve codelists to category name and flags.
 */
using Newtonsoft.Json;
using Ixritec.ApplicationLayer.Core.JsonConfiguration.Converters;

namespace Ixritec.ApplicationLayer.Products.Configurations
{
	/// <summary>
	/// Newtonsoft.Json uses StringEnumTolerantConverter for this enum whenever it reads or writes
	/// it, so configuration parsing depends on that converter.
	/// </summary>
	[JsonConverter(typeof(StringEnumTolerantConverter))]
	public enum ProductConfigurableFields
	{
		ExternalId,
		Name,
		LongName,
		SequenceNumber,
		Note,
		PLU,
		EUClass,
		IsNewProduct,
		IsProductWithSerialNumber,
		IsPosMaterial,
		IsWithFractionalQuantity,
		IsOutOfStock,
		IsCompetitive,
		IsService,
		IsDiscontinued,
		IsVirtual,
		IsRestrictedIfNotListed,
		IsReturnable,
		IsDefaultBarcodeProduct,
		IsComboProduct,
		Validity,
		Price,
		Price2,
		NReserved,
		LReserved,
		TReserved,
		NReserved2,
		LReserved2,
		TReserved2,
		VAT,
		FacingDimensions,
		MinimalPackagingUnit,
		DefaultPackagingUnit,
		Codelist1,
		Codelist2,
		Codelist3,
		Codelist4,
		Codelist5,
		Codelist6,
		Codelist7,
		Codelist8,
		Codelist9,
		Codelist10,
		Codelist11,
		Codelist12,
		PosMaterialType,
		CategoryName,
		Flags,
	}
}
