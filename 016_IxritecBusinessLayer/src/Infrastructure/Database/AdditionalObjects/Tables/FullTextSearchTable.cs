/*
 * Builds SQL filter fragments that limit a query's primary key to the row ids returned by a
 * full-text match on one named search table. Subclasses supply only the table name. GetFilter
 * wraps the select from GetFilterFullTextSearchStatement in an "and key in (...)" clause. That
 * select embeds the search text after TransformToSearchText quotes each word and appends a prefix
 * star. When excluded fields are given, the match is narrowed to all other columns.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal abstract class FullTextSearchTable
   {
      private readonly string _fullTextSearchTableName;

      /// <summary>
      /// Placeholder 0 is the table name, used as both source and match target; placeholder 1 is
      /// the already single-quoted match expression.
      /// </summary>
      private const string FilterFullTextSearchStatement = @"
         select {0}.rowid 
         from {0} 
         where {0} match {1}";

      protected FullTextSearchTable(string fullTextSearchTableName)
      {
         _fullTextSearchTableName = fullTextSearchTableName;
      }

      internal virtual Filter GetFilter(string searchText, string primaryKeyField)
      {
         // The leading " and " lets the fragment follow an existing where condition; no parameters
         // are bound because the search text is inlined.
         var valueStatement = $" and {primaryKeyField} in ({GetFilterFullTextSearchStatement(searchText)})";
         return new Filter(valueStatement, Array.Empty<DbParameter>());
      }

      internal virtual Filter GetFilter(string searchText, string primaryKeyField, FullTextSearchTableField[] unusedSearchTableFields)
      {
         var valueStatement = $" and {primaryKeyField} in ({GetFilterFullTextSearchStatement(searchText, unusedSearchTableFields)})";
         return new Filter(valueStatement, Array.Empty<DbParameter>());
      }

      internal string GetFilterFullTextSearchStatement(string searchText)
      {
         return string.Format(FilterFullTextSearchStatement, _fullTextSearchTableName, TransformToSearchText(searchText));
      }

      internal string GetFilterFullTextSearchStatement(string searchText, FullTextSearchTableField[] unusedSearchTableFields)
      {
         return string.Format(FilterFullTextSearchStatement, _fullTextSearchTableName, TransformToSearchText(searchText, unusedSearchTableFields));
      }

      private string TransformToSearchText(string searchText, FullTextSearchTableField[] unusedSearchTableFields = null)
      {
         // Double quotes are doubled for the match syntax and single quotes for the SQL literal
         // the result is wrapped in; a null searchText throws here.
         var formattedSearchText = searchText.Replace("\"", "\"\"").Replace("'", "''");
         // Splitting on single spaces turns consecutive spaces into empty "" terms. Example: ab cd
         // becomes "ab" "cd", and with no exclusions the result is '"ab" "cd" * '.
         var splittedFormattedSearchText = formattedSearchText.Split(' ').Select(x => string.Format("\"{0}\"", x));
         var joinedFormattedSearchText = string.Join(" ", splittedFormattedSearchText);

         string transformedSearchText;

         // An empty excluded array is treated like null, so no column filter is written.
         if(unusedSearchTableFields == null || !unusedSearchTableFields.Any())
         {
            transformedSearchText = $"'{joinedFormattedSearchText} * '";
         }
         else
         {
            var excluded = unusedSearchTableFields.Select(x => x.FullTextFieldName).ToList();
            var joinedExcluded = string.Join(" ", excluded);

            // The "- {cols} :" filter searches every column except those listed, e.g. ' -
            // {Order_ID} : ("ab" *) '.
            transformedSearchText = $"' - {{{joinedExcluded}}} : ({joinedFormattedSearchText} *) '";
         }

         return transformedSearchText;
      }
   }

   /// <summary>
   /// Pairs a column name in the full-text table with the source column it comes from; only
   /// FullTextFieldName feeds the match expression.
   /// </summary>
   internal class FullTextSearchTableField
   {
      internal FullTextSearchTableField(string fullTextFieldName, string sourceFieldName)
      {
         FullTextFieldName = fullTextFieldName;
         SourceFieldName = sourceFieldName;
      }

      internal string FullTextFieldName { get; }
      internal string SourceFieldName { get; }
   }
}
