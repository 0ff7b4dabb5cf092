/*
 * Read-only base class plus a factory that picks the concrete read-only wrapper from a business
 * question's Type. Create compares the type against each known kind in turn and casts the business
 * object to the matching class. If Type and the runtime class disagree, that cast throws an
 * InvalidCastException. A type not handled by any branch falls through and returns null, so
 * callers must be ready for a null result.
 */
using Ixritec.BusinessLayer.Forms;

namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public abstract class ReadOnlyFormQuestion : FormQuestion
    {
        internal ReadOnlyFormQuestion(BusinessLayer.Forms.FormQuestion formQuestion) : base(formQuestion)
        {

        }

        /// <summary>
        /// Example: a question whose Type is Numeric yields a ReadOnlyNumericFormQuestion around
        /// the same business object. Nothing is loaded or copied here.
        /// </summary>
        internal static ReadOnlyFormQuestion Create(BusinessLayer.Forms.FormQuestion formQuestion)
        {
            ReadOnlyFormQuestion readOnlyFormQuestion = null;

            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Calculated)
            {
                readOnlyFormQuestion = new ReadOnlyCalculatedFormQuestion((BusinessLayer.Forms.CalculatedFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Customer)
            {
                readOnlyFormQuestion = new ReadOnlyCustomerFormQuestion((CustomerFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Date)
            {
                readOnlyFormQuestion = new ReadOnlyDateFormQuestion((DateFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Logical)
            {
                readOnlyFormQuestion = new ReadOnlyLogicalFormQuestion((LogicalFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.ManyFromMany)
            {
                readOnlyFormQuestion = new ReadOnlyManyFromManyFormQuestion((ManyFromManyFormQuestion)formQuestion);
            }
            else if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Numeric)
            {
                readOnlyFormQuestion = new ReadOnlyNumericFormQuestion((NumericFormQuestion)formQuestion);
            }
            else if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.OneFromMany)
            {
                readOnlyFormQuestion = new ReadOnlyOneFromManyFormQuestion((OneFromManyFormQuestion)formQuestion);
            }
            else if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Photo)
            {
                // The Photo type covers two business classes. A MultiPhotoFormQuestion gets the
                // multi-photo wrapper, and any other Photo question is cast to PhotoFormQuestion.
                var questionAsMulti = formQuestion as MultiPhotoFormQuestion;

                if (questionAsMulti != null)
                {
                    readOnlyFormQuestion = new ReadOnlyMultiPhotoFormQuestion(questionAsMulti);
                }
                else
                {
                    readOnlyFormQuestion = new ReadOnlyPhotoFormQuestion((PhotoFormQuestion)formQuestion);
                }
            }
            else if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Product)
            {
                readOnlyFormQuestion = new ReadOnlyProductFormQuestion((ProductFormQuestion)formQuestion);
            }
            else if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Text)
            {
                readOnlyFormQuestion = new ReadOnlyTextFormQuestion((TextFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Wholesaler)
            {
                readOnlyFormQuestion = new ReadOnlyWholesalerFormQuestion((WholesalerFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.CustomerContact)
            {
                readOnlyFormQuestion = new ReadOnlyCustomerContactFormQuestion((CustomerContactFormQuestion)formQuestion);
            }
            else
            if (formQuestion.Type == BusinessLayer.Forms.FormQuestionType.Group)
            {
                // Unlike the other branches, the group wrapper's constructor takes the base type
                // and casts it again itself.
                readOnlyFormQuestion = new ReadOnlyGroupFormQuestion((BusinessLayer.Forms.GroupFormQuestion)formQuestion);
            }

            // A null result means the Type matched no branch.
            return readOnlyFormQuestion;
        }
    }
}
