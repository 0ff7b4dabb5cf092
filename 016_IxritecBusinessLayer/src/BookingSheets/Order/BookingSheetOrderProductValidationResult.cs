using System;
using Ixritec.BusinessLayer.Budgets;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
   /// <summary>
   /// Represents the result of BookingSheetOrderProduct validation
   ///</summary>
   public class BookingSheetOrderProductValidationResult
   {
      /// <summary>
      /// Type and Identification are fixed at construction; only code in this assembly can create
      /// results.
      /// </summary>
      internal BookingSheetOrderProductValidationResult(ValidationResultType type, BookingSheetOrderProductValidationFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      /// <summary>
      /// Gets the validation result type
      /// </summary>
      public ValidationResultType Type { get; private set; }
      /// <summary>
      /// Gets the failed validation identification
      /// </summary>
      public BookingSheetOrderProductValidationFailure Identification { get; private set; }
   }


}
