/*
 * Holds a location question whose answer is a nullable decimal, fetching any stored answer from
 * LocationQuestionRepository during construction, while the base class reads the common question
 * data from the same data row.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Locations
{
   public class DecimalLocationQuestion : LocationQuestion
   {
      #region Constructors

      internal DecimalLocationQuestion(Location location, int? locationElementInternalId, int? locationProductInternalId, DbDataReaderRow dataReaderRow)
         : base(location, dataReaderRow)
      {
         // All three ids must be present; for an unsaved location, or without a product or element
         // id, Answer stays null until set.
         if (locationProductInternalId.HasValue && locationElementInternalId.HasValue &&
             location.LocationInternalId.HasValue)
         {
            Answer = LocationQuestionRepository.GetDecimalNumberAnswer(
               locationProductInternalId.Value,
               locationElementInternalId.Value,
               location.LocationInternalId.Value, this);
         }
      }

      #endregion

      #region Properties

      public decimal? Answer { get; set; }

      public override LocationQuestionType Type
      {
         get { return LocationQuestionType.Decimal; }
      }

      #endregion
   }
}
