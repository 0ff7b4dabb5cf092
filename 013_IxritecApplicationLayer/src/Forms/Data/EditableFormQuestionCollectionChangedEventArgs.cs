/*
 * Describes a change to a collection of editable form questions: the presenter holding the
 * questions, the index where the change starts, and the kind of change. Only code in this assembly
 * can create it, and all three values are read-only once set.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Forms.Questions;

namespace Ixritec.ApplicationLayer.Forms.Data
{
    public class EditableFormQuestionCollectionChangedEventArgs
    {
        internal EditableFormQuestionCollectionChangedEventArgs(
            CollectionPresenter<EditableFormQuestion> formQuestions, int startIndex,
            EditableFormQuestionCollectionAction action)
        {
            FormQuestions = formQuestions;
            StartIndex = startIndex;
            Action = action;
        }

        public CollectionPresenter<EditableFormQuestion> FormQuestions { get; private set; }
        public int StartIndex { get; private set; }
        public EditableFormQuestionCollectionAction Action { get; private set; }
    }
}
