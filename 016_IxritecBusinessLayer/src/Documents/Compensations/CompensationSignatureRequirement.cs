/*
 * Compensation signature requirement: Optional 0 (the default), Mandatory 1, Custom 2.
 */
namespace Ixritec.BusinessLayer.Documents.Compensations
{
    internal enum CompensationSignatureRequirement
    {
        Optional,
        Mandatory,
        Custom
    }
}
