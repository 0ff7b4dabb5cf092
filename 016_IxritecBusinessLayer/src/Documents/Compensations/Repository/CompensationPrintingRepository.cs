/*
 * Fills three printing tables, PrintingCompensationsView, PrintingCompensationsItemsView and
 * PrintingDocumentBatchesView, with one compensation's header, its items and its item batches,
 * which a printout then reads. A compensation still being edited is read from the
 * TemporaryCompensation tables, and a stored one from Order_tab, OrderRow, Order_tabExt,
 * OrderRowQty, Order_tabLog and orderBatch. Either Save overload passes one lambda to
 * ExecuteWithinTransaction. That lambda first deletes every row of the three tables, then runs
 * three insert-select statements keyed by the compensation id given as a string, so afterwards the
 * tables hold only the compensation saved last. Codelist joins turn stored keys into display text
 * and a "CL_ID_CL_KEY" id.
 */
using System;
using System.Linq;
using System.Text;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations.Repository
{
    /// <summary>
    /// Has no instance fields, only constants, so each call depends only on its arguments, the SQL
    /// text below and DatabaseContext.Current.Database. The two Save overloads are the entry
    /// points. Every other method is one step they call in a fixed order: clear the tables, then
    /// add the header, the items and the batches. Each draft step has a final counterpart that
    /// writes the same target columns from the stored order tables.
    /// </summary>
    internal class CompensationPrintingRepository
    {
        #region Constants

        /// <summary>
        /// Label written into "Compensation item type" for items whose type equals
        /// CompensationItemType.Compensated, in both the draft and the final item statement. The
        /// SQL case has no else branch, so an item of any other type gets null in that column. The
        /// label reaches the printout unchanged, so editing this text changes what is printed.
        /// </summary>
        private const string CompensatedItem = "Compensated item";
        /// <summary>
        /// Counterpart of CompensatedItem, written for items typed
        /// CompensationItemType.Compensation. The same two parameters feed both item statements, so
        /// draft and final printouts always label items alike.
        /// </summary>
        private const string CompensatingItem = "Compensating item";
        /// <summary>
        /// Status text the final header statement writes instead of ORD_Status whenever
        /// ORD_StornoID is not null. A cancelled compensation therefore prints this text whatever
        /// status the order row holds. It is passed as a plain string and does not go through
        /// CompensationStatusToDbValueConverter.
        /// </summary>
        private const string OrderStatusCancelled = "Cancelled";

        #endregion

        #region Statements

        private const string InitPrintingCompensationsViewForDraftStatement = @"
         insert into PrintingCompensationsView(
            ""Compensation internal id"",           
            ""Compensation id"",
            ""Compensation number"",                                     
            ""Required delivery date"",                          
            ""Delivery note"",                                    
            ""Compensation status"",                                                                   
            ""Compensation type"",                                
            ""Compensation type internal id"",                                           
            ""Bill to internal id"",                             
            ""Ship to internal id"",                             
            ""Payer internal id"",                               
            ""Compensation value wo VAT"",                              
            ""Compensation value wo global discounts and VAT"",         
            ""Total compensation value"",                               
            ""Compensation total weight"",                              
            ""Compensation total volume"",                              
            ""Customer signature"",
            ""Customer signature text"", 
            ""Marked for settlement"",           
            ""Created at"",
            ""Accepted at"",                     
            ""Delivered at"", 
            ""Cancelled at"",                                                             
            ""Cancelation id"",      
            ""Compensation codelist 1"",                                                           
            ""Compensation codelist 1 internal id"",                     
            ""Compensation codelist 2"",                                    
            ""Compensation codelist 2 internal id"",                     
            ""Compensation codelist 3"",                                    
            ""Compensation codelist 3 internal id"",                     
            ""Compensation codelist 4"",                                    
            ""Compensation codelist 4 internal id"",                     
            ""Compensation codelist 5"",                                    
            ""Compensation codelist 5 internal id"",                     
            ""Compensation codelist 6"",                                    
            ""Compensation codelist 6 internal id"",                     
            ""User internal id"",                                
            ""Customer internal id"",
            ""Wholesaler internal id"",
            ""Appointment internal id"",
            ""Sales team internal id"",
            ""Sales team"",   
            ""Compensation PO number"",
            ""Compensation reserved text"",
            ""Compensation reserved number"",
            ""Compensation reserved decimal number"",
            ""Compensation note"")
       select TmpCompensationHeader.CompensationInternalId as ""Compensation internal id"", 
              null as ""Compensation id"",
              null as ""Compensation number"",
              TmpCompensationHeader.DeliveryDate as ""Required delivery date"",
              TmpCompensationHeader.DeliveryRemark as ""Delivery note"",
               case                    
                 when TmpCompensationHeader.CompensationStatus = @compensationStatusDraft then @compensationStatusDraft
                 else null          
               end as ""Compensation status"",
               Codelist_Type.CL_TParam as ""Compensation type"",      	 
               cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Compensation type internal id"",    	
               TmpCompensationHeader.BillToInternalId as ""Bill to internal id"",
               TmpCompensationHeader.ShipToInternalId as ""Ship to internal id"",
               TmpCompensationHeader.PayerInternalId as ""Payer internal id"",
               TmpCompensationHeader.TotalValueWithoutVAT as ""Compensation value wo VAT"", 
               TmpCompensationHeader.TotalValueWithoutVAT as ""Compensation value wo global discounts and VAT"",
               TmpCompensationHeader.TotalValue as ""Total compensation value"",  	
               TmpCompensationHeader.TotalWeight as ""Compensation total weight"",       	
               TmpCompensationHeader.TotalVolume as ""Compensation total volume"",
               TmpCompensationHeader.CustomerSignature as ""Customer signature"",
               TmpCompensationHeader.CustomerSignatureText as ""Customer signature text"", 
               null as ""Marked for settlement"",
               null as ""Created at"",
               null as ""Accepted at"",
               null as ""Delivered at"",
               null as ""Cancelled at"",       	
               null as ""Cancelation id"",
               Codelist_CL1.CL_TParam as ""Compensation codelist 1"",
               cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Compensation codelist 1 internal id"",
               Codelist_CL2.CL_TParam as ""Compensation codelist 2"",
               cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Compensation codelist 2 internal id"",
               Codelist_CL3.CL_TParam as ""Compensation codelist 3"",
               cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Compensation codelist 3 internal id"",
               Codelist_CL4.CL_TParam as ""Compensation codelist 4"",
               cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Compensation codelist 4 internal id"",
               Codelist_CL5.CL_TParam as ""Compensation codelist 5"",
               cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Compensation codelist 5 internal id"",
               Codelist_CL6.CL_TParam as ""Compensation codelist 6"",
               cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Compensation codelist 6 internal id"",      
               @userInternalId,    	
               TmpCompensationHeader.CustomerInternalId as ""Customer internal id"",    	
               TmpCompensationHeader.WholesalerInternalId as ""Wholesaler internal id"",        	
               @activityInternalId,           	
               SalesTeam.ST_ID as ""Sales team internal id"",
               SalesTeam.ST_Name as ""Sales team"",      	
               TmpCompensationHeader.PONumber as ""Compensation PO number"",
               TmpCompensationHeader.ReservedText as ""Compensation reserved text"",
               TmpCompensationHeader.ReservedInteger as ""Compensation reserved number"",
               TmpCompensationHeader.ReservedDecimal as ""Compensation reserved decimal number"",
               TmpCompensationHeader.Note as ""Compensation note""
        from  TemporaryCompensation as TmpCompensationHeader
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_ID = @orderType 
                    and Codelist_Type.CL_KEY = TmpCompensationHeader.CompensationType 
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderCodelist1
                    and Codelist_CL1.CL_KEY = TmpCompensationHeader.Codelist1                         
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderCodelist2
                    and Codelist_CL2.CL_KEY = TmpCompensationHeader.Codelist2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderCodelist3
                    and Codelist_CL3.CL_KEY = TmpCompensationHeader.Codelist3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderCodelist4
                    and Codelist_CL4.CL_KEY = TmpCompensationHeader.Codelist4             
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderCodelist5
                    and Codelist_CL5.CL_KEY = TmpCompensationHeader.Codelist5           
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderCodelist6
                    and Codelist_CL6.CL_KEY = TmpCompensationHeader.Codelist6
               left outer join SalesTeam as SalesTeam   
                 on TmpCompensationHeader.SalesTeamInternalId = SalesTeam.ST_ID
         where TmpCompensationHeader.CompensationInternalId = @orderInternalId";




        private const string InitPrintingCompensationsViewForFinalStatement = @"
         insert into PrintingCompensationsView(
            ""Compensation internal id"",           
            ""Compensation id"",
            ""Compensation number"",                                     
            ""Required delivery date"",                          
            ""Delivery note"",                                    
            ""Compensation status"",                                                                   
            ""Compensation type"",                                
            ""Compensation type internal id"",                                           
            ""Bill to internal id"",                             
            ""Ship to internal id"",                             
            ""Payer internal id"",                               
            ""Compensation value wo VAT"",                              
            ""Compensation value wo global discounts and VAT"",         
            ""Total compensation value"",                               
            ""Compensation total weight"",                              
            ""Compensation total volume"",                              
            ""Customer signature"", 
            ""Customer signature text"",
            ""Marked for settlement"",           
            ""Created at"",
            ""Accepted at"",                     
            ""Delivered at"", 
            ""Cancelled at"",                                                             
            ""Cancelation id"",      
            ""Compensation codelist 1"",                                                           
            ""Compensation codelist 1 internal id"",                     
            ""Compensation codelist 2"",                                    
            ""Compensation codelist 2 internal id"",                     
            ""Compensation codelist 3"",                                    
            ""Compensation codelist 3 internal id"",                     
            ""Compensation codelist 4"",                                    
            ""Compensation codelist 4 internal id"",                     
            ""Compensation codelist 5"",                                    
            ""Compensation codelist 5 internal id"",                     
            ""Compensation codelist 6"",                                    
            ""Compensation codelist 6 internal id"",                     
            ""User internal id"",                                
            ""Customer internal id"",
            ""Wholesaler internal id"",
            ""Appointment internal id"",
            ""Sales team internal id"",
            ""Sales team"",   
            ""Compensation PO number"",
            ""Compensation reserved text"",
            ""Compensation reserved number"",
            ""Compensation reserved decimal number"",
            ""Compensation note"")
       select Order_tab.ORD_TID as ""Compensation internal id"",
            null as ""Compensation id"",
            Order_tab.ORD_CompensationID as ""Compensation number"",
            Order_tab.ORD_DeliveryDate as ""Required delivery date"",
            Order_tab.ORD_Delivery as ""Delivery note"",
            case
              when Order_tab.ORD_StornoID is not null then @orderStatusCancelled
              else Order_tab.ORD_Status
            end as ""Compensation status"",  
            Codelist_Type.CL_TParam as ""Compensation type"",
            cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Compensation type internal id"",
            Order_tab.ORD_BillTo_ID as ""Bill to internal id"",
            Order_tab.ORD_ShipTo_ID as ""Ship to internal id"",
            Order_tab.ORD_Payer_ID as ""Payer internal id"",
            Order_tab.ORD_Total as ""Compensation value wo VAT"",
            Order_tab.ORD_TotalR as ""Compensation value wo global discounts and VAT"",
            Order_tab.ORD_TotalD as ""Total compensation value"",
            Order_tab.ORD_TotalWeight as ""Compensation total weight"",
            Order_tab.ORD_TotalVolume as ""Compensation total volume"",
            (select Order_tabLog_X.ORDL_Signature
               from Order_tabLog as Order_tabLog_X
              where Order_tabLog_X.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog_X.ORDL_Signature is not null
                and Order_tabLog_X.ORDL_Date >= (select Order_tabLog_Y.ORDL_Date 
                                                  from Order_tabLog as Order_tabLog_Y
                                                 where Order_tabLog_Y.ORDL_Status = @statusCreated
                                                   and Order_tabLog_Y.ORD_TID = Order_tab.ORD_TID
                                                 order by Order_tabLog_Y.ORDL_Date desc
                                                  limit 1)
              order by Order_tabLog_X.ORDL_Date desc
              limit 1
            ) as ""Customer signature"",
            (select Order_tabLog_X.ORDL_SignatureText
               from Order_tabLog as Order_tabLog_X
              where Order_tabLog_X.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog_X.ORDL_SignatureText is not null
                and Order_tabLog_X.ORDL_Date >= (select Order_tabLog_Y.ORDL_Date 
                                                  from Order_tabLog as Order_tabLog_Y
                                                 where Order_tabLog_Y.ORDL_Status = @statusCreated
                                                   and Order_tabLog_Y.ORD_TID = Order_tab.ORD_TID
                                                 order by Order_tabLog_Y.ORDL_Date desc
                                                  limit 1)
              order by Order_tabLog_X.ORDL_Date desc
              limit 1
            ) as ""Customer signature text"",
            Order_tab.ORD_MarkedForSettlement as ""Marked for settlement"",
            (select Order_tabLog_Created.ORDL_Date
               from Order_tabLog as Order_tabLog_Created
              where Order_tabLog_Created.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog_Created.ORDL_Status = @statusCreated
              order by Order_tabLog_Created.ORDL_Date desc
            ) as ""Created at"",
            (select Order_tabLog_Accepted.ORDL_Date
               from Order_tabLog as Order_tabLog_Accepted
              where Order_tabLog_Accepted.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog_Accepted.ORDL_Status = @statusAccepted
              order by Order_tabLog_Accepted.ORDL_Date desc
            ) as ""Accepted at"",
            (select Order_tabLog_Delivered.ORDL_Date
               from Order_tabLog as Order_tabLog_Delivered
              where Order_tabLog_Delivered.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog_Delivered.ORDL_Status = @statusDelivered
              order by Order_tabLog_Delivered.ORDL_Date desc
            ) as ""Delivered at"",
            (select Order_tabLog_Cancelled.ORDL_Date
               from Order_tabLog as Order_tabLog_Cancelled
              where Order_tabLog_Cancelled.ORD_TID = Order_tab.ORD_TID
                and Order_tabLog_Cancelled.ORDL_Status = @statusCancelled
              order by Order_tabLog_Cancelled.ORDL_Date desc
            ) as ""Cancelled at"",
            Order_tab.ORD_StornoID as ""Cancelation id"",
            Codelist_CL1.CL_TParam as ""Compensation codelist 1"",
            cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Compensation codelist 1 internal id"",
            Codelist_CL2.CL_TParam as ""Compensation codelist 2"",
            cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Compensation codelist 2 internal id"",
            Codelist_CL3.CL_TParam as ""Compensation codelist 3"",
            cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Compensation codelist 3 internal id"",
            Codelist_CL4.CL_TParam as ""Compensation codelist 4"",
            cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Compensation codelist 4 internal id"",
            Codelist_CL5.CL_TParam as ""Compensation codelist 5"",
            cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Compensation codelist 5 internal id"",
            Codelist_CL6.CL_TParam as ""Compensation codelist 6"",
            cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Compensation codelist 6 internal id"",
            Order_tab.USR_ID as ""User internal id"",
            Order_tab.CUS_ID as ""Customer internal id"",
            Order_tab.DST_ID as ""Wholesaler internal id"",
            Order_tab.APP_ID as ""Appointment internal id"",
            SalesTeam.ST_ID as ""Sales team internal id"",
            SalesTeam.ST_Name as ""Sales team"",
            Order_tabExt.ORDE_PONumber as ""Compensation PO number"",
            Order_tabExt.ORDE_TReserved as ""Compensation reserved text"",
            Order_tabExt.ORDE_LReserved as ""Compensation reserved number"",
            Order_tabExt.ORDE_NReserved as ""Compensation reserved decimal number"",
            Order_tabExt.ORDE_Note as ""Compensation note""
        from  Order_tab as Order_tab
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_ID = @orderType 
                    and Codelist_Type.CL_KEY = Order_tab.ORD_Type 
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderCodelist1
                    and Codelist_CL1.CL_KEY = Order_tab.ORD_CL1                         
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderCodelist2
                    and Codelist_CL2.CL_KEY = Order_tab.ORD_CL2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderCodelist3
                    and Codelist_CL3.CL_KEY = Order_tab.ORD_CL3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderCodelist4
                    and Codelist_CL4.CL_KEY = Order_tab.ORD_CL4             
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderCodelist5
                    and Codelist_CL5.CL_KEY = Order_tab.ORD_CL5           
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderCodelist6
                    and Codelist_CL6.CL_KEY = Order_tab.ORD_CL6
               left outer join SalesTeam as SalesTeam   
                 on     Order_tab.ST_ID = SalesTeam.ST_ID                                       
               left outer join Order_tabExt AS Order_tabExt
                 on     Order_tabExt.ORD_TID = Order_tab.ORD_TID
         where Order_tab.ORD_IntType = @compensationOrderIntType
           and Order_tab.ORD_TID = @orderInternalId";






        /// <summary>
        /// Copies the items of one draft into PrintingCompensationsItemsView. The inner join keeps
        /// only items with Quantity greater than zero. The inner join on Product also drops items
        /// whose ProductInternalId has no Product row, so such items never print. Product names are
        /// read from Product at print time. The item id goes into the item column or the
        /// compensated column depending on the item type, and the other column stays null. Both
        /// value columns take TotalValueWithoutVAT, and the confirmed and delivered columns are
        /// null. The codelist aliases differ from the target names, which has no effect because the
        /// insert maps by position.
        /// </summary>
        private const string InitPrintingCompensationsItemsForDraftViewStatement = @"
         insert into PrintingCompensationsItemsView(
           ""Compensation internal id"",             
           ""Compensation item internal id"",                
           ""Compensated item internal id"",    
           ""Compensation item type"",    
           ""Compensation item sequence number"",
           ""Compensation product internal id"",
           ""Compensation product name"",
           ""Product long name"",
           ""Compensating quantity"",
           ""Compensating UOM"",
           ""Compensating UOM weight"",
           ""Compensating UOM volume"",
           ""Eaches per ordered UOM"",
           ""Price per each"",
           ""Compensation item VAT rate"",
           ""Compensation item VAT"",
           ""Compensation item VAT rate 2"",
           ""Compensation item VAT 2"",
           ""Compensation item VAT rate 3"",
           ""Compensation item VAT 3"",
           ""Compensation item value wo VAT"",
           ""Compensation item value wo discounts and VAT"",
           ""Compensation item reason"", 
           ""Compensation item reason internal id"",
           ""Compensation item codelist 1"", 
           ""Compensation item codelist 1 internal id"",
           ""Compensation item codelist 2"", 
           ""Compensation item codelist 2 internal id"",
           ""Compensation item codelist 3"", 
           ""Compensation item codelist 3 internal id"",
           ""Compensation item codelist 4"", 
           ""Compensation item codelist 4 internal id"",
           ""Compensation item codelist 5"", 
           ""Compensation item codelist 5 internal id"",
           ""Compensation item codelist 6"", 
           ""Compensation item codelist 6 internal id"",
           ""Compensation item reserved text"",
           ""Compensation item reserved number"",
           ""Compensation item reserved decimal number"",
           ""Compensation item note"",
           ""Confirmed quantity"",
           ""Confirmed unit"",
           ""Confirmed unit quantity"",
           ""Delivered quantity"",
           ""Delivered unit"",
           ""Delivered unit quantity""
         )
        select TmpCompensationRow.CompensationInternalId as ""Compensation internal id"",	
              case
                  when TmpCompensationRow.CompensationItemType = @compensationIntType then TmpCompensationRow.CompensationItemInternalId
                  else null
              end as ""Compensation item internal id"",                
              case
                  when TmpCompensationRow.CompensationItemType = @compensatedIntType then TmpCompensationRow.CompensationItemInternalId
                  else null
              end as ""Compensated item internal id"", 
              case 
                  when TmpCompensationRow.CompensationItemType = @compensatedIntType then @compensatedItemString 
                  when TmpCompensationRow.CompensationItemType = @compensationIntType then @compensatingItemString
              end as ""Compensation item type"",
              TmpCompensationRow.SequenceNumber as ""Compensation item sequence number"",
              TmpCompensationRow.ProductInternalId as ""Compensation product internal id"",
              Product.PRD_Name as ""Compensation product name"",
              Product.PRD_LongName as ""Product long name"",
              TmpCompensationRow.Quantity as ""Compensating quantity"",
              TmpCompensationRow.UoM as ""Compensating UOM"",
              TmpCompensationRow.UoMWeight as ""Compensating UOM weight"",
              TmpCompensationRow.UoMVolume as ""Compensating UOM volume"",
              TmpCompensationRow.EachesPerUoM as ""Eaches per ordered UOM"",
              TmpCompensationRow.PriceOfEach as ""Price per each"",
              TmpCompensationRow.VATRate as ""Compensation item VAT rate"",
              TmpCompensationRow.VATValue as ""Compensation item VAT"",
              TmpCompensationRow.VAT2Rate as ""Compensation item VAT rate 2"",
              TmpCompensationRow.VAT2Value as ""Compensation item VAT 2"",
              TmpCompensationRow.VAT3Rate as ""Compensation item VAT rate 3"",
              TmpCompensationRow.VAT3Value as ""Compensation item VAT 3"",
              TmpCompensationRow.TotalValueWithoutVAT as ""Compensation item value wo VAT"",
              TmpCompensationRow.TotalValueWithoutVAT as ""Compensation item value wo discounts and VAT"", 
              Codelist_Type.CL_TParam as ""Compensation item reason"",
              cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Compensation item reason internal id"",	         	
              Codelist_CL1.CL_TParam as ""Compensation codelist 1"",
              cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Compensation codelist 1 internal id"",
              Codelist_CL2.CL_TParam as ""Compensation codelist 2"",
              cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Compensation codelist 2 internal id"",
              Codelist_CL3.CL_TParam as ""Compensation codelist 3"",
              cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Compensation codelist 3 internal id"",
              Codelist_CL4.CL_TParam as ""Compensation codelist 4"",
              cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Compensation codelist 4 internal id"",
              Codelist_CL5.CL_TParam as ""Compensation codelist 5"",
              cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Compensation codelist 5 internal id"",
              Codelist_CL6.CL_TParam as ""Compensation codelist 6"",
              cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Compensation codelist 6 internal id"",	
              TmpCompensationRow.ReservedText as ""Compensation item reserved text"",
              TmpCompensationRow.ReservedInteger as ""Compensation item reserved number"",
              TmpCompensationRow.ReservedDecimal as ""Compensation item reserved decimal number"",
              TmpCompensationRow.Note as ""Compensation item note"",
              null as ""Confirmed quantity"",	
              null as ""Confirmed unit"",	
              null as ""Confirmed unit quantity"",	
              null as ""Delivered quantity"",	
              null as ""Delivered unit"",	
              null as ""Delivered unit quantity""	
        from  TemporaryCompensation as TmpCompensationHeader        
               join TemporaryCompensationItem as TmpCompensationRow
                 on     TmpCompensationHeader.CompensationInternalId = TmpCompensationRow.CompensationInternalId 
                 and    TmpCompensationRow.Quantity > 0
               join Product as Product         
                 on     Product.PRD_ID = TmpCompensationRow.ProductInternalId 
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_KEY = TmpCompensationRow.ReasonType 
                    and (
                           (     TmpCompensationRow.CompensationItemType = @compensatedIntType
                             and Codelist_Type.CL_ID = @compensatedRowType
                           )
                           or
                           (
                                 TmpCompensationRow.CompensationItemType = @compensationIntType
                             and Codelist_Type.CL_ID = @compensationRowType
                           )
                        )
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderRowCodelist1
                    and Codelist_CL1.CL_KEY = TmpCompensationRow.Codelist1
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderRowCodelist2
                    and Codelist_CL2.CL_KEY = TmpCompensationRow.Codelist2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderRowCodelist3
                    and Codelist_CL3.CL_KEY = TmpCompensationRow.Codelist3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderRowCodelist4
                    and Codelist_CL4.CL_KEY = TmpCompensationRow.Codelist4
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderRowCodelist5
                    and Codelist_CL5.CL_KEY = TmpCompensationRow.Codelist5
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderRowCodelist6
                    and Codelist_CL6.CL_KEY = TmpCompensationRow.Codelist6                    
        where TmpCompensationHeader.CompensationInternalId = @orderInternalId";



        private const string InitPrintingCompensationsItemsForFinalViewStatement = @"
         insert into PrintingCompensationsItemsView(
           ""Compensation internal id"",             
           ""Compensation item internal id"",                
           ""Compensated item internal id"",          
           ""Compensation item type"",    
           ""Compensation item sequence number"",
           ""Compensation product internal id"",
           ""Compensation product name"",
           ""Product long name"",
           ""Compensating quantity"",
           ""Compensating UOM"",
           ""Compensating UOM weight"",
           ""Compensating UOM volume"",
           ""Eaches per ordered UOM"",
           ""Price per each"",
           ""Compensation item VAT rate"",
           ""Compensation item VAT"",
           ""Compensation item VAT rate 2"",
           ""Compensation item VAT 2"",
           ""Compensation item VAT rate 3"",
           ""Compensation item VAT 3"",
           ""Compensation item value wo VAT"",
           ""Compensation item value wo discounts and VAT"",
           ""Compensation item reason"", 
           ""Compensation item reason internal id"",
           ""Compensation item codelist 1"", 
           ""Compensation item codelist 1 internal id"",
           ""Compensation item codelist 2"", 
           ""Compensation item codelist 2 internal id"",
           ""Compensation item codelist 3"", 
           ""Compensation item codelist 3 internal id"",
           ""Compensation item codelist 4"", 
           ""Compensation item codelist 4 internal id"",
           ""Compensation item codelist 5"", 
           ""Compensation item codelist 5 internal id"",
           ""Compensation item codelist 6"", 
           ""Compensation item codelist 6 internal id"",
           ""Compensation item reserved text"",
           ""Compensation item reserved number"",
           ""Compensation item reserved decimal number"",
           ""Compensation item note"",
           ""Confirmed quantity"",
           ""Confirmed unit"",
           ""Confirmed unit quantity"",
           ""Delivered quantity"",
           ""Delivered unit"",
           ""Delivered unit quantity""
         )
        select OrderRow.ORD_TID as ""Compensation internal id"",
               case
                  when OrderRow.ORDR_IntType = @compensationIntType then OrderRow.ORDR_ID
                  else null
               end as ""Compensation item internal id"",
               case
                  when OrderRow.ORDR_IntType = @compensatedIntType then OrderRow.ORDR_ID
                  else null
               end as ""Compensated item internal id"",  
               case 
                  when OrderRow.ORDR_IntType = @compensatedIntType then @compensatedItemString
                  when OrderRow.ORDR_IntType = @compensationIntType then @compensatingItemString
               end as ""Compensation item type"",
               OrderRow.ORDR_SeqNo as ""Compensation item sequence number"",
               OrderRow.PRD_ID as ""Compensation product internal id"",
               OrderRow.ORDR_ProductName as ""Compensation product name"",
               OrderRow.ORDR_ProductLongName as ""Product long name"",
               OrderRow.ORDR_Qty as ""Compensating quantity"",
               OrderRow.ORDR_Unit as ""Compensating UOM"",
               OrderRow.ORDR_Weight as ""Compensating UOM weight"",
               OrderRow.ORDR_Volume as ""Compensating UOM volume"",
               OrderRow.ORDR_UnitQTY as ""Eaches per ordered UOM"",
               OrderRow.ORDR_UnitPrice as ""Price per each"",
               OrderRow.ORDR_TaxP as ""Compensation item VAT rate"",
               OrderRow.ORDR_TaxS as ""Compensation item VAT"",
               OrderRow.ORDR_TaxP2 as ""Compensation item VAT rate 2"",
               OrderRow.ORDR_TaxS2 as ""Compensation item VAT 2"",
               OrderRow.ORDR_TaxP3 as ""Compensation item VAT rate 3"",
               OrderRow.ORDR_TaxS3 as ""Compensation item VAT 3"",
               OrderRow.ORDR_Total as ""Compensation item value wo VAT"",
               OrderRow.ORDR_TotalR as ""Compensation item value wo discounts and VAT"",
               Codelist_Type.CL_TParam as ""Compensation item reason"",
              cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Compensation item reason internal id"",	         	
              Codelist_CL1.CL_TParam as ""Compensation codelist 1"",
              cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Compensation codelist 1 internal id"",
              Codelist_CL2.CL_TParam as ""Compensation codelist 2"",
              cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Compensation codelist 2 internal id"",
              Codelist_CL3.CL_TParam as ""Compensation codelist 3"",
              cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Compensation codelist 3 internal id"",
              Codelist_CL4.CL_TParam as ""Compensation codelist 4"",
              cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Compensation codelist 4 internal id"",
              Codelist_CL5.CL_TParam as ""Compensation codelist 5"",
              cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Compensation codelist 5 internal id"",
              Codelist_CL6.CL_TParam as ""Compensation codelist 6"",
              cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Compensation codelist 6 internal id"",	
              OrderRow.ORDR_TReserved as ""Compensation item reserved text"",
              OrderRow.ORDR_LReserved as ""Compensation item reserved number"",
              OrderRow.ORDR_NReserved as ""Compensation item reserved decimal number"",
              OrderRow.ORDR_Note as ""Compensation item note"",
              OrderRowQty_Confirmed.ORDRQ_Qty as ""Confirmed quantity"",	
              OrderRowQty_Confirmed.ORDRQ_Unit as ""Confirmed unit"",	
              OrderRowQty_Confirmed.ORDRQ_UnitQty as ""Confirmed unit quantity"",	
              OrderRowQty_Delivered.ORDRQ_Qty as ""Delivered quantity"",	
              OrderRowQty_Delivered.ORDRQ_Unit as ""Delivered unit"",	
              OrderRowQty_Delivered.ORDRQ_UnitQty as ""Delivered unit quantity""
        from   Order_tab as Order_tab
               join OrderRow as OrderRow
                 on     Order_tab.ORD_TID = OrderRow.ORD_TID    
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_KEY = OrderRow.ORDR_Type 
                    and (
                           (     OrderRow.ORDR_IntType = @compensatedIntType
                             and Codelist_Type.CL_ID = @compensatedRowType
                           )
                           or
                           (
                                 OrderRow.ORDR_IntType = @compensationIntType
                             and Codelist_Type.CL_ID = @compensationRowType
                           )
                        )
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderRowCodelist1
                    and Codelist_CL1.CL_KEY = OrderRow.ORDR_CL1
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderRowCodelist2
                    and Codelist_CL2.CL_KEY = OrderRow.ORDR_CL2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderRowCodelist3
                    and Codelist_CL3.CL_KEY = OrderRow.ORDR_CL3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderRowCodelist4
                    and Codelist_CL4.CL_KEY = OrderRow.ORDR_CL4
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderRowCodelist5
                    and Codelist_CL5.CL_KEY = OrderRow.ORDR_CL5
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderRowCodelist6
                    and Codelist_CL6.CL_KEY = OrderRow.ORDR_CL6  
               left outer join OrderRowQty as OrderRowQty_Confirmed
                 on     OrderRow.ORD_TID = OrderRowQty_Confirmed.ORD_TID
                    and OrderRow.ORDR_ID = OrderRowQty_Confirmed.ORDR_ID
                    and OrderRowQty_Confirmed.ORDRQ_ID = 1                                                  
               left outer join OrderRowQty as OrderRowQty_Delivered
                 on     OrderRow.ORD_TID = OrderRowQty_Delivered.ORD_TID
                    and OrderRow.ORDR_ID = OrderRowQty_Delivered.ORDR_ID
                    and OrderRowQty_Delivered.ORDRQ_ID = 2                 
        where Order_tab.ORD_INTTYPE = @compensationOrderIntType
          and Order_tab.ORD_TID = @orderInternalId";



        /// <summary>
        /// Copies the batches of a stored compensation from orderBatch, matched on ORD_TID.
        /// "Document internal id" is filled from the parameter itself, not from a column. Each
        /// batch keeps its ORDR_ID as "Document item internal id", which is the same value the
        /// final item statement writes as the item's internal id. A compensation with no batches
        /// inserts nothing here, and the rest of the save goes on unaffected.
        /// </summary>
        private const string InitPrintingDocumentBatchesForFinalViewStatement = @"
         insert into PrintingDocumentBatchesView(
            ""Document internal id"",           
            ""Document item internal id"",
            ""Document batch sequence number"",                                     
            ""Product batch"",                          
            ""Product quantity"",                                    
            ""Best before date"")
         select 
            @documentInternalId as ""Document internal id"",           
            OrderBatch.ORDR_ID as ""Document item internal id"",
            OrderBatch.OB_ID as ""Document batch sequence number"",                                     
            OrderBatch.OB_Batch as ""Product batch"",                          
            OrderBatch.OB_Quantity as ""Product quantity"",                                    
            OrderBatch.OB_BestBefore as ""Best before date""
         from orderBatch
         where OrderBatch.ORD_TID = @documentInternalId";



        /// <summary>
        /// Draft counterpart of the batch statement. It reads TemporaryCompensationItemBatch by
        /// CompensationInternalId. CompensationItemInternalId becomes the item link,
        /// BatchInternalId fills the sequence-number column, and BatchNumber fills the product
        /// batch text. The same id as the draft header and item statements is used both to filter
        /// and as "Document internal id".
        /// </summary>
        private const string InitPrintingDocumentBatchesForDraftViewStatement = @"
         insert into PrintingDocumentBatchesView(
            ""Document internal id"",           
            ""Document item internal id"",
            ""Document batch sequence number"",                                     
            ""Product batch"",                          
            ""Product quantity"",                                    
            ""Best before date"")
         select 
            @documentInternalId as ""Document internal id"",           
            TemporaryCompensationItemBatch.CompensationItemInternalId as ""Document item internal id"",
            TemporaryCompensationItemBatch.BatchInternalId as ""Document batch sequence number"",                                     
            TemporaryCompensationItemBatch.BatchNumber as ""Product batch"",                          
            TemporaryCompensationItemBatch.Quantity as ""Product quantity"",                                    
            TemporaryCompensationItemBatch.BestBefore as ""Best before date""
         from TemporaryCompensationItemBatch
         where TemporaryCompensationItemBatch.CompensationInternalId = @documentInternalId";

        /// <summary>
        /// Has no where clause, so it removes every header row, not just those of one compensation.
        /// This is what leaves the table holding a single compensation after each Save.
        /// </summary>
        private const string DeletePrintingCompensationsViewStatement = @"
         delete from PrintingCompensationsView";

        /// <summary>
        /// Same unfiltered delete for item rows. DeleteOldPrintingData runs it before the header
        /// delete.
        /// </summary>
        private const string DeletePrintingCompensationsItemsViewStatement = @"
         delete from PrintingCompensationsItemsView";

        /// <summary>
        /// Same unfiltered delete for batch rows. They carry their own "Document internal id" but
        /// are still cleared wholesale, so batches of an earlier print never remain.
        /// </summary>
        private const string DeletePrintingDocumentBatchesViewStatement = @"
         delete from PrintingDocumentBatchesView";
        #endregion

        #region Methods

        /// <summary>
        /// Prints a compensation that is still a draft. The id used in every step is
        /// compensationDraft.TemporaryCompensationInternalId, so the draft must already be stored
        /// in the TemporaryCompensation tables under that id, or the header and item inserts add
        /// nothing. activity supplies only the user and activity ids for the header. Both arguments
        /// are first dereferenced inside the lambda, after DeleteOldPrintingData has run, so a null
        /// argument throws a NullReferenceException only once the tables have been cleared.
        /// </summary>
        internal void Save(CompensationDraft compensationDraft, CustomerActivity activity)
        {
            // The whole sequence is one lambda handed to ExecuteWithinTransaction. The four calls
            // share no values except the id; what ties them together is the order in which they
            // run.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Must run before any insert. The inserts add rows without checking for existing
                // ones, so without this step the printing tables would mix this compensation with
                // earlier ones.
                DeleteOldPrintingData();
                // Header row. This is the only step that uses activity. It receives the raw
                // temporary id string, which matches TemporaryCompensation.CompensationInternalId.
                InitPrintingCompensationsForDraftView(compensationDraft.TemporaryCompensationInternalId, activity);
                // Item rows, keyed by the same temporary id as the header. Header and item rows
                // therefore share the same "Compensation internal id", which is what links them in
                // the printing tables.
                InitCompensationRowsForDraft(compensationDraft.TemporaryCompensationInternalId);
                // Batch rows come last. They are keyed by the same id and refer to items through
                // the item internal ids written by the previous step.
                InitPrintingDocumentBatchesForDraft(compensationDraft.TemporaryCompensationInternalId);
                return;
            });

        }

        /// <summary>
        /// Prints a stored compensation. finalCompensation.CompensationInternalId is turned into
        /// text with ToString because each statement receives the id as a DbStringParameter
        /// compared with ORD_TID or orderBatch.ORD_TID. No activity is needed: user, customer and
        /// appointment ids are read from the Order_tab row itself.
        /// </summary>
        internal void Save(FinalCompensation finalCompensation)
        {
            // Same four-step pattern as the draft overload, passed as one lambda to
            // ExecuteWithinTransaction.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // Clears all three printing tables before the inserts, as in the draft overload.
                // Skipping it would leave rows from the previous print beside the new ones.
                DeleteOldPrintingData();
                // The id is converted to text separately for each call. All three conversions
                // produce the same string, so header, items and batches line up on one id.
                InitPrintingCompensationsForFinalView(finalCompensation.CompensationInternalId.ToString());
                // Item rows from OrderRow. An order not typed "Compensation" yields no items here,
                // just as it yields no header in the step above.
                InitCompensationRowsForFinal(finalCompensation.CompensationInternalId.ToString());
                // Batch rows from orderBatch. This statement does not check ORD_IntType, so it
                // inserts batches for any order whose ORD_TID matches the id.
                InitPrintingDocumentBatchesForFinal(finalCompensation.CompensationInternalId.ToString());
                return;
            });
        }

        /// <summary>
        /// Runs the draft header statement. Each CodelistItemId value is passed as an int and
        /// selects the Codelist rows its join reads. A row matches when CL_ID equals that value and
        /// CL_KEY equals the draft's stored key. The printout then gets CL_TParam as text and
        /// CL_ID, an underscore and CL_KEY as the id; for example, CL_ID 7 and CL_KEY 3 give "7_3".
        /// With no match the left join leaves the text null, and the header is still inserted.
        /// </summary>
        private void InitPrintingCompensationsForDraftView(string compensationInternalId, CustomerActivity activity)
        {
            // The user id comes from activity.User.UserInternalId and the activity id from
            // activity.ActivityInternalId. The status parameter is CompensationStatus.Draft as
            // rendered by CompensationStatusToDbValueConverter. The statement compares it with
            // TemporaryCompensation.CompensationStatus, so a draft stored under any other status
            // text prints a null status.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitPrintingCompensationsViewForDraftStatement,
                                                                true,
                                                                new DbStringParameter("orderInternalId", compensationInternalId),
                                                                new DbIntParameter("userInternalId", activity.User.UserInternalId),
                                                                new DbIntParameter("activityInternalId", activity.ActivityInternalId),
                                                                new DbIntParameter("orderType", (int)CodelistItemId.CompensationType),
                                                                new DbStringParameter("compensationStatusDraft", new CompensationStatusToDbValueConverter().Convert(CompensationStatus.Draft)),
                                                                new DbIntParameter("orderCodelist1", (int)CodelistItemId.CompensationCodelist1),
                                                                new DbIntParameter("orderCodelist2", (int)CodelistItemId.CompensationCodelist2),
                                                                new DbIntParameter("orderCodelist3", (int)CodelistItemId.CompensationCodelist3),
                                                                new DbIntParameter("orderCodelist4", (int)CodelistItemId.CompensationCodelist4),
                                                                new DbIntParameter("orderCodelist5", (int)CodelistItemId.CompensationCodelist5),
                                                                new DbIntParameter("orderCodelist6", (int)CodelistItemId.CompensationCodelist6));
        }

        private void InitPrintingCompensationsForFinalView(string compensationInternalId)
        {
            // One converter instance serves all four statuses. Its output must equal the text
            // stored in ORDL_Status, or the date and signature lookups find no log entry.
            CompensationStatusToDbValueConverter converter = new CompensationStatusToDbValueConverter();
            // @compensationOrderIntType is the literal "Compensation", matched against
            // ORD_IntType. @orderStatusCancelled is the constant above, while @statusCancelled
            // comes from the converter. The printed cancelled status and the status used to find
            // "Cancelled at" therefore come from different sources.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitPrintingCompensationsViewForFinalStatement,
                                                                true,
                                                                new DbStringParameter("orderInternalId", compensationInternalId),
                                                                new DbIntParameter("orderType", (int)CodelistItemId.CompensationType),
                                                                new DbIntParameter("orderCodelist1", (int)CodelistItemId.CompensationCodelist1),
                                                                new DbIntParameter("orderCodelist2", (int)CodelistItemId.CompensationCodelist2),
                                                                new DbIntParameter("orderCodelist3", (int)CodelistItemId.CompensationCodelist3),
                                                                new DbIntParameter("orderCodelist4", (int)CodelistItemId.CompensationCodelist4),
                                                                new DbIntParameter("orderCodelist5", (int)CodelistItemId.CompensationCodelist5),
                                                                new DbIntParameter("orderCodelist6", (int)CodelistItemId.CompensationCodelist6),
                                                                new DbStringParameter("orderStatusCancelled", OrderStatusCancelled),
                                                                new DbStringParameter("compensationOrderIntType", "Compensation"),
                                                                new DbStringParameter("statusCreated", converter.Convert(CompensationStatus.Created)),
                                                                new DbStringParameter("statusCancelled", converter.Convert(CompensationStatus.Cancelled)),
                                                                new DbStringParameter("statusAccepted", converter.Convert(CompensationStatus.Accepted)),
                                                                new DbStringParameter("statusDelivered", converter.Convert(CompensationStatus.Delivered)));
        }

        /// <summary>
        /// Runs the draft item statement. compensatedIntType and compensationIntType are the int
        /// values of CompensationItemType and are compared with
        /// TemporaryCompensationItem.CompensationItemType. That comparison chooses which id column
        /// is filled, which label is written and which reason codelist applies: a compensated item
        /// looks up its reason under CompensatedRowType, a compensating one under
        /// CompensationRowType. An item of any other type gets no id, no label and no reason.
        /// </summary>
        private void InitCompensationRowsForDraft(string compensationInternalId)
        {
            // The six orderRowCodelist parameters use the item codelists, not the header codelists
            // given to the header statement. Item keys and header keys are therefore resolved
            // against different Codelist ids, even though both statements use the same join shape.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitPrintingCompensationsItemsForDraftViewStatement,
                                                                true,
                                                                new DbStringParameter("orderInternalId", compensationInternalId),
                                                                new DbIntParameter("compensationRowType", (int)CodelistItemId.CompensationRowType),
                                                                new DbIntParameter("compensatedRowType", (int)CodelistItemId.CompensatedRowType),
                                                                new DbIntParameter("compensatedIntType", (int)CompensationItemType.Compensated),
                                                                new DbIntParameter("compensationIntType", (int)CompensationItemType.Compensation),
                                                                new DbStringParameter("compensatedItemString", CompensatedItem),
                                                                new DbStringParameter("compensatingItemString", CompensatingItem),
                                                                new DbIntParameter("orderRowCodelist1", (int)CodelistItemId.CompensationItemCodelist1),
                                                                new DbIntParameter("orderRowCodelist2", (int)CodelistItemId.CompensationItemCodelist2),
                                                                new DbIntParameter("orderRowCodelist3", (int)CodelistItemId.CompensationItemCodelist3),
                                                                new DbIntParameter("orderRowCodelist4", (int)CodelistItemId.CompensationItemCodelist4),
                                                                new DbIntParameter("orderRowCodelist5", (int)CodelistItemId.CompensationItemCodelist5),
                                                                new DbIntParameter("orderRowCodelist6", (int)CodelistItemId.CompensationItemCodelist6));
        }

        private void InitCompensationRowsForFinal(string compensationInternalId)
        {
            // Here the type parameters are compared with OrderRow.ORDR_IntType, and the reason key
            // is ORDR_Type. ORDR_ID fills whichever item id column matches the row type. The same
            // ORDR_ID is what the OrderRowQty joins and the orderBatch rows refer to.
            DatabaseContext.Current.Database.ExecuteNonQuery(InitPrintingCompensationsItemsForFinalViewStatement,
                                                                true,
                                                                new DbStringParameter("orderInternalId", compensationInternalId),
                                                                new DbIntParameter("compensationRowType", (int)CodelistItemId.CompensationRowType),
                                                                new DbIntParameter("compensatedRowType", (int)CodelistItemId.CompensatedRowType),
                                                                new DbIntParameter("compensatedIntType", (int)CompensationItemType.Compensated),
                                                                new DbIntParameter("compensationIntType", (int)CompensationItemType.Compensation),
                                                                new DbStringParameter("compensatedItemString", CompensatedItem),
                                                                new DbStringParameter("compensatingItemString", CompensatingItem),
                                                                new DbStringParameter("compensationOrderIntType", "Compensation"),
                                                                new DbIntParameter("orderRowCodelist1", (int)CodelistItemId.CompensationItemCodelist1),
                                                                new DbIntParameter("orderRowCodelist2", (int)CodelistItemId.CompensationItemCodelist2),
                                                                new DbIntParameter("orderRowCodelist3", (int)CodelistItemId.CompensationItemCodelist3),
                                                                new DbIntParameter("orderRowCodelist4", (int)CodelistItemId.CompensationItemCodelist4),
                                                                new DbIntParameter("orderRowCodelist5", (int)CodelistItemId.CompensationItemCodelist5),
                                                                new DbIntParameter("orderRowCodelist6", (int)CodelistItemId.CompensationItemCodelist6));
        }

        /// <summary>
        /// Runs the draft batch statement. Its only parameter is the temporary compensation id,
        /// used both to filter TemporaryCompensationItemBatch and as the value written to "Document
        /// internal id".
        /// </summary>
        private void InitPrintingDocumentBatchesForDraft(string compensationInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InitPrintingDocumentBatchesForDraftViewStatement,
                                                                true,
                                                                new DbStringParameter("documentInternalId", compensationInternalId));
        }

        /// <summary>
        /// Runs the final batch statement with the stored compensation id as text. The id both
        /// filters orderBatch.ORD_TID and fills "Document internal id". Unlike the header and item
        /// statements, it takes no compensation-type parameter.
        /// </summary>
        private void InitPrintingDocumentBatchesForFinal(string compensationInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(InitPrintingDocumentBatchesForFinalViewStatement,
                                                                true,
                                                                new DbStringParameter("documentInternalId", compensationInternalId));
        }

        /// <summary>
        /// Empties all three printing tables with unfiltered deletes. Both Save overloads call it
        /// before inserting anything. Unlike the insert steps, these calls pass only the statement
        /// text, with no parameters.
        /// </summary>
        private void DeleteOldPrintingData()
        {
            // Item rows go first. They are linked to headers only by "Compensation internal id",
            // and deleting them before the headers leaves no item rows without a header between
            // the two deletes.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingCompensationsItemsViewStatement);
            // Header rows, after their items.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingCompensationsViewStatement);
            // Batch rows last. They are cleared even when the compensation about to be printed has
            // no batches, so a print without batches never shows batches left from an earlier one.
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingDocumentBatchesViewStatement);
        }

        #endregion

    }
}
