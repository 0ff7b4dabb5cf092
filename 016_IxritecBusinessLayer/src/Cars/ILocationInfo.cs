/*
 * Location info contract exposing only its LocationInfoType kind.
 */
namespace Ixritec.BusinessLayer.Cars
{
    public interface ILocationInfo
    {
        LocationInfoType Type
        {
            get;
        }
    }
}
