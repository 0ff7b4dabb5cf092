/*
 * Base presenter whose Type is None and whose Dispose does nothing;
 * ForegroundUploadDirDataPresenter overrides both.
 */
using System;

namespace Ixritec.ApplicationLayer.Dir
{
    public class UploadDirDataPresenter : IDisposable
    {
        internal UploadDirDataPresenter()
        {
        }

        public virtual UploadDirDataPresenterType Type => UploadDirDataPresenterType.None;

        public virtual void Dispose()
        {
        }
    }
}
