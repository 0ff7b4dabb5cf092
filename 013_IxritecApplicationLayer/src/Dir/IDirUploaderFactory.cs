/*
 * Produces IDirUploader instances through a single Create call.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    internal interface IDirUploaderFactory
    {
        IDirUploader Create();
    }
}
