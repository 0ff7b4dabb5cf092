using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Documents.Orders
{
   /// <summary>
   /// Collects failed checks. Warnings are recorded, but only errors make the result fail.
   /// </summary>
   public class OrderValidation
   {
      private readonly List<OrderValidationResult> _failedValidations;

      internal OrderValidation()
      {
         _failedValidations = new List<OrderValidationResult>();
      }

      public bool Result
      {
         get
         {
            // True when the list is empty or when it holds only non-error entries.
            return FailedValidations.All(x => x.Type != ValidationResultType.Error);
         }
      }

      public IEnumerable<OrderValidationResult> FailedValidations
      {
         get
         {
            return _failedValidations;
         }
      }

      internal void AddFailedValidation(OrderValidationResult validationResult)
      {
         _failedValidations.Add(validationResult);
      }
   }
}
