/*
 * Carries one form answer and the kind of collection change made to it. Both are fixed at
 * construction, and only code in this assembly can create an instance.
 */
#region Using Directives

using System;

#endregion

namespace Ixritec.ApplicationLayer.Forms.Data
{
    public class EditableFormAnswerCollectionChangedEventArgs
    {
        internal EditableFormAnswerCollectionChangedEventArgs(EditableFormAnswer formAnswer, EditableFormAnswerCollectionAction action)
        {
            this.FormAnswer = formAnswer;
            this.Action = action;
        }

        public EditableFormAnswer FormAnswer { get; private set; }
        public EditableFormAnswerCollectionAction Action { get; private set; }
    }
}
