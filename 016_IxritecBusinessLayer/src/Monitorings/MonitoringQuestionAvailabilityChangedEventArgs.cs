using System;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// Data of event that represents change of the availability of certain monitoring question.
   /// </summary>
   public class MonitoringQuestionAvailabilityChangedEventArgs : EventArgs
   {
      #region Constructors

      /// <summary>
      /// The question and its state are fixed at construction, so handlers see the state that was
      /// raised.
      /// </summary>
      internal MonitoringQuestionAvailabilityChangedEventArgs(MonitoringQuestion question, Boolean isAvailable)
      {
         this.Question = question;
         this.IsAvailable = isAvailable;
      }
      #endregion
      #region Properties

      /// <summary>
      /// Question that its availability has changed.
      /// </summary>
      public MonitoringQuestion Question { get; private set; }

      /// <summary>
      /// Indicates if question is available or not.
      /// </summary>
      public Boolean IsAvailable { get; private set; }
      #endregion
   }
}
