/*
 * A question answered by choosing one option from a list. The options load lazily by question key,
 * while the stored answer loads at construction when all the ids exist.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class OneFromManyLocationQuestion : LocationQuestion
    {
        internal OneFromManyLocationQuestion(Location location, int? locationElementInternalId, int? locationProductInternalId, DbDataReaderRow dataReaderRow) : base(location, dataReaderRow)
        {
            // The options are fetched on the first read of AnswerOptions, using the
            // LocationQuestionInternalId that the base constructor has already filled.
            _answerOptions = new System.Lazy<IEnumerable<OneFromManyLocationQuestionAnswerOption>>(() => LocationQuestionRepository.GetAnswerOptions(LocationQuestionInternalId));

            // Without product, element and location ids, Answer stays null.
            if (locationProductInternalId != null && locationElementInternalId != null)
            {
                if (location.LocationInternalId != null)
                {
                    Answer = LocationQuestionRepository.GetOneFromManyAnswer((int)locationProductInternalId, (int)locationElementInternalId, (int)location.LocationInternalId, this);
                }
            }
        }

        public OneFromManyLocationQuestionAnswerOption Answer { get; set; }

        public IEnumerable<OneFromManyLocationQuestionAnswerOption> AnswerOptions => _answerOptions.Value;

        public override LocationQuestionType Type => LocationQuestionType.OneFromMany;

        private readonly System.Lazy<IEnumerable<OneFromManyLocationQuestionAnswerOption>> _answerOptions;
    }
}
