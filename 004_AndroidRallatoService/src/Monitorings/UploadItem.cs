/*
 * Base for cached upload requests. Type selects the branch in UploadManager, and Identifier lets
 * it spot requests added during a pass.
 */
namespace AndroidRallatoService.Monitorings
{
    internal abstract class UploadItem
    {
        internal abstract UploadItemType Type { get; }
        internal abstract string Identifier { get; }
    }
}
