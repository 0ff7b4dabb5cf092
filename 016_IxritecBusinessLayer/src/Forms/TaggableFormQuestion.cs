/*
 * Base for question types that carry tags. It loads the collection of tags available for the
 * question id lazily, the first time AvailableTagsCollection is read.
 */
namespace Ixritec.BusinessLayer.Forms
{
    using System;

    public abstract class TaggableFormQuestion : FormQuestion
    {
        private Lazy<FormQuestionTagsCollection> _availableTagsCollection;

        internal TaggableFormQuestion(int formQuestionInternalId,
                                      Forms.FormAnswer formAnswer)
            : base(formQuestionInternalId, formAnswer)
        {
            _availableTagsCollection = new Lazy<FormQuestionTagsCollection>(() => new FormQuestionTagsCollection(formQuestionInternalId));
        }

        public FormQuestionTagsCollection AvailableTagsCollection
        {
            get { return _availableTagsCollection.Value; }
        }
    }
}
