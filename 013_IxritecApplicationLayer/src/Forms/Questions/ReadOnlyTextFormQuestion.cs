/*
 * Exposes a text question's answer read-only as the business object's string.
 */
#region Using Directives


using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

#endregion

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class ReadOnlyTextFormQuestion : ReadOnlyFormQuestion
    {
        private readonly BusinessLayer.Forms.TextFormQuestion _textFormQuestion;
        
        internal ReadOnlyTextFormQuestion(BusinessLayer.Forms.TextFormQuestion textFormQuestion)
            : base(textFormQuestion)
        {
            _textFormQuestion = textFormQuestion;
        }

        public override bool IsFilled
        {
            // Only null counts as unfilled, so an empty string counts as filled, unlike the photo
            // question's IsNullOrEmpty check.
            get { return (_textFormQuestion.Answer != null); }
        }
        public string Answer
        {
            get
            {
                return _textFormQuestion.Answer;
            }
        }
    }
}
