/*
 * Holds one custom statistic for an order: a label, an extension id, and a value read from one
 * named field of the row returned by a configured SQL statement, run through the order's
 * configuration repository. The first constructor runs the statement with no product or item ids
 * and marks the result as not document-related. The second passes the product's id and, only when
 * isDocumentRelated is true, the order item id. When the statement returns no row, Value stays
 * null.
 */
namespace Ixritec.BusinessLayer.Documents.Orders
{
   using Ixritec.BusinessLayer.Documents.Orders.Repository;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.Products;

   /// <summary>
   /// <para>
   /// Holds custom additional statistics information for an <see cref="Order"/>.
   /// </para>
   /// </summary>
   public class CustomAdditionalInfo
   {
      internal CustomAdditionalInfo(Order order,
                                    string extensionId,
                                    string text,
                                    string sqlStatement,
                                    string sqlField)
      {
         // Value is read inside the using block, before the row is disposed; a null row leaves it
         // unset.
         using (DbDataReaderRow readerRow = order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(sqlStatement, null, null))
         {
            if (readerRow != null)
               Value = readerRow.GetStringValue(sqlField);
         }
         ExtensionId          = extensionId;
         Text                 = text;
         IsDocumentRelated    = false;
      }

      internal CustomAdditionalInfo(Order      order,
                                    Product    product,
                                    int?       orderItemInternalId,
                                    string     extensionId,
                                    string     text,
                                    string     sqlStatement,
                                    string     sqlField,
                                    bool       isDocumentRelated)
      {
         OrderConfigurationRepository orderConfigurationRepository = order.OrderConfigurationRepository.Value;
         // product must be non-null because its id is read here. The order item id is passed only
         // for document-related info and is otherwise null.
         using (DbDataReaderRow readerRow = orderConfigurationRepository.GetResultCustomSqlStatement(sqlStatement,
                                                                                                     product.ProductInternalId,
                                                                                                     isDocumentRelated ? orderItemInternalId : null))
         {
            if (readerRow != null)
               Value = readerRow.GetStringValue(sqlField);
         }
         ExtensionId = extensionId;
         Text = text;
         IsDocumentRelated = isDocumentRelated;
      }

      /// <summary>
      /// <para>
      /// The text for the custom order header field.
      /// </para>
      /// </summary>
      public string Text { get; internal set; }

      /// <summary>
      /// <para>
      /// The value for the custom order header field.
      /// </para>
      /// </summary>
      public string Value { get; internal set; }

      /// <summary>
      /// <para>
      /// The value of the extension id.
      /// </para>
      /// </summary>
      public string ExtensionId { get; internal set; }

      /// <summary>
      /// True only when the second constructor was given true, which is also the only case in which
      /// the order item id reached the statement.
      /// </summary>
      public bool IsDocumentRelated { get; internal set; }
   }
}
