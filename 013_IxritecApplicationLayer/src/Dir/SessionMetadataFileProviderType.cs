/*
 * Selects the kind of session metadata file provider: Dir or Rir.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    internal enum SessionMetadataFileProviderType
    {
        Dir,

        Rir
    }
}
