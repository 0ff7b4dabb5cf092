/*
 * Carries a read-only form answer to a handler that shows a preview. Unlike the fill request, it
 * has no save delegate, and its constructor is public.
 */
#region Using Directives


#endregion

namespace Ixritec.ApplicationLayer.Forms.Data
{
    public class PreviewFormNeededEventArgs
    {
        #region Private members

        private readonly ReadOnlyFormAnswer _readonlyFormAnswerToPreview;

        #endregion

        public PreviewFormNeededEventArgs(ReadOnlyFormAnswer readonlyFormAnswerToPreview)
        {
            _readonlyFormAnswerToPreview = readonlyFormAnswerToPreview;
        }

        public ReadOnlyFormAnswer FormAnswerToPreview
        {
            get {return _readonlyFormAnswerToPreview;}
        }
    }
}
