/*
 * Exposes the questions of a form answer as two lists that match by position, one of keys and one
 * of questions, which LoadItems resets before asking the repository to refresh. Count, the lookups
 * and enumeration throw InvalidOperationException until LoadItems has run. The enumerator reads
 * items by index up to a count taken when it is created. SetBusinessCollectionChanged passes add
 * and remove notices to subscribers, and refuses once the last created enumerator has started
 * moving.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Ixritec.BusinessLayer.Forms.Repository;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Forms
{
    public class FormQuestionCollection : IEnumerable<FormQuestion>
    {
        private readonly Lazy<FormQuestionRepository> _formQuestionRepository;
        private BusinessObjectCollectionEnumerateor<FormQuestion> _businessObjectCollectionEnumerateor;

        internal FormQuestionCollection(FormAnswer formAnswer)
        {
            // The lazy repository is shared with the form answer and is only created when
            // LoadItems first reads Value.
            _formQuestionRepository = formAnswer.FormQuestionRepository;
        }

        public event EventHandler<BusinessCollectionChangedArgs> BusinessCollectionChanged;

        /// <summary>
        /// PrimaryKeys and Questions match by index, and GetFormQuestion relies on that. Both stay
        /// null until LoadItems runs.
        /// </summary>
        internal List<int> PrimaryKeys { get; set; }

        internal List<FormQuestion> Questions { get; set; }

        public int Count()
        {
            if (PrimaryKeys == null)
            {
                throw new InvalidOperationException();
            }

            return PrimaryKeys.Count;
        }

        public FormQuestion GetFormQuestion(int questionInternalId)
        {
            FormQuestion formQuestion = null;

            if (PrimaryKeys == null)
            {
                throw new InvalidOperationException();
            }

            // IndexOf scans the list in order. An unknown id gives -1, and the method then returns
            // null rather than throwing.
            int index = PrimaryKeys.IndexOf(questionInternalId);

            if (index >= 0)
            {
                formQuestion = Questions[index];
            }

            return formQuestion;
        }

        public FormQuestion GetFormQuestionAtIndex(int index)
        {
            if (PrimaryKeys == null)
            {
                throw new InvalidOperationException();
            }

            return Questions[index];
        }

        public IEnumerable<int> LoadItems()
        {
            // Both lists are replaced with empty ones before the refresh. The list returned is
            // this same PrimaryKeys instance, so it shows whatever the refresh puts into it.
            PrimaryKeys = new List<int>();
            Questions = new List<FormQuestion>();

            _formQuestionRepository.Value.RefreshQuestionsWithoutEventsChanged();

            return PrimaryKeys;
        }

        public IEnumerator<FormQuestion> GetEnumerator()
        {
            // Count() is read once, so the enumerator covers only the keys present at this moment.
            // It is kept in a field so that change notices can check its position.
            _businessObjectCollectionEnumerateor = new BusinessObjectCollectionEnumerateor<FormQuestion>(GetFormQuestionAtIndex, Count());

            return _businessObjectCollectionEnumerateor;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void SetBusinessCollectionChanged(List<ChangeItemParameters> changeItems)
        {
            // With no subscribers, nothing is checked and no event is raised.
            if (BusinessCollectionChanged != null)
            {                
                    if (_businessObjectCollectionEnumerateor != null && _businessObjectCollectionEnumerateor.EunmeratorPosition > -1)
                    {
                        throw new InvalidOperationException();
                    }

                    foreach (ChangeItemParameters changeItem in changeItems)
                    {
                        CreateBusinessCollectionChanged(changeItem);
                    }      
            }
        }

        private void CreateBusinessCollectionChanged(ChangeItemParameters changeItemParameters)
        {
            // A value of 1 raises Add and 2 raises Remove, each with the changed items, the start
            // index and the question count. Any other value raises nothing.
            switch (changeItemParameters.AddOrRemove)
            {
                case 1:
                    BusinessCollectionChanged(this,
                        new BusinessCollectionChangedArgs(
                            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, changeItemParameters.ChangeItems,
                                changeItemParameters.StartIndex), changeItemParameters.CountQuestion));
                    break;
                case 2:
                    BusinessCollectionChanged(this,
                        new BusinessCollectionChangedArgs(
                            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, changeItemParameters.ChangeItems,
                                changeItemParameters.StartIndex), changeItemParameters.CountQuestion));
                    break;
            }
        }
    }
}
