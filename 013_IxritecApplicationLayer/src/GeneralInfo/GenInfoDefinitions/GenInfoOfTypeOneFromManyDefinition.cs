using System.Collections.Generic;
using System.Linq;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.GeneralInfo.GenInfoDefinitions;

namespace Ixritec.ApplicationLayer.GeneralInfo.GenInfoDefinitions
{
    /// <summary>
    /// Represents a definition of a General Info of type One Out of Many
    /// </summary>
    public class GenInfoOfTypeOneFromManyDefinition: GenInfoDefinition
    {
        /// <summary>
        /// Kept in the derived type so PossibleAnswers can be reached without casting the base
        /// wrapper's field.
        /// </summary>
        private readonly BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoOfTypeOneFromManyDefinition _genInfoDefinition;

        internal GenInfoOfTypeOneFromManyDefinition(BusinessLayer.GeneralInfo.GenInfoDefinitions.GenInfoOfTypeOneFromManyDefinition genInfoDefinition) : base(genInfoDefinition)
        {
            _genInfoDefinition = genInfoDefinition;
        }

        /// <summary>
        ///  Retrieves possible AnswerOptions for current GenInfoDefinition from BusinessLayer
        /// </summary>
        /// <returns>Collection of GenInfoAnswerOption</returns>
        public CollectionPresenter<GenInfoAnswerOption> GetPossibleAnswerOptions()
        {
            // A new list is built on every call, so each caller receives fresh wrappers rather
            // than shared instances.
            var genInfoAnswerOptions = new List<GenInfoAnswerOption>();

            // The order of options follows the business-layer PossibleAnswers order; an empty
            // source yields an empty collection.
            foreach (var blGenInfoAnswerOption in _genInfoDefinition.PossibleAnswers)
            {
                genInfoAnswerOptions.Add(new GenInfoAnswerOption(blGenInfoAnswerOption));
            }

            return new CollectionPresenter<GenInfoAnswerOption>(genInfoAnswerOptions);
        }
    }
}
