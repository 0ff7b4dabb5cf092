/*
 * Whether a POS material has serial numbers.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum PosMaterialSerialNumberType
	{
		WithSerialNumber,
		WithoutSerialNumber
	}
}
