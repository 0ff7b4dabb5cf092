using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Tasks;

namespace Ixritec.ApplicationLayer.StoreRatings.Exceptions
{
    /// <summary>
    /// Class holding information required to create task for KPI exception
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class KpiExceptionTaskCreationData<T>
    {
        private readonly KpiExceptionDelegate<T> _subjectAction;
        private readonly KpiExceptionDelegate<T> _noteAction;
        internal KpiExceptionTaskCreationData(
            KpiExceptionDelegate<T> subjectAction,
            KpiExceptionDelegate<T> noteAction,
            TaskPriority? priority,
            CodelistItem type)
        {
            _subjectAction = subjectAction;
            _noteAction = noteAction;
            Priority = priority;
            Type = type;
        }
        
        /// <summary>
        /// Returns priority if task
        /// </summary>
        public TaskPriority? Priority { get; }

        /// <summary>
        /// Returns type of task
        /// </summary>
        public CodelistItem Type { get; }

        /// <summary>
        /// Returns note for task when having count of selected exceptions and collection of exceptions.
        /// Exceptions are represented by StoreRatingResultExceptions
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        public async Task<string> GetNoteAsync(IEnumerable<T> items)
        {
            return await _noteAction(items);
        }

        /// <summary>
        /// Returns subject for task when having count of selected exceptions and collection of exceptions.
        /// Exceptions are represented by StoreRatingResultExceptions
        /// </summary>
        /// <param name="selectedExceptionsCount"></param>
        /// <returns></returns>
        public async Task<string> GetSubjectAsync(IEnumerable<T> selectedExceptionsCount)
        {
            return await _subjectAction(selectedExceptionsCount);
        }
    }
}
