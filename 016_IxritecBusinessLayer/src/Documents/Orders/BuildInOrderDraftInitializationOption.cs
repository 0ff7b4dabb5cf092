namespace Ixritec.BusinessLayer.Documents.Orders
{
   /// <summary>
   /// <para>
   /// Represents a build in order draft initialization option for <see cref="Product"/>-lines.
   /// </para>
   /// </summary>
   public class BuildInOrderDraftInitializationOption : OrderDraftInitializationOption
   {
      /// <summary>
      /// Passes true to the base; the custom option passes false.
      /// </summary>
      internal BuildInOrderDraftInitializationOption(OrderDraftInitializationDataType orderDraftInitializationDataType)
         : base(true)
      {
         OrderDraftInitializationDataType = orderDraftInitializationDataType;
      }

      /// <summary>
      /// <para>
      /// The build in initialization option data type for <see cref="Product"/> initialization.
      /// </para>
      /// </summary>
      public OrderDraftInitializationDataType OrderDraftInitializationDataType { get; }
   }
}
