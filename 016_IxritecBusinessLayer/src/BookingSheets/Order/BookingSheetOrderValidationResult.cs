using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the result of BookingSheetOrder validation
   ///</summary>
   public class BookingSheetOrderValidationResult
   {
      /// <summary>
      /// Identification is fixed; Type may be changed later by code in this assembly, for example
      /// to lower an error to a warning.
      /// </summary>
      internal BookingSheetOrderValidationResult(ValidationResultType type, BookingSheetOrderValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      /// <summary>
      /// Gets the validation result type
      /// </summary>
      public ValidationResultType Type { get; internal set; }
      /// <summary>
      /// Gets the failed validation identification
      /// </summary>
      public BookingSheetOrderValidationFailure Identification { get; private set; }
   }


}
