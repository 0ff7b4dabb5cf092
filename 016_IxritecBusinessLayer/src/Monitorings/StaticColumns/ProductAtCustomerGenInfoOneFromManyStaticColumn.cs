/*
 * Supplies a text column showing the single option chosen in a one-from-many general-info answer
 * about a product at the monitoring answer's customer. On the SQL side, the option list in
 * GenInfoT.GIT_Ans is split by a recursive CTE. The option at the position of the first '1' in
 * GenInfo.GI_Info is then picked, which gives a sortable text. In C#, GetValue loads
 * GenInfoOfTypeOneFromMany and returns the Value of its answer. GenInfoDefinitionId links the SQL
 * aliases and the loader to the same definition.
 */
using System;
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductAtCustomerGenInfoOneFromManyStaticColumn : TextStaticColumn
   {
      private const string SortingStatement =
      @"
         (with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                              (
                                values(null, 
                                       replace(GenInfoT%GenInfoInternalId%.GIT_Ans,'CMB:',''),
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
         SELECT Value FROM options WHERE ValueIndex = instr(GenInfo%GenInfoInternalId%.GI_Info, '1')
        )";

      /// <summary>
      /// The recursive CTE strips the 'CMB:' prefix. It then emits one row per ';'-separated item,
      /// with the item's first and last character cut off and ValueIndex counting from 1. For
      /// "[A];[B];[C]" it emits A, B and C at indexes 1 to 3. The item whose index equals the
      /// position of the first '1' in GI_Info is selected, so "010" picks B. If GI_Info has no '1',
      /// instr returns 0, which matches only the seed row with its null Value, so that row counts
      /// as empty. The expression is repeated so that empty rows sort last in ascending order, and
      /// the rest sort by the option text.
      /// </summary>
      private const string SortingStatementForAnswer =
   @"
         (case when(
         (with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                              (
                                values(null, 
                                       replace(GenInfoT%GenInfoInternalId%.GIT_Ans,'CMB:',''),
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
         SELECT Value FROM options WHERE ValueIndex = instr(GenInfo%GenInfoInternalId%.GI_Info, '1')
        ) is NULL) THEN 1 ELSE 0 END),
         (with options(Value, SourceString, DelimiterIndex, ValueIndex) AS 
                              (
                                values(null, 
                                       replace(GenInfoT%GenInfoInternalId%.GIT_Ans,'CMB:',''),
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
         SELECT Value FROM options WHERE ValueIndex = instr(GenInfo%GenInfoInternalId%.GI_Info, '1')
        )";

      /// <summary>
      /// Id of the general-info definition. It is inserted into the SQL aliases and passed to the
      /// loader.
      /// </summary>
      internal readonly int GenInfoDefinitionId;

      public ProductAtCustomerGenInfoOneFromManyStaticColumn(int monitoringId, int monitoringRowId,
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

      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         string result = null;

         var customerId =
        historicalMonitoringAnswerStorageProxy.MonitoringAnswer.Customer.CustomerInternalId;

         var genInfo = new GenInfoOfTypeOneFromMany(GenInfoDefinitionId, customerId.ToString(),
            product.ProductInternalId.ToString(), null, true);

         // When nothing was chosen the answer object is null, and the column then returns null
         // instead of dereferencing it.
         if (genInfo.Answer != null)
         {
            result = genInfo.Answer.Value;
         }

         return result;
    }
   }
}
