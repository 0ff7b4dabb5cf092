/*
 * Builds a monitoring column showing which option of a one-from-many general info a product has
 * chosen. GetSortingField turns a SQL template into two sort keys by inserting the definition id
 * into its table aliases. GetValue loads the answer for one product through
 * GenInfoOfTypeOneFromMany. Nothing is cached, so each GetValue call builds a new GenInfo object.
 */
using Ixritec.BusinessLayer.GeneralInfo;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings.StaticColumns
{
   internal class ProductGenInfoOneFromManyStaticColumn : TextStaticColumn
   {
      private const string SortingStatement = @"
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
      /// Two comma-separated sort keys: first a flag that is 1 when the chosen option is null and 0
      /// otherwise, then the option text. Ascending order therefore puts products with no chosen
      /// option after the rest. The recursive CTE removes 'CMB:' from GIT_Ans and starts from a
      /// seed row with ValueIndex 0 and a null Value. Each later row takes the text before the next
      /// ';' without its first character and its last character before the ';'; the final piece
      /// loses its first and last characters. Recursion stops after the row whose DelimiterIndex is
      /// 0.
      /// </summary>
      private const string SortingStatementForAnswer = @"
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
      /// Id of the general info definition, used both in the SQL aliases and when building the
      /// GenInfo object.
      /// </summary>
      internal readonly int GenInfoDefinitionId;

      public ProductGenInfoOneFromManyStaticColumn(int monitoringId, int monitoringRowId, int genInfoDefinitionId) : base(monitoringId, monitoringRowId)
      {
         GenInfoDefinitionId = genInfoDefinitionId;
      }

      public override MonitoringStaticColumnType StaticColumnType => MonitoringStaticColumnType.ProductGenInfo;

      /// <summary>
      /// Example: with id 7 the SQL refers to GenInfoT7.GIT_Ans and GenInfo7.GI_Info, so the
      /// enclosing query must supply those aliases. With GIT_Ans 'CMB:xAy;xBy' and GI_Info '01',
      /// instr finds '1' at position 2 and selects piece 2, 'B'. A GI_Info with no '1' gives 0,
      /// which matches the null seed row.
      /// </summary>
      internal override string GetSortingField()
      {
         return SortingStatementForAnswer.Replace("%GenInfoInternalId%", GenInfoDefinitionId.ToString());
      }

      /// <summary>
      /// Returns the chosen option's Value, or null when the GenInfo object has no Answer.
      /// </summary>
      internal override string GetValue(Product product, HistoricalMonitoringAnswerStorageProxy historicalMonitoringAnswerStorageProxy)
      {
         string result = null;

         var genInfo = new GenInfoOfTypeOneFromMany(GenInfoDefinitionId, product.ProductInternalId.ToString(), null, null, true);
         if (genInfo.Answer != null)
         {
            result = genInfo.Answer.Value;
         }

         return result;
      }
   }
}
