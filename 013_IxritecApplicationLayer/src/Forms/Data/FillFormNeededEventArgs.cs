/*
 * Hands a form answer that needs filling to a handler, together with an asynchronous delegate that
 * saves it once filled. Only code in this assembly can create it, and both values are fixed at
 * construction.
 */
#region Using Directives

using System;
using System.Threading.Tasks;

#endregion

namespace Ixritec.ApplicationLayer.Forms.Data
{
    public class FillFormNeededEventArgs
    {
        #region Private members

        private readonly EditableFormAnswer _editableFormAnswerToFill;
        private readonly Func<Task> _saveFilledFormAnswerAsync;

        #endregion

        internal FillFormNeededEventArgs(EditableFormAnswer editableFormAnswerToFill, Func<Task> saveFilledFormAnswerAsync)
        {
            _editableFormAnswerToFill = editableFormAnswerToFill;
            _saveFilledFormAnswerAsync = saveFilledFormAnswerAsync;
        }

        public EditableFormAnswer FormAnswerToFill
        {
            get{return _editableFormAnswerToFill;}
        }

        /// <summary>
        /// Returns the delegate itself, so nothing is saved until a caller invokes it and awaits
        /// the returned task.
        /// </summary>
        public Func<Task> SaveFilledFormAnswerActionAsync
        {
            get { return _saveFilledFormAnswerAsync; }
        }
    }
}
