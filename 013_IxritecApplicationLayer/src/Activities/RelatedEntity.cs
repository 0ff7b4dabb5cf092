/*
 * What an activity relates to: a customer or nothing.
 */
namespace Ixritec.ApplicationLayer.Activities
{
    public enum RelatedEntity
    {
        Customer,
        None
    }
}
