using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the class for validating budgets of BookingSheetOrder
   /// </summary>
   public class BookingSheetOrderValidation
   {
      /// <summary>
      /// Gets the result of validation
      /// </summary>
      public bool Result {get {return FailedValidations.All(x => !x.Type.Equals(ValidationResultType.Error));}}
      /// <summary>
      /// Gets failed validation
      /// </summary>
      public IEnumerable<BookingSheetOrderValidationResult> FailedValidations { get { return _failedValidations; } }

      /// <summary>
      /// Creates instance of BookingSheetOrderValidation class
      /// </summary>
      internal BookingSheetOrderValidation()
      {
         // Starts empty, so an order with no failures validates as true.
         _failedValidations = new List<BookingSheetOrderValidationResult>();
      }

      /// <summary>
      /// Adds validation result as failed validation
      /// </summary>
      /// <param name="validationResult">Validation result</param>
      internal void AddFailedValidation(BookingSheetOrderValidationResult validationResult)
      {
         // Only entries of type Error make Result false; other types are kept for display.
         _failedValidations.Add(validationResult);
      }


      private readonly List<BookingSheetOrderValidationResult> _failedValidations;
   }
   
}
