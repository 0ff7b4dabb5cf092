/*
 * A question answered with a whole number, holding the stored answer for the product record and a
 * flag that the answer is entered by scanner.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
    public class NumericLocationQuestion : LocationQuestion
    {
        internal NumericLocationQuestion(Location location, int? locationElementInternalId, int? locationProductInternalId, DbDataReaderRow dataReaderRow) : base(location, dataReaderRow)
        {
            // The stored answer is looked up only when the product, element and location ids are
            // all set; otherwise Answer stays null, as it does for a product record that has no
            // key yet.
            if (locationProductInternalId != null && locationElementInternalId != null)
            {
                if (location.LocationInternalId != null)
                {
                    Answer = LocationQuestionRepository.GetNumberAnswer((int)locationProductInternalId, (int)locationElementInternalId, (int)location.LocationInternalId, this);
                }
            }

            // AnswerByScanner is cast from a nullable bool, so the row must carry a value for it.
            AnswerByScanner = (bool)dataReaderRow.GetBoolValue("AnswerByScanner");
        }

        public int? Answer { get; set; }

        public bool AnswerByScanner { get; private set; }

        public override LocationQuestionType Type => LocationQuestionType.Numeric;
    }
}
