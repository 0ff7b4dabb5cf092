/*
 * Lists the options chosen in a product's multi-select general information for one definition. In
 * memory, the chosen options' values come from GenInfoOfTypeManyFromMany and are joined with
 * commas. For ordering, a SQL expression rebuilds the list from the option text of alias GenInfoT
 * plus the id and the selection flags in GI_Info of alias GenInfo plus the id; the outer query
 * must provide both aliases.
 */
using System.Linq;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductGenInfoManyFromManyStaticColumn : TextStaticColumn
   {
      private const string SortingStatement = @"
         (with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                              (
                                values(null, 
                                       replace(GenInfoT%GenInfoInternalId%.GIT_Ans,'CBX:',''),
                                       1,
                                       0)
                                UNION ALL SELECT substr(SourceString, 2,
                                                        case when instr(SourceString, ';')
                                                          then instr(SourceString, ';')-3
                                                          else length(SourceString)-2 
                                                        end),
                                                 ltrim(substr(SourceString, instr(SourceString, ';')), ';'),
                                                 instr(SourceString, ';'),
                                                 ValueIndex+1
                                          FROM options
                                          WHERE DelimiterIndex > 0
                              )
         SELECT GROUP_CONCAT(Value) FROM options WHERE substr(GenInfo%GenInfoInternalId%.GI_Info, ValueIndex, 1) = '1'
        )";

      /// <summary>
      /// The recursive CTE first drops 'CBX:' from the option list. Each step takes the text before
      /// the first ';' minus one character at each end, keeps the rest without its leading ';', and
      /// numbers the options from 1. It stops after a step finds no ';'. Example: '[a];[bb];[c]'
      /// gives a, bb and c with indexes 1 to 3. GROUP_CONCAT keeps only options whose position in
      /// GI_Info holds '1', so flags '101' give 'a,c', and the seed row's null value is ignored.
      /// The first copy of the expression only feeds the null flag that puts empty selections last.
      /// </summary>
      private const string SortingStatementForAnswer = @"
         (case when(
         (with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                              (
                                values(null, 
                                       replace(GenInfoT%GenInfoInternalId%.GIT_Ans,'CBX:',''),
                                       1,
                                       0)
                                UNION ALL SELECT substr(SourceString, 2,
                                                        case when instr(SourceString, ';')
                                                          then instr(SourceString, ';')-3
                                                          else length(SourceString)-2 
                                                        end),
                                                 ltrim(substr(SourceString, instr(SourceString, ';')), ';'),
                                                 instr(SourceString, ';'),
                                                 ValueIndex+1
                                          FROM options
                                          WHERE DelimiterIndex > 0
                              )
         SELECT GROUP_CONCAT(Value) FROM options WHERE substr(GenInfo%GenInfoInternalId%.GI_Info, ValueIndex, 1) = '1'
        ) is NULL) THEN 1 ELSE 0 END),
         (with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                              (
                                values(null, 
                                       replace(GenInfoT%GenInfoInternalId%.GIT_Ans,'CBX:',''),
                                       1,
                                       0)
                                UNION ALL SELECT substr(SourceString, 2,
                                                        case when instr(SourceString, ';')
                                                          then instr(SourceString, ';')-3
                                                          else length(SourceString)-2 
                                                        end),
                                                 ltrim(substr(SourceString, instr(SourceString, ';')), ';'),
                                                 instr(SourceString, ';'),
                                                 ValueIndex+1
                                          FROM options
                                          WHERE DelimiterIndex > 0
                              )
         SELECT GROUP_CONCAT(Value) FROM options WHERE substr(GenInfo%GenInfoInternalId%.GI_Info, ValueIndex, 1) = '1'
        )";

      internal readonly int GenInfoDefinitionId;

      public ProductGenInfoManyFromManyStaticColumn(int monitoringId, int monitoringRowId,int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      public override MonitoringStaticColumnType StaticColumnType
      {
         get { return MonitoringStaticColumnType.ProductGenInfo; }
      }

      internal override string GetSortingField()
      {
         // Both alias placeholders, for GenInfo and GenInfoT, are replaced by the definition id.
         return SortingStatementForAnswer
                   .Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         // Stays null when the answer is missing or holds no items.
         string result = null;
         // A new general-info object is built on each call, and nothing is cached in this column.
         GenInfoOfTypeManyFromMany genInfo = new GenInfoOfTypeManyFromMany(GenInfoDefinitionId, product.ProductInternalId.ToString(), null, null, true);
         if (genInfo.Answer != null && genInfo.Answer.Any())
         {
            // Aggregate without a seed needs at least one element, which the check above ensures.
            // A single item is returned as is, and two items x and y become "x, y".
            result = (genInfo.Answer.Select(x => x.Value).ToList()).Aggregate((a, b) => a + ", " + b);
         }

         return result;
      }
   }
}
