using System;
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

      /// <summary>
      /// The validation an order draft holds; automaticValidationEnabled tells whether the draft
      /// keeps it up to date while it is edited.
      /// </summary>
      public OrderValidation(bool automaticValidationEnabled) : this()
      {
         AutomaticValidationEnabled = automaticValidationEnabled;
      }

      public bool AutomaticValidationEnabled { get; }

      /// <summary>
      /// When the last full validation stored here finished; DateTime.MinValue before the first.
      /// </summary>
      public DateTime LastFinishedOrderValidation { get; internal set; }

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

      /// <summary>
      /// Replaces the held failures and finish time with those of another validation.
      /// </summary>
      internal void Update(OrderValidation orderValidation)
      {
         var failedValidations = orderValidation.FailedValidations.ToList();
         _failedValidations.Clear();
         _failedValidations.AddRange(failedValidations);
         LastFinishedOrderValidation = orderValidation.LastFinishedOrderValidation;
      }
   }
}
