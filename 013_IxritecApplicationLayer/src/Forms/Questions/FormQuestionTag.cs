/*
 * Wraps a business-layer question tag, exposing its text and id. TagId reads through the internal
 * formQuestionTagBl accessor, which returns the same wrapped object as the field.
 */
namespace Ixritec.ApplicationLayer.Forms.Questions
{
    public class FormQuestionTag
    {
        readonly BusinessLayer.Forms.FormQuestionTag _blPhotoQuestionTag;

        public FormQuestionTag(BusinessLayer.Forms.FormQuestionTag blPhotoQuestionTag)
        {
            _blPhotoQuestionTag = blPhotoQuestionTag;
        }

        internal BusinessLayer.Forms.FormQuestionTag formQuestionTagBl
        {
            get => _blPhotoQuestionTag;
        }

        public string Tag
        {
            get => _blPhotoQuestionTag.Tag;
        }

        public int TagId
        {
            get => formQuestionTagBl.TagId;
        }
    }
}
