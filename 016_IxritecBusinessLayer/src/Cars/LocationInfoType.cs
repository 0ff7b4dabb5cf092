/*
 * Location info kinds: customer (0) or free text (1).
 */
namespace Ixritec.BusinessLayer.Cars
{
    public enum LocationInfoType
    {
        Customer = 0,
        Text = 1
    }
}
