/*
 * Wraps a single option value of a form question, set once when created.
 */
namespace Ixritec.BusinessLayer.Forms
{
    public class FormQuestionOption
    {
        internal FormQuestionOption(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
