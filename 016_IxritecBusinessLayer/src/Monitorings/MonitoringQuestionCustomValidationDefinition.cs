using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Class that holds definition of custom validation for monitoring question
   /// </summary>
   internal class MonitoringQuestionCustomValidationDefinition
   {
      /// <summary>
      /// Indicates the type of result in case of invalid answer
      /// </summary>
      internal ValidationResultType Type { get; set; }

      /// <summary>
      /// Text for summary validation failure
      /// </summary>
      internal String ValidationText { get; set; }

      /// <summary>
      /// Part of custom validation
      /// </summary>
      internal IEnumerable<MonitoringQuestionPartialValidation> PartialValidations { get; set; }
   }
}
