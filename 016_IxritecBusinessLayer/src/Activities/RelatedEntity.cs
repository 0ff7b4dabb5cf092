/*
 * What an activity relates to; Customer is 0, None is 1.
 */
namespace Ixritec.BusinessLayer.Activities
{
    public enum RelatedEntity
    {
        Customer = 0,
        None = 1
    }
}
