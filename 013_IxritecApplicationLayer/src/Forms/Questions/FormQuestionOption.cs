/*
 * Wraps a business-layer answer option, exposing its Value for display and giving the business
 * object back to other application-layer classes.
 */
namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class FormQuestionOption
    {
        private readonly BusinessLayer.Forms.FormQuestionOption _formQuestionOption;

        internal FormQuestionOption(BusinessLayer.Forms.FormQuestionOption formQuestionOption)
        {
            _formQuestionOption = formQuestionOption;
        }

        internal BusinessLayer.Forms.FormQuestionOption BlFormQuestionOption => _formQuestionOption;

        public string Value => _formQuestionOption.Value;
    }
}
