/*
 * Fields a barcode value is matched against: barcode, serial number or tag number.
 */
using PosMaterialBusinessLayer = Ixritec.BusinessLayer.PosMaterials;

namespace Ixritec.ApplicationLayer.PosMaterials.PosAudits
{
	public enum PosMaterialBarcodeMatchingField
	{
		Barcode,
		SerialNumber,
		TagNumber
	}
}
