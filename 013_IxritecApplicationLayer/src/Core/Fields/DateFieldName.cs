/*
 * Date field identifiers: DeliveryDate, which is the default, and GenInfo.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum DateFieldName
    {
        DeliveryDate,

        GenInfo
    }
}
