/*
 * Builds a task filter that also matches tasks whose user group matches the same text in the group
 * search table.
 */
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
   internal class FullTextSearchTask : FullTextSearchTable
   {
      internal FullTextSearchTask() : base("FullTextSearchTask")
      {
      }

      internal Filter GetFilter(string searchText, string primaryKeyField, string primaryKeyUserGroupField)
      {
         var ftsGroup = new FullTextSearchGroup();
         // Both subselects get the same search text, and the outer parentheses keep the "or"
         // inside the leading "and".
         var valueStatement = $" and ({primaryKeyField} in ({GetFilterFullTextSearchStatement(searchText)})" +
            $"  or {primaryKeyUserGroupField} in ({ftsGroup.GetFilterFullTextSearchStatement(searchText)}))";
         return new Filter(valueStatement);
      }
   }
}
