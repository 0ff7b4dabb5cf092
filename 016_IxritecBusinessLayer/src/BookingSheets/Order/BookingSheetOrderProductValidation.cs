using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the class for validating budgets of BookingSheetOrderProduct
   /// </summary>
   public class BookingSheetOrderProductValidation
   {
      /// <summary>
      /// Gets the result of validation
      /// </summary>
      public bool Result { get { return FailedValidations.All(x => !x.Type.Equals(ValidationResultType.Error)); } }
      /// <summary>
      /// Gets failed validation
      /// </summary>
      public IEnumerable<BookingSheetOrderProductValidationResult> FailedValidations { get { return _failedValidations; } }

      /// <summary>
      /// Creates instance of BookingSheetOrderProductValidation class
      /// </summary>
      internal BookingSheetOrderProductValidation()
      {
         // The list starts empty, so Result is true until an error is added.
         _failedValidations = new List<BookingSheetOrderProductValidationResult>();
      }

      /// <summary>
      /// Adds validation result as failed validation
      /// </summary>
      /// <param name="validationResult">Validation result</param>
      internal void AddFailedValidation(BookingSheetOrderProductValidationResult validationResult)
      {
         // Results are kept in insertion order and duplicates are not checked; warnings are stored
         // too but do not make Result false.
         _failedValidations.Add(validationResult);
      }


      private readonly List<BookingSheetOrderProductValidationResult> _failedValidations;
   }

}
