/*
 * Collects the results of a no-sale reason check and reduces them to one pass or fail flag through
 * Result.
 */
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.BookingSheets.Definition
{
   public class BookingSheetNoSaleReasonValidation
   {
      #region Constructor

      internal BookingSheetNoSaleReasonValidation()
      {
         _failedValidations = new List<BookingSheetNoSaleReasonResult>();
      }

      #endregion

      #region Properties

      /// <summary>
      /// Only Error entries count as failure. An empty list, or one holding only other result
      /// types, yields true.
      /// </summary>
      public bool Result => FailedValidations.All(x => x.Type != ValidationResultType.Error);


      public IEnumerable<BookingSheetNoSaleReasonResult> FailedValidations => _failedValidations;

      #endregion

      #region Internal methods

      /// <summary>
      /// Entries keep the order in which they were added, and duplicates are not filtered.
      /// </summary>
      internal void AddFailedValidation(BookingSheetNoSaleReasonResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }

      #endregion

      #region Private code

      private readonly List<BookingSheetNoSaleReasonResult> _failedValidations;

      #endregion
   }
}
