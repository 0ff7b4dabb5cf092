/*
 * Says whether a scene's photos are stitched on the server or the front end.
 */
namespace DalleZo.Dir.Contract.Enums
{
    public enum StitchType
    {
        ServerSideStitch = 0,
        FrontendSideStitch = 1,
    }
}
