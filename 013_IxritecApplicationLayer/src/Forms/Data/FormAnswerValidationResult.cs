/*
 * Pairs an editable form question with the validation results produced for it, so a caller knows
 * which question a set of results belongs to. Both values are set internally and read-only
 * afterwards.
 */
using Ixritec.ApplicationLayer.Forms.Questions;

namespace Ixritec.ApplicationLayer.Forms.Data
{
    public class FormAnswerValidationResult
    {
        internal FormAnswerValidationResult(EditableFormQuestion editableFormQuestion,
                                            FormQuestionValidationCollectionPresenter validationResults)
        {
            ValidationResults = validationResults;
            EditableFormQuestion = editableFormQuestion;
        }

        public EditableFormQuestion EditableFormQuestion { get; private set; }
        public FormQuestionValidationCollectionPresenter ValidationResults { get; private set; }
    }
}
