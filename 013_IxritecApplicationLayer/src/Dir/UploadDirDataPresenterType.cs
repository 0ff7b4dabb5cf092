/*
 * Presenter modes for Dir data upload: None, Foreground or Background.
 */
namespace Ixritec.ApplicationLayer.Dir
{
    public enum UploadDirDataPresenterType
    {
        None,

        Foreground,

        Background
    }
}
