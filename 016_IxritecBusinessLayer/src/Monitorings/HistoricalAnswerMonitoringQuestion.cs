/*
 * Base for historical questions whose past answers can be sorted on. It builds SQL ORDER BY terms
 * for the last, second-last or third-last answer, chosen by the configured LastAnswerFollow mode.
 * In User mode a term reads the matching MonitoringLastAnswer column for the current user and
 * customer. In Customer mode it merges the customer's three stored answers by date and picks the
 * requested one. Each term starts with a null test, so products without an answer are grouped
 * apart, and the macros are replaced with the related question id and the SQL cast type given by
 * the subclass.
 */
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Monitorings
{
   /// <summary>
   /// An historical monitoring question with answer
   /// </summary>
   public abstract class HistoricalAnswerMonitoringQuestion : MonitoringQuestion
   {
      /// <summary>
      /// Values for the cast-type macro, passed to the constructor by subclasses; the facings
      /// question, for example, uses integer.
      /// </summary>
      protected const string IntegerLastAnswerSqlType = "integer";
      protected const string NumericLastAnswerSqlType = "numeric";
      protected const string TextLastAnswerSqlType = "text";

      protected const string MacroQuestionId = "%@monitoringQuestionIdForSorting%";
      protected const string MacroLastAnswerNumber = "%@monitoringLastAnswer%";
      private const string MacroLastAnswerSqlType = "%@monitoringLastAnswerSqlType%";

      /// <summary>
      /// Written into every sort term in place of the cast-type macro.
      /// </summary>
      private readonly string lastAnswerSqlType;

      /// <summary>
      /// A constructor
      /// </summary>
      /// <param name="monitoringId">The internal ID of the monitoring</param>
      /// <param name="monitoringRowId">The internal ID of the question</param>
      /// <param name="lastAnswerSqlType">The SQL type of the last answers fields</param>
      public HistoricalAnswerMonitoringQuestion(int monitoringId, int monitoringRowId, string lastAnswerSqlType)
         : base(monitoringId, monitoringRowId)
      {
         this.lastAnswerSqlType = lastAnswerSqlType;
      }

      /// <summary>
      /// The maximum number of historical items to retrieve
      /// </summary>
      public int MaxCountItems
      {
         get
         {
            int count;
            // The count comes from the IntParam text and is capped at 3, matching the three stored
            // answer columns. "5" gives 3, "2" gives 2, and blank or non-numeric text gives 1.
            // Zero or negative numbers pass through unchanged.
            if (int.TryParse(this.IntParam, out count) == false)
            {
               return 1;
            }
            return count > 3 ? 3 : count;
         }
      }

      /// <summary>
      /// The item of the SQL statement to include in the order by for all historical and the card grids
      /// </summary>
      /// <returns>The sort statement</returns>
      internal string GetSortingField(int orderOfItem)
      {
         string result = null;

         // Any other LastAnswerFollow value, or an orderOfItem outside 1 to 3, leaves the result
         // null.
         switch (Configuration.LastAnswerFollow)
         {
            case LastAnswerFollow.User:
               if (orderOfItem == 1)
               {
                  // In User mode the macro becomes a column name; for example, orderOfItem 2 casts
                  // MonitoringLastAnswer.MLA_2ndLastAnswer.
                  result = SortingStatementForLastAnswerFollowUser.Replace(MacroLastAnswerNumber, LastAnswer);
               }
               else if (orderOfItem == 2)
               {
                  result = SortingStatementForLastAnswerFollowUser.Replace(MacroLastAnswerNumber, SecondLastAnswer);
               }
               else if (orderOfItem == 3)
               {
                  result = SortingStatementForLastAnswerFollowUser.Replace(MacroLastAnswerNumber, ThirdLastAnswer);
               }
               break;
            case LastAnswerFollow.Customer:
               if (orderOfItem == 1)
               {
                  // In Customer mode the macro fills the LIMIT clause of the date-ordered union.
                  // "1" keeps the newest answer, and in the offset,count form "1,1" skips one row
                  // and takes the next, giving the second newest. Likewise "2,1" gives the third
                  // newest.
                  result = SortingStatementForLastAnswerFollowCustomer.Replace(MacroLastAnswerNumber, "1");
               }
               else if (orderOfItem == 2)
               {
                  result = SortingStatementForLastAnswerFollowCustomer.Replace(MacroLastAnswerNumber, "1,1");
               }
               else if (orderOfItem == 3)
               {
                  result = SortingStatementForLastAnswerFollowCustomer.Replace(MacroLastAnswerNumber, "2,1");
               }
               break;
         }

         if (result != null)
         {
            // Replacement runs only after a template was chosen, and it uses RelatedQuestion
            // rather than this question's own internal id.
            result = result.Replace(MacroQuestionId, RelatedQuestion.ToString());
            result = result.Replace(MacroLastAnswerSqlType, this.lastAnswerSqlType);
         }

         return result;
      }

      /// <summary>
      /// These column names are spliced into the templates; they are virtual so that a subclass can
      /// read other columns for each position.
      /// </summary>
      protected virtual string LastAnswer
      {
         get
         {
            return "MonitoringLastAnswer.MLA_LastAnswer";
         }
      }

      protected virtual string SecondLastAnswer
      {
         get
         {
            return "MonitoringLastAnswer.MLA_2ndLastAnswer";
         }
      }

      protected virtual string ThirdLastAnswer
      {
         get
         {
            return "MonitoringLastAnswer.MLA_3rdLastAnswer";
         }
      }

      private const string SortingStatementFollowUser = @"
         (select cast(%@monitoringLastAnswer% as %@monitoringLastAnswerSqlType%)
            from MonitoringLastAnswer
                 join MonitoringDefRow
                   on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                       and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
           where MonitoringLastAnswer.MTD_ID =@monitoringIdForSorting
             and MonitoringLastAnswer.MTDR_ID =%@monitoringQuestionIdForSorting%
             and MonitoringLastAnswer.USR_ID =@userIdForSorting
             and MonitoringLastAnswer.CUS_ID =@customerIdForSorting
             and MonitoringLastAnswer.PRD_ID = Product.PRD_ID)";

      /// <summary>
      /// Unions the customer's three dated answers for this product, drops those without a date,
      /// and orders them newest first; the outer select then keeps the row chosen by the LIMIT
      /// macro. Unlike User mode there is no user filter, so an answer from any user of the
      /// customer counts. The text is built on each access because it embeds the virtual column
      /// properties.
      /// </summary>
      private string SortingStatementFollowCustomer => @"
         (select cast(LastAnswer as %@monitoringLastAnswerSqlType%)
            from (select MonitoringLastAnswer.MLA_LastAnswerDate as LastAnswerDate,
                         " + LastAnswer +  @" as LastAnswer
                    from MonitoringLastAnswer 
                         join MonitoringDefRow
                           on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                               and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
                   where MonitoringLastAnswer.MTD_ID =@monitoringIdForSorting
                     and MonitoringLastAnswer.MTDR_ID =%@monitoringQuestionIdForSorting%
                     and MonitoringLastAnswer.CUS_ID =@customerIdForSorting
                     and MonitoringLastAnswer.PRD_ID = Product.PRD_ID
                     and MonitoringLastAnswer.MLA_LastAnswerDate is not null
                   union all
                  select MonitoringLastAnswer.MLA_2ndLastAnswerDate as LastAnswerDate,
                         " + SecondLastAnswer +  @" as LastAnswer
                    from MonitoringLastAnswer 
                         join MonitoringDefRow
                           on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                               and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
                   where MonitoringLastAnswer.MTD_ID =@monitoringIdForSorting
                     and MonitoringLastAnswer.MTDR_ID = %@monitoringQuestionIdForSorting%
                     and MonitoringLastAnswer.CUS_ID = @customerIdForSorting
                     and MonitoringLastAnswer.PRD_ID = Product.PRD_ID
                     and MonitoringLastAnswer.MLA_2ndLastAnswerDate is not null
                   union all
                  select MonitoringLastAnswer.MLA_3rdLastAnswerDate as LastAnswerDate,
                         " + ThirdLastAnswer +  @" as LastAnswer
                    from MonitoringLastAnswer 
                         join MonitoringDefRow
                           on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                               and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
                   where MonitoringLastAnswer.MTD_ID = @monitoringIdForSorting
                     and MonitoringLastAnswer.MTDR_ID = %@monitoringQuestionIdForSorting%
                     and MonitoringLastAnswer.CUS_ID = @customerIdForSorting
                     and MonitoringLastAnswer.PRD_ID = Product.PRD_ID
                     and MonitoringLastAnswer.MLA_3rdLastAnswerDate is not null
                order by LastAnswerDate DESC)
           limit %@monitoringLastAnswer%)";

      /// <summary>
      /// The same select appears twice, first inside a null test giving 1 or 0 and then as the
      /// value itself. This yields two comma-separated ORDER BY items.
      /// </summary>
      private string SortingStatementForLastAnswerFollowUser => @"
        (case when (
         (select cast(%@monitoringLastAnswer% as %@monitoringLastAnswerSqlType%)
            from MonitoringLastAnswer
                 join MonitoringDefRow
                   on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                       and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
           where MonitoringLastAnswer.MTD_ID =@monitoringIdForSorting
             and MonitoringLastAnswer.MTDR_ID =%@monitoringQuestionIdForSorting%
             and MonitoringLastAnswer.USR_ID =@userIdForSorting
             and MonitoringLastAnswer.CUS_ID =@customerIdForSorting
             and MonitoringLastAnswer.PRD_ID = Product.PRD_ID) is NULL) THEN 1 ELSE 0 END),
         (select cast(%@monitoringLastAnswer% as %@monitoringLastAnswerSqlType%)
            from MonitoringLastAnswer
                 join MonitoringDefRow
                   on (    MonitoringDefRow.MTDR_ID = MonitoringLastAnswer.MTDR_ID 
                       and MonitoringDefRow.MTD_ID = MonitoringLastAnswer.MTD_ID)
           where MonitoringLastAnswer.MTD_ID =@monitoringIdForSorting
             and MonitoringLastAnswer.MTDR_ID =%@monitoringQuestionIdForSorting%
             and MonitoringLastAnswer.USR_ID =@userIdForSorting
             and MonitoringLastAnswer.CUS_ID =@customerIdForSorting
             and MonitoringLastAnswer.PRD_ID = Product.PRD_ID)";

      /// <summary>
      /// Wraps the customer subquery in the same null-test-then-value shape, so both modes yield
      /// two ORDER BY items.
      /// </summary>
      private string SortingStatementForLastAnswerFollowCustomer => @"
        (case when (" + SortingStatementFollowCustomer + @" is NULL) THEN 1 ELSE 0 END)," + SortingStatementFollowCustomer;
   }
}
