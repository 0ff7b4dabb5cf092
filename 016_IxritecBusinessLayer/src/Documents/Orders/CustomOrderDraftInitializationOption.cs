namespace Ixritec.BusinessLayer.Documents.Orders
{
   /// <summary>
   /// <para>
   /// Represents a custom order draft initialization option for <see cref="Product"/>-lines.
   /// </para>
   /// </summary>
   public class CustomOrderDraftInitializationOption : OrderDraftInitializationOption
   {
      internal CustomOrderDraftInitializationOption(string id,
                                                    string text,
                                                    string sqlStatement)
         : base(false)
      {
         Id                    = id;
         Text                  = text;
         // Changes only statement separators on their own lines from LF to CRLF; other line breaks
         // are left as they are. A null statement throws NullReferenceException.
         SqlScript             = sqlStatement.Replace("\n;\n", "\r\n;\r\n");
      }

      /// <summary>
      /// <para>
      /// The external Id of the custom order draft initialization option.
      /// </para>
      /// </summary>
      public string Id { get; }

      /// <summary>
      /// <para>
      /// The text of the custom order draft initialization option.
      /// </para>
      /// </summary>
      public string Text { get; }

      /// <summary>
      /// <para>
      /// The sql script of the custom order draft initialization option.
      /// </para>
      /// </summary>
      public string SqlScript { get; }
   }
}
