/*
 * Pos material kinds, with or without a serial number, valued 0 and 1.
 */
namespace Ixritec.BusinessLayer.PosMaterials
{
    public enum PosMaterialSerialNumberType
    {
        WithSerialNumber,
        WithoutSerialNumber
    }
}
