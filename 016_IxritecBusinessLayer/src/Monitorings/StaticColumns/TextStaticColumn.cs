namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   using System;
   using Ixritec.BusinessLayer.Codelists;
   using Ixritec.BusinessLayer.Monitorings;

   /// <summary>
   /// A class to allow a representation of a column for the static data about an answer.
   /// </summary>
   public abstract class TextStaticColumn : TextMonitoringQuestion
   {
      #region Private members

      /// <summary>
      /// The assortment status codelist possible values.
      /// </summary>
      private static readonly Lazy<CodelistItemCollection> _assortmentStatusPossibleValues = new Lazy<CodelistItemCollection>(() => { return new CodelistItemCollection(CodelistItemId.AssortmentRowStatus); });
      #endregion

      /// <summary>
      /// The name of the parameter container for the customer id injected into the query.
      /// </summary>
      internal const string CustomerDbParameterName = "@textStaticColumnCusId";

      /// <summary>
      /// The name of the parameter container for the sales team id injected into the query.
      /// </summary>
      internal const string SalesTeamDbParameterName = "@textStaticColumnStId";

      #region Private constants

      /// <summary>
      /// SQL AND operator
      /// </summary>
      protected const string AndOperator = @"
         and ";

      /// <summary>
      /// Macro to be used for future replacement by the answer statement
      /// </summary>
      protected const string AnswersMacro = @"%ANSWERSMACRO%";

      #endregion Private constants

      /// <summary>
      /// Initializes a new instance of the <see cref="TextStaticColumn" /> class.
      /// </summary>
      /// <param name="monitoringId">The monitoring identifier.</param>
      /// <param name="monitoringRowId">The monitoring row identifier.</param>
      internal TextStaticColumn(int monitoringId, int monitoringRowId)
         : base(monitoringId, monitoringRowId)
      {
      }
      #region Public properties

      /// <summary>
      /// Gets the type of the static column.
      /// </summary>
      /// <value>
      /// The type of the static column.
      /// </value>
      public abstract MonitoringStaticColumnType StaticColumnType
      {
         get;
      }

      /// <summary>
      /// Gets the assortment status possible values.
      /// </summary>
      public static CodelistItemCollection AssortmentStatusPossibleValues
      {
         get
         {
            // Built on first access and then shared by every instance. Lazy<T> in its default mode
            // runs the factory once, even under concurrent first reads.
            return _assortmentStatusPossibleValues.Value;
         }
      }
      #endregion

      #region Internal methods

      /// <summary>
      /// Gets the value.
      /// </summary>
      /// <param name="product">The product.</param>
      /// <param name="historicalMonitoringAnswerStorageProxy">The historical monitoring answer storage proxy.</param>
      /// <returns>The static column value derived from the database query for the passed in product instance.</returns>
      internal abstract string GetValue(Products.Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy);

      /// <summary>
      /// Gets the filter statement used in SQL queries.
      /// </summary>
      /// <param name="answer">The answers which the monitored row should be filtered on.</param>
      /// <param name="isAnswered">The answered status which the monitored row should be filtered on.</param>
      /// <returns>All filtering statements which should be inserted in a SQL database query</returns>
      internal virtual string GetFilterStatement(string[] answer, bool? isAnswered)
      {
         // Null means this column adds no filter. An override supplies a fragment when filtering
         // applies.
         return null;
      }

      /// <summary>
      /// Creates the filter statement with or operator.
      /// </summary>
      /// <param name="statement1">The statement1.</param>
      /// <param name="statement2">The statement2.</param>
      /// <returns>The filter statement with OR operator between the 2 statements.</returns>
      protected static string CreateFilterStatementWithOrOperator(string statement1, string statement2)
      {
         string statement = null;
         // Empty strings count as missing, the same as null. Both present gives "and (a OR b)",
         // one present gives "and a" without parentheses, and neither gives null, meaning no
         // filter.
         if (!string.IsNullOrEmpty(statement1) && !string.IsNullOrEmpty(statement2))
         {
            // The parentheses keep the OR from binding with earlier AND conditions in the WHERE
            // clause.
            statement = @"
         and (" + statement1 + " OR " + statement2 + ")";
         }
         else if (!string.IsNullOrEmpty(statement1) && string.IsNullOrEmpty(statement2))
         {
            // Every non-null result starts with a newline and "and", so it must follow an existing
            // condition in the WHERE clause.
            statement = AndOperator + statement1;
         }
         else if (string.IsNullOrEmpty(statement1) && !string.IsNullOrEmpty(statement2))
         {
            statement = AndOperator + statement2;
         }
         // For example, "x = 1" and "" give "and x = 1", while "" and null give null.
         return statement;
      }

      #endregion Internal methods
   }
}
