namespace Ixritec.BusinessLayer.Documents.Orders
{
   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// <para>
   /// Holds custom extensions for an <see cref="Order"/>.
   /// </para>
   /// </summary>
   public class CustomOrderExtensions
   {
      private readonly Order _order;

      internal CustomOrderExtensions(Order order)
      {
         _order = order;
      }

      /// <summary>
      /// <para>
      /// Returns a custom statistics object.
      /// </para>
      /// </summary>
      /// <returns>A custom statistics object if any, otherwise null.</returns>
      public CustomAdditionalInfo GetCustomStatistics(string extensionId)
      {
         CustomAdditionalInfo additionalInfo = null;
         // A null result means no statistic is configured for this id, and the method then returns
         // null.
         var customText = _order.OrderConfigurationRepository.Value.GetCustomOrderStatistic(extensionId);
         if (customText != null)
         {
            additionalInfo = new CustomAdditionalInfo(_order, extensionId, customText.Value.Text, customText.Value.SqlStatement, customText.Value.SqlField);
         }

         return additionalInfo;
      }

      /// <summary>
      /// Returns null when no sorting is configured for the extension id.
      /// </summary>
      public CustomOrderProductSorting GetCustomOrderProductSorting(string extensionId)
      {
         CustomOrderProductSorting customSort = null;
         var customTextParameters = _order.OrderConfigurationRepository.Value.GetCustomOrderProductSorting(extensionId);
         if (customTextParameters != null)
         {
            customSort = new CustomOrderProductSorting(extensionId, customTextParameters.Value.Text, customTextParameters.Value.SqlStatement);
         }

         return customSort;
      }

      /// <summary>
      /// <para>
      /// Return a <see cref="CustomOrderProductExtensions"/> object.
      /// </para>
      /// </summary>
      /// <param name="product"><see cref="Ixritec.BusinessLayer.Products.Product"/> to filter for.</param>
      /// <returns>A custom product extensions object.</returns>
      public CustomOrderProductExtensions GetCustomProductData(Product product)
      {
         // Always returns a new object and does not check whether the product has extensions
         // configured.
         return new CustomOrderProductExtensions(_order, product);
      }
   }
}
