/*
 * Marks a facings target as an exception and lets callers read the user action recorded for it,
 * which it does by asking the historical product about this question. The allowed actions come
 * from one codelist, which is built on first access to AvailableUserActions and then shared by all
 * instances.
 */
using System;
using Ixritec.BusinessLayer.Codelists;

namespace Ixritec.BusinessLayer.Monitorings
{
   public class FacingsMonitoringTargetException : FacingsMonitoringTarget
   {
      private readonly HistoricalMonitoringProduct _monitoringProduct;
      private readonly FacingsMonitoringQuestion _facingsMonitoringQuestion;

      internal FacingsMonitoringTargetException(HistoricalMonitoringProduct monitoringProduct, FacingsMonitoringQuestion facingsMonitoringQuestion, string targetDescription, int targetValue, int? currentValue)
         : base(facingsMonitoringQuestion, targetDescription, targetValue, currentValue)
      {
         _monitoringProduct = monitoringProduct;
         _facingsMonitoringQuestion = facingsMonitoringQuestion;
      }

      public override bool IsException => true;

      /// <summary>
      /// The action is looked up per product and question, so two exceptions for the same pair
      /// return the same item.
      /// </summary>
      public CodelistItem GetUserAction()
      {
         return _monitoringProduct.GetUserAction(_facingsMonitoringQuestion);
      }

      public static CodelistItemCollection AvailableUserActions => _availableUserActions.Value;

      /// <summary>
      /// With the default thread-safety mode of Lazy, the codelist is built only once, even when
      /// several threads touch it first at the same time.
      /// </summary>
      private static readonly Lazy<CodelistItemCollection> _availableUserActions = new Lazy<CodelistItemCollection>(() =>
      {
         return new CodelistItemCollection(CodelistItemId.MonitoringFacingsQuestionUserAction);
      });
   }
}
