/*
 * Movement availability split by whether items carry serial numbers.
 */
namespace Ixritec.ApplicationLayer.PosMaterials
{
	public enum EditablePosMaterialMovementAvailableType
	{
		WithSerialNumber,
		WithoutSerialNumber
	}
}
