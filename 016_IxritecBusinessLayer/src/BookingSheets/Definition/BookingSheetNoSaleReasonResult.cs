/*
 * Pairs a validation severity with the failure it identifies, forming one entry collected by
 * BookingSheetNoSaleReasonValidation.
 */
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class BookingSheetNoSaleReasonResult
   {
      #region Constructor

      /// <summary>
      /// Both values can also be reassigned by internal code after construction.
      /// </summary>
      internal BookingSheetNoSaleReasonResult(ValidationResultType type, BookingSheetNoSaleReasonFailure identification)
      {
         Type = type;
         Identification = identification;
      }

      #endregion

      #region Properties

      public ValidationResultType Type { get; internal set; }

      public BookingSheetNoSaleReasonFailure Identification { get; internal set; }

      #endregion
   }
}
