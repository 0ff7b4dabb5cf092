/*
 * Distribution list validation failures: an empty mandatory field or a name already in use.
 */
namespace Ixritec.BusinessLayer.DistributionLists
{
    public enum DistributionListValidationFailure
    {
        MandatoryFieldHasNoValue,
        NameIsAlreadyUsed,
    }
}
