/*
 * Supplies a text column listing the options chosen in a multi-select general-info answer about a
 * product at the monitoring answer's customer. On the SQL side, the option list stored in
 * GenInfoT.GIT_Ans is split by a recursive CTE. The options whose position is flagged '1' in
 * GenInfo.GI_Info are then joined, which gives a sortable text. In C#, GetValue loads
 * GenInfoOfTypeManyFromMany and joins the Value of each answer item with ", ". The
 * GenInfoDefinitionId substituted into the SQL and passed to the loader ties the two sides to the
 * same definition.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductAtCustomerGenInfoManyFromManyStaticColumn : TextStaticColumn
   {
      private const string SortingStatement =
      @"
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
      /// The recursive CTE strips the 'CBX:' prefix. It then emits one row per ';'-separated item,
      /// with each item's first and last character cut off and ValueIndex counting from 1. For
      /// "[A];[B]" it emits A at index 1 and B at index 2. Recursion stops once no ';' remains,
      /// because DelimiterIndex becomes 0. Items whose character at their ValueIndex in GI_Info is
      /// '1' are group-concatenated, so a GI_Info of "01" yields "B". The expression is repeated so
      /// that rows with no selected option sort last in ascending order, and the rest sort by the
      /// joined text.
      /// </summary>
      private const string SortingStatementForAnswer =
   @"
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

      /// <summary>
      /// Id of the general-info definition. It is inserted into the SQL aliases and passed to the
      /// loader.
      /// </summary>
      internal readonly int GenInfoDefinitionId;

      public ProductAtCustomerGenInfoManyFromManyStaticColumn(int monitoringId, int monitoringRowId,
         int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      public override MonitoringStaticColumnType StaticColumnType =>
         MonitoringStaticColumnType.ProductAtCustomerGenInfo;

      internal override string GetSortingField()
      {
         // All placeholders, in the GenInfo and GenInfoT aliases alike, are replaced with the id,
         // so an id of 5 gives GenInfo5 and GenInfoT5.
         return SortingStatementForAnswer.Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      internal override string GetValue(Product product,
         HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         string result = null;

         var customerId =
            historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId;

         var genInfo = new GenInfoOfTypeManyFromMany(GenInfoDefinitionId, customerId.ToString(),
            product.ProductInternalId.ToString(), null, true);

         // The Any() check is needed because Aggregate without a seed throws on an empty sequence.
         // With it, an empty or null answer returns null instead.
         if (genInfo.Answer != null && genInfo.Answer.Any())
         {
            // The items are joined pairwise, so the values "A", "B" and "C" become "A, B, C". A
            // single item is returned unchanged.
            result = genInfo.Answer.Select(x => x.Value).ToList().Aggregate((a, b) => $"{a}, {b}");
         }

         return result;
      }
   }
}
