/*
 * Text field identifiers; Reserved is 0 and the default, and ExternalId is 7.
 */
namespace Ixritec.ApplicationLayer.Core.Fields
{
    public enum TextFieldName
    {
        Reserved,

        Note,

        CustomerPONumber,

        OrderNumber,

        DeliveryRemark,

        GenInfo,

        CommitmentNote,

        ExternalId
    }
}
