/*
 * Fills two print tables for one questionnaire answer so it can be printed:
 * PrintingMonitoringsView gets the header row and PrintingMonitoringAnswersView gets the answer
 * rows. Each Save overload runs one transaction that first empties both tables and then inserts
 * the header row followed by the answer rows, so afterwards the tables hold rows for only that
 * questionnaire. A saved answer is read from MonitoringAns and MonitoringAnsRow. A draft is read
 * from TemporaryMonitoringAnswerRows by its temporary Guid and takes its header values from
 * parameters. Each insert resolves up to six codelist values per header or question, turns numeric
 * answer type codes into type names and rewrites logical, date and drop-down answers as text.
 */
using System;

using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.Monitorings.Repository
{
   /// <summary>
   /// Keeps all SQL as constants and only binds parameters in its methods. The answer type codes,
   /// type names and codelist ids are passed in as parameters rather than written into the SQL, so
   /// every placeholder a statement uses must be bound by the method that runs it, or the statement
   /// cannot run as intended.
   /// </summary>
   internal class MonitoringPrintingRepository
   {
      private const string TextQuestionText = "Text";
      private const string DecimalNumberQuestionText = "Decimal number";
      private const string WholeNumberQuestionText = "Whole number";
      private const string LogicalQuestionText = "Logical";
      private const string DateQuestionText = "Date";
      private const string DropDownListQuestionText = "Drop-down list";
      private const string MultimediaQuestionText = "Multimedia";

      /// <summary>
      /// Names for the shelf-related answer types, which the methods below number 8, 9, 10, 12, 15
      /// and 16. They take the same binding path as the basic type names above.
      /// </summary>
      private const string FacingsQuestionText = "Facings";
      private const string OutOfStockQuestionText = "Out of stock";
      private const string DistributionQuestionText = "Distribution";
      private const string LinearSpaceQuestionText = "Linear space";
      private const string ShelfLevelComplianceQuestionText = "Shelf level compliance";
      private const string PriceQuestionText = "Price";

      private const string InitPrintingMonitoringsViewStatement =
         @"
         insert into PrintingMonitoringsView(
            ""Monitoring internal id"", 
            ""Monitoring id"", 
            ""Monitoring name"", 
            ""Monitoring reserved text"", 
            ""Monitoring reserved number"", 
            ""Monitoring reserved decimal number"", 
            ""Monitoring codelist 1"", 
            ""Monitoring codelist 1 internal id"", 
            ""Monitoring codelist 2"", 
            ""Monitoring codelist 2 internal id"", 
            ""Monitoring codelist 3"", 
            ""Monitoring codelist 3 internal id"", 
            ""Monitoring codelist 4"", 
            ""Monitoring codelist 4 internal id"", 
            ""Monitoring codelist 5"", 
            ""Monitoring codelist 5 internal id"", 
            ""Monitoring codelist 6"", 
            ""Monitoring codelist 6 internal id"", 
            ""Answered at"", 
            ""User internal id"", 
            ""Customer internal id"", 
            ""Appointment internal id"")
      select MonitoringAns.MTA_ID as ""Monitoring internal id"",
             MonitoringDef.MTD_RealID as ""Monitoring id"",
             MonitoringDef.MTD_Name as ""Monitoring name"",
             MonitoringDef.MTD_TReserved as ""Monitoring reserved text"",
             MonitoringDef.MTD_LReserved as ""Monitoring reserved number"",
             MonitoringDef.MTD_NReserved as ""Monitoring reserved decimal number"",
             Codelist_CL1.CL_TParam as ""Monitoring codelist 1"",
             cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Monitoring codelist 1 internal id"",
             Codelist_CL2.CL_TParam as ""Monitoring codelist 2"",
             cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Monitoring codelist 2 internal id"",
             Codelist_CL3.CL_TParam as ""Monitoring codelist 3"",
             cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Monitoring codelist 3 internal id"",
             Codelist_CL4.CL_TParam as ""Monitoring codelist 4"",
             cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Monitoring codelist 4 internal id"",
             Codelist_CL5.CL_TParam as ""Monitoring codelist 5"",
             cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Monitoring codelist 5 internal id"",
             Codelist_CL6.CL_TParam as ""Monitoring codelist 6"",
             cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Monitoring codelist 6 internal id"",
             MonitoringAns.MTA_DateTime as ""Answered at"",  
             MonitoringAns.USR_ID as ""User internal id"",
             MonitoringAns.CUS_ID as ""Customer internal id"",
             MonitoringAns.APP_ID as ""Appointment internal id""
        from MonitoringDef as MonitoringDef
               join MonitoringAns as MonitoringAns
                     on MonitoringDef.MTD_ID = MonitoringAns.MTD_ID
               left outer join Codelist as Codelist_CL1
                     on Codelist_CL1.CL_ID = @monitoringCodelist1
                        and Codelist_CL1.CL_KEY = MonitoringDef.MTD_CL1
               left outer join Codelist as Codelist_CL2
                     on Codelist_CL2.CL_ID = @monitoringCodelist2
                        and Codelist_CL2.CL_KEY = MonitoringDef.MTD_CL2
               left outer join Codelist as Codelist_CL3
                     on Codelist_CL3.CL_ID = @monitoringCodelist3
                        and Codelist_CL3.CL_KEY = MonitoringDef.MTD_CL3
               left outer join Codelist as Codelist_CL4
                     on Codelist_CL4.CL_ID = @monitoringCodelist4
                        and Codelist_CL4.CL_KEY = MonitoringDef.MTD_CL4
               left outer join Codelist as Codelist_CL5
                     on Codelist_CL5.CL_ID = @monitoringCodelist5
                        and Codelist_CL5.CL_KEY = MonitoringDef.MTD_CL5
               left outer join Codelist as Codelist_CL6
                     on Codelist_CL6.CL_ID = @monitoringCodelist6
                        and Codelist_CL6.CL_KEY = MonitoringDef.MTD_CL6
        where MonitoringDef.MTD_ID = @definitionId
          and MonitoringAns.MTA_ID = @monitoringInternalId";

      private const string InitPrintingMonitoringAnswersViewStatement =
         @"
         insert into PrintingMonitoringAnswersView(
            ""Monitoring internal id"", 
            ""Question text"", 
            ""Question id"", 
            ""Question reserved text"", 
            ""Question reserved number"", 
            ""Question reserved decimal number"", 
            ""Question codelist 1"", 
            ""Question codelist 1 internal id"", 
            ""Question codelist 2"", 
            ""Question codelist 2 internal id"", 
            ""Question codelist 3"", 
            ""Question codelist 3 internal id"", 
            ""Question codelist 4"", 
            ""Question codelist 4 internal id"", 
            ""Question codelist 5"", 
            ""Question codelist 5 internal id"", 
            ""Question codelist 6"", 
            ""Question codelist 6 internal id"", 
            ""Question type"", 
            ""Answer text"", 
            ""Multimedia answer storage filename"", 
            ""Answer note"", 
            ""Product internal id"")
      select MonitoringAns.MTA_ID as ""Monitoring internal id"",
             MonitoringDefRow.MTDR_Name as ""Question text"",
             MonitoringDefRow.MTDR_RealID as ""Question id"",
             MonitoringDefRow.MTDR_TReserved as ""Monitoring reserved text"",
             MonitoringDefRow.MTDR_LReserved as ""Monitoring reserved number"",
             MonitoringDefRow.MTDR_NReserved as ""Monitoring reserved decimal number"",
             Codelist_CL1.CL_TParam as ""Question codelist 1"",
             cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Question codelist 1 internal id"",
             Codelist_CL2.CL_TParam as ""Question codelist 2"",
             cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Question codelist 2 internal id"",
             Codelist_CL3.CL_TParam as ""Question codelist 3"",
             cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Question codelist 3 internal id"",
             Codelist_CL4.CL_TParam as ""Question codelist 4"",
             cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Question codelist 4 internal id"",
             Codelist_CL5.CL_TParam as ""Question codelist 5"",
             cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Question codelist 5 internal id"",
             Codelist_CL6.CL_TParam as ""Question codelist 6"",
             cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Question codelist 6 internal id"",
             case MonitoringDefRow.MTDR_AnsType
              when 1 then @textQText
              when 2 then @decimalQText
              when 3 then @wholeNumberQText
              when 4 then @logicalQText
              when 5 then @dateQText
              when 6 then @dropDownQText
              when 7 then @multimediaQText
              when 8 then @facingsQText
              when 9 then @outOfStockQText
              when 10 then @distributionQText
              when 12 then @linearSpaceQText
              when 15 then @shelfLevelComplianceQText
              when 16 then @priceQText
            end as ""Question type"",
            case 
              when MonitoringDefRow.MTDR_AnsType in (@QLogical, @QOutOfStock, @QDistribution, @QShelfLevelCompliance) then
                case coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer) 
                   when '0' then 'False'
                   when '1' then 'True'
                 end
              when MonitoringDefRow.MTDR_AnsType in (@QDate) then
                substr(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer), 1, 4) || 
                '.' || 
                substr(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer), 5, 2) || 
                '.' || 
                substr(coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer), 7, 2)
              when MonitoringDefRow.MTDR_AnsType in (@QOneFromMany) then
                (select CL_TPARAM
                 from CodeList
                 where CL_ID = MonitoringDefRow.CL_ID
                  and CL_KEY = coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)
                )
              else coalesce(MonitoringAnsRow.MTAR_Answer, MonitoringAnsRow.MTAR_AutomaticAnswer)
            end as ""Answer text"",
            case MonitoringDefRow.MTDR_AnsType
              when 7 then
                MonitoringAnsRow.MTAR_StorageFileName
              else NULL
            end as ""Multimedia answer storage filename"",
            MonitoringAnsRow.MTAR_Note as ""Answer note"",
            Product.PRD_ID as ""Product internal id""
        from MonitoringAns as MonitoringAns
         join MonitoringDefRow as MonitoringDefRow
           on     MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice)
              and MonitoringAns.MTD_ID = MonitoringDefRow.MTD_ID
         join MonitoringAnsRow as MonitoringAnsRow
           on     MonitoringAnsRow.MTA_ID = MonitoringAns.MTA_ID
              and MonitoringAnsRow.MTDR_ID = MonitoringDefRow.MTDR_ID
         left outer join Codelist as Codelist_CL1
           on     Codelist_CL1.CL_ID = @monitoringAnsCodelist1
              and Codelist_CL1.CL_KEY = MonitoringDefRow.MTDR_CL1
         left outer join Codelist as Codelist_CL2
           on     Codelist_CL2.CL_ID = @monitoringAnsCodelist2
              and Codelist_CL2.CL_KEY = MonitoringDefRow.MTDR_CL2
         left outer join Codelist as Codelist_CL3
           on     Codelist_CL3.CL_ID = @monitoringAnsCodelist3
              and Codelist_CL3.CL_KEY = MonitoringDefRow.MTDR_CL3
         left outer join Codelist as Codelist_CL4
           on     Codelist_CL4.CL_ID = @monitoringAnsCodelist4
              and Codelist_CL4.CL_KEY = MonitoringDefRow.MTDR_CL4
         left outer join Codelist as Codelist_CL5
           on     Codelist_CL5.CL_ID = @monitoringAnsCodelist5
              and Codelist_CL5.CL_KEY = MonitoringDefRow.MTDR_CL5
         left outer join Codelist as Codelist_CL6
           on     Codelist_CL6.CL_ID = @monitoringAnsCodelist6
              and Codelist_CL6.CL_KEY = MonitoringDefRow.MTDR_CL6
         join Product as Product
           on MonitoringAnsRow.PRD_ID = Product.PRD_ID
        where MonitoringAns.MTA_ID = @monitoringInternalId";

      /// <summary>
      /// Draft counterpart of the header insert. The row comes from MonitoringDef alone, and the
      /// internal id, answered time, user, customer and appointment are taken from parameters,
      /// because this statement reads no MonitoringAns row. Codelist columns are resolved exactly
      /// as for saved headers, through the same six left outer joins and the same underscore-joined
      /// internal id. Only the definition id filters the select.
      /// </summary>
      private const string InitPrintingMonitoringsPreviewViewStatement =
         @"
         insert into PrintingMonitoringsView(
            ""Monitoring internal id"", 
            ""Monitoring id"", 
            ""Monitoring name"", 
            ""Monitoring reserved text"", 
            ""Monitoring reserved number"", 
            ""Monitoring reserved decimal number"", 
            ""Monitoring codelist 1"", 
            ""Monitoring codelist 1 internal id"", 
            ""Monitoring codelist 2"", 
            ""Monitoring codelist 2 internal id"", 
            ""Monitoring codelist 3"", 
            ""Monitoring codelist 3 internal id"", 
            ""Monitoring codelist 4"", 
            ""Monitoring codelist 4 internal id"", 
            ""Monitoring codelist 5"", 
            ""Monitoring codelist 5 internal id"", 
            ""Monitoring codelist 6"", 
            ""Monitoring codelist 6 internal id"", 
            ""Answered at"",
            ""User internal id"", 
            ""Customer internal id"", 
            ""Appointment internal id"")
      select @monitoringInternalId,
             MonitoringDef.MTD_RealID as ""Monitoring id"",
             MonitoringDef.MTD_Name as ""Monitoring name"",
             MonitoringDef.MTD_TReserved as ""Monitoring reserved text"",
             MonitoringDef.MTD_LReserved as ""Monitoring reserved number"",
             MonitoringDef.MTD_NReserved as ""Monitoring reserved decimal number"",
             Codelist_CL1.CL_TParam as ""Monitoring codelist 1"",
             cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Monitoring codelist 1 internal id"",
             Codelist_CL2.CL_TParam as ""Monitoring codelist 2"",
             cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Monitoring codelist 2 internal id"",
             Codelist_CL3.CL_TParam as ""Monitoring codelist 3"",
             cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Monitoring codelist 3 internal id"",
             Codelist_CL4.CL_TParam as ""Monitoring codelist 4"",
             cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Monitoring codelist 4 internal id"",
             Codelist_CL5.CL_TParam as ""Monitoring codelist 5"",
             cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Monitoring codelist 5 internal id"",
             Codelist_CL6.CL_TParam as ""Monitoring codelist 6"",
             cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Monitoring codelist 6 internal id"",
             @answeredAt, 
             @userInternalId,
             @customerInternalId,
             @appointmentInternalId
        from MonitoringDef as MonitoringDef
               left outer join Codelist as Codelist_CL1
                     on Codelist_CL1.CL_ID = @monitoringCodelist1
                        and Codelist_CL1.CL_KEY = MonitoringDef.MTD_CL1
               left outer join Codelist as Codelist_CL2
                     on Codelist_CL2.CL_ID = @monitoringCodelist2
                        and Codelist_CL2.CL_KEY = MonitoringDef.MTD_CL2
               left outer join Codelist as Codelist_CL3
                     on Codelist_CL3.CL_ID = @monitoringCodelist3
                        and Codelist_CL3.CL_KEY = MonitoringDef.MTD_CL3
               left outer join Codelist as Codelist_CL4
                     on Codelist_CL4.CL_ID = @monitoringCodelist4
                        and Codelist_CL4.CL_KEY = MonitoringDef.MTD_CL4
               left outer join Codelist as Codelist_CL5
                     on Codelist_CL5.CL_ID = @monitoringCodelist5
                        and Codelist_CL5.CL_KEY = MonitoringDef.MTD_CL5
               left outer join Codelist as Codelist_CL6
                     on Codelist_CL6.CL_ID = @monitoringCodelist6
                        and Codelist_CL6.CL_KEY = MonitoringDef.MTD_CL6
        where MonitoringDef.MTD_ID = @monitoringDefId";

      private const string InitPrintingMonitoringPreviewAnswersViewStatement =
         @"
         insert into PrintingMonitoringAnswersView(
            ""Monitoring internal id"", 
            ""Question text"", 
            ""Question id"", 
            ""Question reserved text"", 
            ""Question reserved number"", 
            ""Question reserved decimal number"", 
            ""Question codelist 1"", 
            ""Question codelist 1 internal id"", 
            ""Question codelist 2"", 
            ""Question codelist 2 internal id"", 
            ""Question codelist 3"", 
            ""Question codelist 3 internal id"", 
            ""Question codelist 4"", 
            ""Question codelist 4 internal id"", 
            ""Question codelist 5"", 
            ""Question codelist 5 internal id"", 
            ""Question codelist 6"", 
            ""Question codelist 6 internal id"", 
            ""Question type"", 
            ""Answer text"", 
            ""Multimedia answer storage filename"", 
            ""Answer note"", 
            ""Product internal id"")
      select @monitoringInternalId,
             MonitoringDefRow.MTDR_Name as ""Question text"",
             MonitoringDefRow.MTDR_RealID as ""Question id"",
             MonitoringDefRow.MTDR_TReserved as ""Monitoring reserved text"",
             MonitoringDefRow.MTDR_LReserved as ""Monitoring reserved number"",
             MonitoringDefRow.MTDR_NReserved as ""Monitoring reserved decimal number"",
             Codelist_CL1.CL_TParam as ""Question codelist 1"",
             cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Question codelist 1 internal id"",
             Codelist_CL2.CL_TParam as ""Question codelist 2"",
             cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Question codelist 2 internal id"",
             Codelist_CL3.CL_TParam as ""Question codelist 3"",
             cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Question codelist 3 internal id"",
             Codelist_CL4.CL_TParam as ""Question codelist 4"",
             cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Question codelist 4 internal id"",
             Codelist_CL5.CL_TParam as ""Question codelist 5"",
             cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Question codelist 5 internal id"",
             Codelist_CL6.CL_TParam as ""Question codelist 6"",
             cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Question codelist 6 internal id"",
             case MonitoringDefRow.MTDR_AnsType
              when 1 then @textQText
              when 2 then @decimalQText
              when 3 then @wholeNumberQText
              when 4 then @logicalQText
              when 5 then @dateQText
              when 6 then @dropDownQText
              when 7 then @multimediaQText
              when 8 then @facingsQText
              when 9 then @outOfStockQText
              when 10 then @distributionQText
              when 12 then @linearSpaceQText
              when 15 then @shelfLevelComplianceQText
              when 16 then @priceQText
            end as ""Question type"",
            case 
              when MonitoringDefRow.MTDR_AnsType in (@QLogical, @QOutOfStock, @QDistribution, @QShelfLevelCompliance) then
                case coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) 
                   when '0' then 'False'
                   when '1' then 'True'
                 end
              when MonitoringDefRow.MTDR_AnsType in (@QDate) then
                substr(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer), 1, 4) || 
                '.' || 
                substr(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer), 5, 2) || 
                '.' || 
                substr(coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer), 7, 2)
              when MonitoringDefRow.MTDR_AnsType in (@QOneFromMany) then
                (select CL_TPARAM
                 from CodeList
                 where CL_ID = MonitoringDefRow.CL_ID
                  and CL_KEY = coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) 
                )
               when MonitoringDefRow.MTDR_AnsType not in (@QImage) then
                  coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) 
               else NULL
            end as ""Answer text"",
            case 
              when MonitoringDefRow.MTDR_AnsType in (@QImage) then
                 coalesce(TmpMonitoringAnswerRows.Answer, TmpMonitoringAnswerRows.AutomaticAnswer) 
              else NULL
            end as  ""Multimedia answer storage filename"", 
            null as ""Answer note"",
            TmpMonitoringAnswerRows.ProductID as ""Product internal id""
       from TemporaryMonitoringAnswerRows as TmpMonitoringAnswerRows
         inner join MonitoringDefRow as MonitoringDefRow
           on     MonitoringDefRow.MTDR_AnsType in (@QText, @QDecimal, @QInteger, @QLogical, @QDate, @QOneFromMany, @QImage, @QFacings, @QOutOfStock, @QDistribution, @QLinearSpace, @QShelfLevelCompliance, @QPrice)
              and MonitoringDefRow.MTD_ID = @monitoringDefId
              and MonitoringDefRow.MTDR_ID = TmpMonitoringAnswerRows.QuestionID
         left outer join Codelist as Codelist_CL1
           on     Codelist_CL1.CL_ID = @monitoringAnsCodelist1
              and Codelist_CL1.CL_KEY = MonitoringDefRow.MTDR_CL1
         left outer join Codelist as Codelist_CL2
           on     Codelist_CL2.CL_ID = @monitoringAnsCodelist2
              and Codelist_CL2.CL_KEY = MonitoringDefRow.MTDR_CL2
         left outer join Codelist as Codelist_CL3
           on     Codelist_CL3.CL_ID = @monitoringAnsCodelist3
              and Codelist_CL3.CL_KEY = MonitoringDefRow.MTDR_CL3
         left outer join Codelist as Codelist_CL4
           on     Codelist_CL4.CL_ID = @monitoringAnsCodelist4
              and Codelist_CL4.CL_KEY = MonitoringDefRow.MTDR_CL4
         left outer join Codelist as Codelist_CL5
           on     Codelist_CL5.CL_ID = @monitoringAnsCodelist5
              and Codelist_CL5.CL_KEY = MonitoringDefRow.MTDR_CL5
         left outer join Codelist as Codelist_CL6
           on     Codelist_CL6.CL_ID = @monitoringAnsCodelist6
              and Codelist_CL6.CL_KEY = MonitoringDefRow.MTDR_CL6
         join Product as Product
           on TmpMonitoringAnswerRows.ProductID = Product.PRD_ID 
        where TmpMonitoringAnswerRows.GuID = @guId";

      /// <summary>
      /// Empties the whole header table with no filter, so any previously prepared questionnaire is
      /// removed, not just one with the same id.
      /// </summary>
      private const string DeletePrintingMonitoringsViewStatement =
         @"
         delete from PrintingMonitoringsView";

      /// <summary>
      /// Empties the whole answer table in the same unfiltered way, so answer rows of an earlier
      /// printout cannot mix with the new ones.
      /// </summary>
      private const string DeletePrintingMonitoringAnswersViewStatement =
         @"
         delete from PrintingMonitoringAnswersView";

      /// <summary>
      /// Prepares a draft for printing. Both print tables use the draft's own answer id when it has
      /// one, otherwise a new id from the database id generator for the MonitoringAnswer table, so
      /// draft rows always carry a non-null integer id that matches between header and answers.
      /// </summary>
      internal void Save(EditableMonitoringAnswer editableMonitoringAnswer)
      {
         int? monitoringId = editableMonitoringAnswer.MonitoringAnswerInternalId;

         // Only a draft without an id reaches the generator. An existing id is reused unchanged,
         // so printing the same draft twice gives the same internal id.
         if (monitoringId == null)
         {
            var idGenerator = new DatabaseIdGenerator(editableMonitoringAnswer.Activity.User.Device);
            monitoringId = idGenerator.GetNextTabId(DatabaseTable.MonitoringAnswer);
         }

         // The delete and both inserts run inside one transaction call, and the delete must come
         // first. Both inserts only append rows, so without it rows from a previous print would
         // stay next to the new ones.
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DeleteOldPrintingData();
            InitPrintingMonitoringsForDraftView(
               editableMonitoringAnswer, 
               monitoringId.Value);
            InitPrintingMonitoringAnswersForDraftView(
               editableMonitoringAnswer,
               monitoringId.Value);
         });
      }

      /// <summary>
      /// Prepares a saved questionnaire for printing with the same delete-then-insert sequence as
      /// the draft overload, but reads everything from the stored MonitoringAns tables instead of
      /// the draft object.
      /// </summary>
      internal void Save(HistoricalMonitoringAnswer historicalMonitoringAnswer)
      {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
         {
            DeleteOldPrintingData();
            InitPrintingMonitoringsForFinalView(historicalMonitoringAnswer);
            // Only the answer id is passed. The answer statement finds the definition through
            // MonitoringAns.MTD_ID rather than through a bound definition id.
            InitPrintingMonitoringAnswersForFinalView(historicalMonitoringAnswer.MonitoringAnswerInternalId);
         });
      }

      private void InitPrintingMonitoringAnswersForFinalView(int? monitoringInternalId)
      {
         // Answer type codes. The same number feeds both the @Q parameters used in the type
         // filters and the literal codes in the Question type case, so each must stay equal to its
         // literal; for example logicalQ = 4 matches 'when 4 then @logicalQText'.
         const int textQ = 1;
         const int decimalQ = 2;
         const int wholeNumberQ = 3;
         const int logicalQ = 4;
         const int dateQ = 5;
         const int dropDownQ = 6;
         const int multimediaQ = 7;

         // Codes for the shelf-related types. The codes 11, 13 and 14 are not among the bound
         // values, so questions of those types are filtered out by the join and never printed.
         const int facingsQ = 8;
         const int outOfStockQ = 9;
         const int distributionQ = 10;
         const int shelfLevelComplianceQ = 15;
         const int priceQ = 16;
         const int linearSpaceQ = 12;

         // Row codelist slots bind the MonitoringDefinitionRowCodelist ids, not the header ones,
         // because the joins in this statement match MonitoringDefRow.MTDR_CLn keys.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InitPrintingMonitoringAnswersViewStatement,
            true,
            new DbIntParameter("monitoringInternalId", monitoringInternalId ?? default),
            new DbIntParameter("@QText", textQ),
            new DbIntParameter("@QDecimal", decimalQ),
            new DbIntParameter("@QInteger", wholeNumberQ),
            new DbIntParameter("@QLogical", logicalQ),
            new DbIntParameter("@QDate", dateQ),
            new DbIntParameter("@QOneFromMany", dropDownQ),
            new DbIntParameter("@QImage", multimediaQ),
            new DbIntParameter("@QFacings", facingsQ),
            new DbIntParameter("@QOutOfStock", outOfStockQ),
            new DbIntParameter("@QDistribution", distributionQ),
            new DbIntParameter("@QShelfLevelCompliance", shelfLevelComplianceQ),
            new DbIntParameter("@QPrice", priceQ),
            new DbIntParameter("@QLinearSpace", linearSpaceQ),
            new DbStringParameter("textQText", TextQuestionText, true),
            new DbStringParameter("decimalQText", DecimalNumberQuestionText, true),
            new DbStringParameter("wholeNumberQText", WholeNumberQuestionText, true),
            new DbStringParameter("logicalQText", LogicalQuestionText, true),
            new DbStringParameter("dateQText", DateQuestionText, true),
            new DbStringParameter("dropDownQText", DropDownListQuestionText, true),
            new DbStringParameter("multimediaQText", MultimediaQuestionText, true),
            new DbStringParameter("@facingsQText", FacingsQuestionText, true),
            new DbStringParameter("@outOfStockQText", OutOfStockQuestionText, true),
            new DbStringParameter("@distributionQText", DistributionQuestionText, true),
            new DbStringParameter("@linearSpaceQText", LinearSpaceQuestionText, true),
            new DbStringParameter("@shelfLevelComplianceQText", ShelfLevelComplianceQuestionText, true),
            new DbStringParameter("@priceQText", PriceQuestionText, true),
            new DbIntParameter("monitoringAnsCodelist1", (int)CodelistItemId.MonitoringDefinitionRowCodelist1),
            new DbIntParameter("monitoringAnsCodelist2", (int)CodelistItemId.MonitoringDefinitionRowCodelist2),
            new DbIntParameter("monitoringAnsCodelist3", (int)CodelistItemId.MonitoringDefinitionRowCodelist3),
            new DbIntParameter("monitoringAnsCodelist4", (int)CodelistItemId.MonitoringDefinitionRowCodelist4),
            new DbIntParameter("monitoringAnsCodelist5", (int)CodelistItemId.MonitoringDefinitionRowCodelist5),
            new DbIntParameter("monitoringAnsCodelist6", (int)CodelistItemId.MonitoringDefinitionRowCodelist6));
      }

      /// <summary>
      /// Writes the header row of a saved questionnaire, matched by its own and its definition's
      /// internal id.
      /// </summary>
      private void InitPrintingMonitoringsForFinalView(HistoricalMonitoringAnswer historicalMonitoringAnswer)
      {
         // Header codelist slots bind the MonitoringDefinitionCodelist ids to match the MTD_CLn
         // keys. A null answer id is bound as 0. The definition id is read through
         // MonitoringDefinition, so that reference must not be null or this line throws a
         // NullReferenceException.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InitPrintingMonitoringsViewStatement,
            true,
            new DbIntParameter(
               "monitoringInternalId", 
               historicalMonitoringAnswer.MonitoringAnswerInternalId ?? default),
            new DbIntParameter(
               "definitionId", 
               historicalMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId),
            new DbIntParameter("monitoringCodelist1", (int)CodelistItemId.MonitoringDefinitionCodelist1),
            new DbIntParameter("monitoringCodelist2", (int)CodelistItemId.MonitoringDefinitionCodelist2),
            new DbIntParameter("monitoringCodelist3", (int)CodelistItemId.MonitoringDefinitionCodelist3),
            new DbIntParameter("monitoringCodelist4", (int)CodelistItemId.MonitoringDefinitionCodelist4),
            new DbIntParameter("monitoringCodelist5", (int)CodelistItemId.MonitoringDefinitionCodelist5),
            new DbIntParameter("monitoringCodelist6", (int)CodelistItemId.MonitoringDefinitionCodelist6));
      }

      /// <summary>
      /// Binds the draft answer statement with the id chosen in Save, the draft's definition id and
      /// its TemporaryAnswerInternalId Guid. The Guid decides which temporary answer rows belong to
      /// this draft.
      /// </summary>
      private void InitPrintingMonitoringAnswersForDraftView(EditableMonitoringAnswer editableMonitoringAnswer, int monitoringId)
      {
         // Same code table as in the saved-answer method. Both copies must agree with the literal
         // codes inside the statements, or type names and value formatting would not match the
         // rows the join admits.
         const int textQ = 1;
         const int decimalQ = 2;
         const int wholeNumberQ = 3;
         const int logicalQ = 4;
         const int dateQ = 5;
         const int dropDownQ = 6;
         const int multimediaQ = 7;

         const int facingsQ = 8;
         const int outOfStockQ = 9;
         const int distributionQ = 10;
         const int shelfLevelComplianceQ = 15;
         const int priceQ = 16;
         const int linearSpaceQ = 12;

         // The row codelist ids are bound as for saved answers, so draft and saved printouts
         // resolve question codelists the same way.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InitPrintingMonitoringPreviewAnswersViewStatement,
            true, 
            new DbIntParameter("monitoringInternalId", monitoringId),
            new DbIntParameter("@QText", textQ),
            new DbIntParameter("@QDecimal", decimalQ),
            new DbIntParameter("@QInteger", wholeNumberQ),
            new DbIntParameter("@QLogical", logicalQ),
            new DbIntParameter("@QDate", dateQ),
            new DbIntParameter("@QOneFromMany", dropDownQ),
            new DbIntParameter("@QImage", multimediaQ),
            new DbIntParameter("@QFacings", facingsQ),
            new DbIntParameter("@QOutOfStock", outOfStockQ),
            new DbIntParameter("@QDistribution", distributionQ),
            new DbIntParameter("@QShelfLevelCompliance", shelfLevelComplianceQ),
            new DbIntParameter("@QPrice", priceQ),
            new DbIntParameter("@QLinearSpace", linearSpaceQ),
            new DbStringParameter("textQText", TextQuestionText, true),
            new DbStringParameter("decimalQText", DecimalNumberQuestionText, true),
            new DbStringParameter("wholeNumberQText", WholeNumberQuestionText, true),
            new DbStringParameter("logicalQText", LogicalQuestionText, true),
            new DbStringParameter("dateQText", DateQuestionText, true),
            new DbStringParameter("dropDownQText", DropDownListQuestionText, true),
            new DbStringParameter("multimediaQText", MultimediaQuestionText, true),
            new DbStringParameter("@facingsQText", FacingsQuestionText, true),
            new DbStringParameter("@outOfStockQText", OutOfStockQuestionText, true),
            new DbStringParameter("@distributionQText", DistributionQuestionText, true),
            new DbStringParameter("@linearSpaceQText", LinearSpaceQuestionText, true),
            new DbStringParameter("@shelfLevelComplianceQText", ShelfLevelComplianceQuestionText, true),
            new DbStringParameter("@priceQText", PriceQuestionText, true),
            new DbIntParameter("monitoringDefId", editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId),
            new DbGuidParameter("guId", editableMonitoringAnswer.TemporaryAnswerInternalId),
            new DbIntParameter("monitoringAnsCodelist1", (int)CodelistItemId.MonitoringDefinitionRowCodelist1),
            new DbIntParameter("monitoringAnsCodelist2", (int)CodelistItemId.MonitoringDefinitionRowCodelist2),
            new DbIntParameter("monitoringAnsCodelist3", (int)CodelistItemId.MonitoringDefinitionRowCodelist3),
            new DbIntParameter("monitoringAnsCodelist4", (int)CodelistItemId.MonitoringDefinitionRowCodelist4),
            new DbIntParameter("monitoringAnsCodelist5", (int)CodelistItemId.MonitoringDefinitionRowCodelist5),
            new DbIntParameter("monitoringAnsCodelist6", (int)CodelistItemId.MonitoringDefinitionRowCodelist6));
      }

      /// <summary>
      /// Binds the draft header statement. It passes the same monitoringId as the answer insert so
      /// that header and answer rows share one internal id in the print tables.
      /// </summary>
      private void InitPrintingMonitoringsForDraftView(EditableMonitoringAnswer editableMonitoringAnswer, int monitoringId)
      {
         // User, customer, appointment and answered time come straight from the draft object
         // because the statement reads no MonitoringAns row. Customer and MonitoringDefinition are
         // dereferenced here, so both must be set on the draft.
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InitPrintingMonitoringsPreviewViewStatement,
            true, 
            new DbIntParameter("monitoringInternalId", monitoringId),
            new DbIntParameter("monitoringDefId", editableMonitoringAnswer.MonitoringDefinition.MonitoringDefinitionInternalId),
            new DbIntParameter("userInternalId", editableMonitoringAnswer.UserId),
            new DbIntParameter("customerInternalId", editableMonitoringAnswer.Customer.CustomerInternalId),
            new DbIntParameter("appointmentInternalId", editableMonitoringAnswer.ActivityId),
            new DbDateTimeParameter("answeredAt", editableMonitoringAnswer.AnsweredDate),
            new DbIntParameter("monitoringCodelist1", (int)CodelistItemId.MonitoringDefinitionCodelist1),
            new DbIntParameter("monitoringCodelist2", (int)CodelistItemId.MonitoringDefinitionCodelist2),
            new DbIntParameter("monitoringCodelist3", (int)CodelistItemId.MonitoringDefinitionCodelist3),
            new DbIntParameter("monitoringCodelist4", (int)CodelistItemId.MonitoringDefinitionCodelist4),
            new DbIntParameter("monitoringCodelist5", (int)CodelistItemId.MonitoringDefinitionCodelist5),
            new DbIntParameter("monitoringCodelist6", (int)CodelistItemId.MonitoringDefinitionCodelist6));
      }

      /// <summary>
      /// Called first inside each Save transaction so each print starts from two empty tables,
      /// whichever overload ran before.
      /// </summary>
      private void DeleteOldPrintingData()
      {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingMonitoringsViewStatement, false);
         DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingMonitoringAnswersViewStatement, false);
      }
   }
}
