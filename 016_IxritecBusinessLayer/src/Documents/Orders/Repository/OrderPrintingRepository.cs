/*
 * Builds the data a print layout reads for one sales order by filling a set of flat printing
 * tables (PrintingOrdersView, item, VAT, partner, payment-term, combo-member, delivery-date and
 * applied-discount tables) from the order's working data. Each of the two Save overloads runs
 * inside one database transaction. Each first empties every printing table and then runs a fixed
 * sequence of insert steps. The draft path reads the TemporaryOrder tables and the in-memory
 * OrderDraft objects. The final path joins the same temporary tables with the stored order tables
 * (Order_tab, OrderRow, OrderRowQty, Order_tabLog and others), so printed values reflect what was
 * persisted. All inserted rows share one order key, which the layout uses to tie the tables
 * together.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Pricing.Documents;
using Ixritec.BusinessLayer.PaymentTerms;
using Ixritec.BusinessLayer.Users;
using System.Linq;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
    /// <summary>
    /// Has no state beyond string constants, so one instance can serve any number of Save calls.
    /// Each call leaves the printing tables holding rows for exactly the order just saved, because
    /// every table is emptied first. The insert-select steps match target columns to select
    /// expressions by position, not by alias. A column added to one list must therefore be added at
    /// the same position in the other, or values land in the wrong columns.
    /// </summary>
    internal class OrderPrintingRepository
    {
        private const string OrderStatusDraft = "Draft"; 
        /// <summary>
        /// Written to "Order status" by the final header insert whenever Order_tab.ORD_StornoID is
        /// not null. In that case it replaces the stored ORD_Status.
        /// </summary>
        private const string OrderStatusCancelledText = "Cancelled";

        // Texts for partners function will hardcoded statements cause they are the part of the codelist 
        // and will not be changed there ever
        private const string PartnerFunctionCustomerText = "Customer";
        /// <summary>
        /// Used for the draft's Wholesaler partner. It is also the text the final partner insert
        /// writes when ORDCI_ID is 2.
        /// </summary>
        private const string PartnerFunctionDistributorText = "Distributor";
        /// <summary>
        /// Draft BillTo partner text; the final partner insert writes it when ORDCI_ID is 3.
        /// </summary>
        private const string PartnerFunctionBillToText = "Bill to";
        /// <summary>
        /// Draft ShipTo partner text; the final partner insert writes it when ORDCI_ID is 4.
        /// </summary>
        private const string PartnerFunctionShipToText = "Ship to";
        /// <summary>
        /// Draft Payer partner text; the final partner insert writes it when ORDCI_ID is 5.
        /// </summary>
        private const string PartnerFunctionPayerText = "Payer";

        // Texts for applied discounts 
        // those will be hardcoded because are fixed list provided by system based  
        // on the Ixritec.BusinessLayer.Discounts.DiscountType enumeration
        // and can not be changed by any way
        private const string ManualAppliedDiscountType = "Manual";
        /// <summary>
        /// Written as "Discount type" for any applied discount whose IsManual is false.
        /// ManualAppliedDiscountType covers the true case, so every discount row gets one of these
        /// two texts.
        /// </summary>
        private const string AutomaticAppliedDiscountType = "Automatic";
        /// <summary>
        /// Value-type text that FillPrintingAppliedDiscountsView writes for special-price
        /// discounts.
        /// </summary>
        private const string AbsoluteAppliedDiscountValueType = "Absolute";
        /// <summary>
        /// Value-type text that FillPrintingAppliedDiscountsView writes for value discounts.
        /// </summary>
        private const string RelativeAppliedDiscountValueType = "Relative";
        /// <summary>
        /// Value-type text that FillPrintingAppliedDiscountsView writes for percentage discounts.
        /// </summary>
        private const string PercentageAppliedDiscountValueType = "Percentage";


        /// <summary>
        /// Fills the printing tables for an order still being edited. The temporary order id is the
        /// key on every inserted row, so the layout links header, items, VATs, partners and
        /// discounts through it. Header, rows, combo members and delivery dates come from the
        /// TemporaryOrder tables by SQL. VATs, partners, payment term and discounts come from the
        /// OrderDraft object graph.
        /// </summary>
        internal void Save(OrderDraft orderDraft)
        {
            // Read once so the same key is passed to every insert. It reaches the SQL steps as a
            // string parameter and is also read from orderDraft directly by the VAT, payment-term
            // and discount steps.
            var temporaryOrderInternalId = orderDraft.TemporaryOrderInternalId;

            // The delete and all inserts run inside this transaction wrapper, so a print's data is
            // written as one unit together with the removal of the previous print's rows.
            DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
            {
                // Must run before any insert. Each table is emptied completely, not only for this
                // order. Without it, rows from an earlier print would stay, and printing the same
                // order twice would duplicate every item, VAT and partner row.
                DeleteOldPrintingData();

                // The header is selected from TemporaryOrder by id, so no header row appears if
                // the temporary order row is missing. Order_tab is only left-joined here, so a
                // draft with no stored order still gets a header, with a null delivery route and
                // presale route.
                InitPrintingOrdersForDraftView(temporaryOrderInternalId, orderDraft.Activity, orderDraft.User);
                // Inserts one VAT line per entry of the draft's VatTotals, or nothing if that
                // collection is null.
                InitOrderVatsForDraft(orderDraft);
                // Items come from TemporaryOrderItem joined to the same TemporaryOrder header, so
                // the header row must exist in TemporaryOrder for any item to be printed.
                InitOrderRowsForDraft(temporaryOrderInternalId);

                // A one-time customer takes precedence. When both OneTimeCustomer and Customer are
                // set, only the one-time data is printed, and at most one "Customer" partner row
                // is written.
                if (orderDraft.OneTimeCustomer != null)
                {
                    InitOrderPartnerInfoForDraft(
                        temporaryOrderInternalId,
                        PartnerFunctionCustomerText,
                        orderDraft.OneTimeCustomer);
                }
                else if (orderDraft.Customer != null)
                {
                    InitOrderPartnerInfoForDraft(
                        temporaryOrderInternalId,
                        PartnerFunctionCustomerText,
                        orderDraft.Customer);
                }

                // BillTo, ShipTo, Payer and Wholesaler are each independent. Every non-null one
                // adds its own partner row, and a null one is simply left out of the print.
                if (orderDraft.BillTo != null)
                {
                    InitOrderPartnerInfoForDraft(
                        temporaryOrderInternalId,
                        PartnerFunctionBillToText,
                        orderDraft.BillTo);
                }

                if (orderDraft.ShipTo != null)
                {
                    InitOrderPartnerInfoForDraft(
                        temporaryOrderInternalId,
                        PartnerFunctionShipToText,
                        orderDraft.ShipTo);
                }

                if (orderDraft.Payer != null)
                {
                    InitOrderPartnerInfoForDraft(
                        temporaryOrderInternalId,
                        PartnerFunctionPayerText,
                        orderDraft.Payer);
                }

                // The wholesaler is printed under the distributor function text. This matches the
                // final path, where ORDCI_ID 2 maps to the same text.
                if (orderDraft.Wholesaler != null)
                {
                    InitOrderPartnerInfoForDraft(
                        temporaryOrderInternalId,
                        PartnerFunctionDistributorText,
                        orderDraft.Wholesaler);
                }

                // Writes nothing when the draft has no payment term.
                InitOrderTabPaymentTermForDraft(orderDraft);
                // Combo-member and delivery-date steps take only the id and read the temporary
                // tables by SQL. Only the discount step walks the in-memory order items.
                InitPrintingOrderItemComboMembersForDraftView(temporaryOrderInternalId);
                InitPrintingOrderItemDeliveryDatesForDraftView(temporaryOrderInternalId);
                // Runs last and loads the draft's order items and their applied discounts if
                // needed. It writes one row per discount that is not applied to a combo member.
                InitPrintingAppliedDiscountsView(orderDraft);
            });
        }

        /// <summary>
        /// Fills the same printing tables for a stored order. Most steps join the temporary tables
        /// with the persisted order tables, so status, log dates, shipped and rejected quantities,
        /// and stored product names can be printed. The order's numeric internal id, as text, is
        /// the key for the SQL-driven steps.
        /// </summary>
        internal void Save(FinalOrder finalOrder)
        {
            // The string form of the order id is what the SQL steps compare against
            // TemporaryOrder.OrderInternalId, Order_tab.ORD_TID and OrderRowDeliveryDate.ORD_TID.
            // The VAT and payment-term steps instead pass finalOrder.TemporaryOrderInternalId.
            var finalOrderId = finalOrder.OrderInternalId.Value.ToString();

            DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () =>
            {
                // Same whole-table cleanup as the draft path, so drafts and final orders share one
                // set of printing tables and never coexist in them.
                DeleteOldPrintingData();

                // Uses an inner join to Order_tab, so a header row is written only when both the
                // TemporaryOrder row and the stored Order_tab row exist for this id.
                InitPrintingOrdersForFinalView(finalOrder);
                InitOrderVatsForFinal(finalOrder);
                InitOrderRowsForFinal(finalOrderId);
                // Partner rows come from the stored Order_tabCusInfo table rather than from the
                // in-memory partner objects used by the draft path.
                InitOrderPartnerInfoForFinal(finalOrderId);
                InitOrderTabPaymentTermForFinal(finalOrder);
                InitPrintingOrderItemComboMembersForFinalView(finalOrderId);
                // Delivery dates are read from OrderRowDeliveryDate alone, not from the temporary
                // schedule.
                InitPrintingOrderItemDeliveryDatesForFinalView(finalOrderId);
                // Discounts are taken from the final order's items in memory, as in the draft
                // path, but keyed by the stored order id.
                InitPrintingAppliedDiscountsForFinalView(finalOrder);
            });
        }

        #region Init Orders

        /// <summary>
        /// Builds the single header row for a draft. Fields with no draft equivalent are written as
        /// null: order id, order number and cancelation id. The internal type is the literal
        /// 'Order'. Type, codelists and sales team are resolved by left joins, so a missing lookup
        /// leaves that column null instead of dropping the header.
        /// </summary>
        private void InitPrintingOrdersForDraftView(string orderInternalId, CustomerActivity activity, User user)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string sql = @"
         insert into PrintingOrdersView(
            ""Order internal id"",       
            ""Order id"",    
            ""Order number"",                                     
            ""Required delivery date"",                          
            ""Delivery note"",                                    
            ""Order status"",                                                                   
            ""Order type"",
            ""Order internal type"",                                     
            ""Order type internal id"",                                           
            ""Bill to internal id"",                             
            ""Ship to internal id"",                             
            ""Payer internal id"",                               
            ""Delivery route internal id"", 
			""Order value wo VAT"", 
            ""Order value wo global discounts and VAT"",         
            ""Total order value"",                               
            ""Order total weight"",                              
            ""Order total volume"",                              
            ""Customer signature"",
            ""Customer signature Text"",                                                               
            ""Cancelation id"",                                   
            ""Order codelist 1"",                                                           
            ""Order codelist 1 internal id"",                     
            ""Order codelist 2"",                                    
            ""Order codelist 2 internal id"",                     
            ""Order codelist 3"",                                    
            ""Order codelist 3 internal id"",                     
            ""Order codelist 4"",                                    
            ""Order codelist 4 internal id"",                     
            ""Order codelist 5"",                                    
            ""Order codelist 5 internal id"",                     
            ""Order codelist 6"",                                    
            ""Order codelist 6 internal id"",                     
            ""User internal id"",
            ""Presale order route internal id"",                               
            ""Customer internal id"",
            ""Wholesaler internal id"",
            ""Appointment internal id"",
            ""Sales team"", 
            ""Sales team internal id"",
            ""Order PO number"",
            ""Order reserved text"",
            ""Order reserved number"",
            ""Order reserved decimal number"",
            ""Order note"")
       select TmpOrderHeader.OrderInternalId as ""Order internal id"",    
              null as ""Order id"",	
              null as ""Order number"",
              TmpOrderHeader.DeliveryDate as ""Required delivery date"",
              TmpOrderHeader.DeliveryRemark as ""Delivery note"",
               case                    
                 when TmpOrderHeader.OrderStatus = @orderStatusDraft then @orderStatusDraft
                 else null          
               end as ""Order status"",
               Codelist_Type.CL_TParam as ""Order type"",       	
               'Order' as ""Order internal type"",        	      	 
               cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Order type internal id"",    	
               TmpOrderHeader.BillToInternalId as ""Bill  to internal id"",
               TmpOrderHeader.ShipToInternalId as ""Ship to internal id"",
               TmpOrderHeader.PayerInternalId as ""Payer internal id"",
               Order_tab.ORD_DeliveryRoute as ""Delivery route internal id"",
               TmpOrderHeader.TotalValueWithoutVAT as ""Order value wo VAT"",
               TmpOrderHeader.TotalValueWithoutDiscountsAndVAT as ""Order value wo global discounts and VAT"",	
               TmpOrderHeader.TotalValue as ""Total order value"",  	
               TmpOrderHeader.TotalWeight as ""Order total weight"",       	
               TmpOrderHeader.TotalVolume as ""Order total volume"",
               TmpOrderHeader.CustomerSignature as ""Customer signature"",
               TmpOrderHeader.CustomerSignatureText as ""Customer signature text"",         	
               null as ""Cancelation id"",
               Codelist_CL1.CL_TParam as ""Order codelist 1"",
               cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Order codelist 1 internal id"",
               Codelist_CL2.CL_TParam as ""Order codelist 2"",
               cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Order codelist 2 internal id"",
               Codelist_CL3.CL_TParam as ""Order codelist 3"",
               cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Order codelist 3 internal id"",
               Codelist_CL4.CL_TParam as ""Order codelist 4"",
               cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Order codelist 4 internal id"",
               Codelist_CL5.CL_TParam as ""Order codelist 5"",
               cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Order codelist 5 internal id"",
               Codelist_CL6.CL_TParam as ""Order codelist 6"",
               cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Order codelist 6 internal id"",      
               @userInternalId,  
               Order_tab.ROU_ID as ""Presale order route internal id"",   	
               TmpOrderHeader.CustomerInternalId as ""Customer internal id"",    	
               TmpOrderHeader.WholesalerInternalId as ""Wholesaler internal id"",        	
               @activityInternalId,              	
               SalesTeam.ST_Name as ""Sales team"",  
               SalesTeam.ST_ID as ""Sales team internal id"",       	
               TmpOrderHeader.PONumber as ""Order PO number"",
               TmpOrderHeader.ReservedText as ""Order reserved text"",
               TmpOrderHeader.ReservedInteger as ""Order reserved number"",
               TmpOrderHeader.ReservedDecimal as ""Order reserved decimal number"",
               TmpOrderHeader.Note as ""Order note""
        from  TemporaryOrder as TmpOrderHeader
               left outer join Order_tab as Order_tab               
                 on Order_tab.ORD_TID == TmpOrderHeader.OrderInternalId
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_ID = @orderType 
                    and Codelist_Type.CL_KEY = TmpOrderHeader.OrderType 
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderCodelist1
                    and Codelist_CL1.CL_KEY = TmpOrderHeader.Codelist1                         
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderCodelist2
                    and Codelist_CL2.CL_KEY = TmpOrderHeader.Codelist2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderCodelist3
                    and Codelist_CL3.CL_KEY = TmpOrderHeader.Codelist3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderCodelist4
                    and Codelist_CL4.CL_KEY = TmpOrderHeader.Codelist4             
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderCodelist5
                    and Codelist_CL5.CL_KEY = TmpOrderHeader.Codelist5           
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderCodelist6
                    and Codelist_CL6.CL_KEY = TmpOrderHeader.Codelist6
               left outer join SalesTeam as SalesTeam   
                 on TmpOrderHeader.SalesTeamInternalId = SalesTeam.ST_ID
         where TmpOrderHeader.OrderInternalId = @OrderInternalId";

            // The parameter names must match the @names in the SQL. user is dereferenced directly,
            // so a null user throws NullReferenceException before anything is inserted. A null
            // activity passes a null id through the null-conditional operator, and the header's
            // activity column stays null.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                sql,
                 true,
                 new DbStringParameter("OrderInternalId", orderInternalId, true),
                 new DbIntParameter("userInternalId", user.UserInternalId),
                 new DbIntParameter("activityInternalId", activity?.ActivityInternalId),
                 new DbIntParameter("orderType", (int)CodelistItemId.OrderType),
                 new DbStringParameter("orderStatusDraft", OrderStatusDraft, true),
                 new DbIntParameter("orderCodelist1", (int)CodelistItemId.OrderCodelist1),
                 new DbIntParameter("orderCodelist2", (int)CodelistItemId.OrderCodelist2),
                 new DbIntParameter("orderCodelist3", (int)CodelistItemId.OrderCodelist3),
                 new DbIntParameter("orderCodelist4", (int)CodelistItemId.OrderCodelist4),
                 new DbIntParameter("orderCodelist5", (int)CodelistItemId.OrderCodelist5),
                 new DbIntParameter("orderCodelist6", (int)CodelistItemId.OrderCodelist6));
        }

        /// <summary>
        /// Builds the header row for a stored order. Over the draft version it adds status from
        /// Order_tab with a cancel override, the stored internal type and order number, the latest
        /// log date for four statuses, the cancelation id, and shipping and tracking data from
        /// Order_tabExt. The converter turns OrderStatus values into the texts stored in
        /// Order_tabLog.ORDL_Status.
        /// </summary>
        private void InitPrintingOrdersForFinalView(FinalOrder finalOrder)
        {
            var converter = new OrderStatusToDbValueConverter();
 
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string sql = @"
         insert into PrintingOrdersView(
            ""Order internal id"",        
            ""Order id"",   
            ""Order number"",                                     
            ""Required delivery date"",                          
            ""Delivery note"",                                    
            ""Order status"",                                                                   
            ""Order type"",
            ""Order internal type"",                                     
            ""Order type internal id"",                              
            ""Bill to internal id"",                             
            ""Ship to internal id"",                             
            ""Payer internal id"",     
            ""Delivery route internal id"",
            ""Order value wo VAT"",                              
            ""Order value wo global discounts and VAT"",         
            ""Total order value"",                               
            ""Order total weight"",                              
            ""Order total volume"",                              
            ""Customer signature"",
            ""Customer signature Text"",     
            ""Created at"",
            ""Accepted at"",                     
            ""Delivered at"", 
            ""Cancelled at"",                                                             
            ""Cancelation id"",                     
            ""Order codelist 1"",                                                           
            ""Order codelist 1 internal id"",                     
            ""Order codelist 2"",                                    
            ""Order codelist 2 internal id"",                     
            ""Order codelist 3"",                                    
            ""Order codelist 3 internal id"",                     
            ""Order codelist 4"",                                    
            ""Order codelist 4 internal id"",                     
            ""Order codelist 5"",                                    
            ""Order codelist 5 internal id"",                     
            ""Order codelist 6"",                                    
            ""Order codelist 6 internal id"",                     
            ""User internal id"",       
            ""Presale order route internal id"",             
            ""Customer internal id"",
            ""Wholesaler internal id"",
            ""Appointment internal id"",
            ""Sales team"",
            ""Sales team internal id"",
            ""Order PO number"",
            ""Order reserved text"",
            ""Order reserved number"",
            ""Order reserved decimal number"",
            ""Order note"",
            ""Shipping carrier"",
            ""Tracking code"",
            ""Tracking link"")
       select TmpOrderHeader.OrderInternalId as ""Order internal id"",     
              null as ""Order id"",    	
              TmpOrderHeader.OrderNumber as ""Order number"",
              TmpOrderHeader.DeliveryDate as ""Required delivery date"",
              TmpOrderHeader.DeliveryRemark as ""Delivery note"",     
               case                       
                 when Order_tab.ORD_StornoID is not null then @orderStatusCancelledText
                 else Order_tab.ORD_Status         
               end as ""Order status"", 
               Codelist_Type.CL_TParam as ""Order type"",       	  
               Order_tab.ORD_IntType as ""Order internal type"",	       	      	 
               cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Order type internal id"",  	
               TmpOrderHeader.BillToInternalId as ""Bill to internal id"",
               TmpOrderHeader.ShipToInternalId as ""Ship to internal id"",
               TmpOrderHeader.PayerInternalId as ""Payer internal id"",
               Order_tab.ORD_DeliveryRoute ""Delivery route internal id"",
               TmpOrderHeader.TotalValueWithoutVAT as ""Order value wo VAT"",
               TmpOrderHeader.TotalValueWithoutDiscountsAndVAT as ""Order value wo global discounts and VAT"",	
               TmpOrderHeader.TotalValue as ""Total order value"",  	
               TmpOrderHeader.TotalWeight as ""Order total weight"",       	
               TmpOrderHeader.TotalVolume as ""Order total volume"",
               TmpOrderHeader.CustomerSignature as ""Customer signature"", 
               TmpOrderHeader.CustomerSignatureText as ""Customer signature text"", 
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
                and Order_tabLog_Cancelled.ORDL_Status = @statusStorno
              order by Order_tabLog_Cancelled.ORDL_Date desc
            ) as ""Cancelled at"",
               Order_tab.ORD_StornoID as ""Cancelation id"",	
               Codelist_CL1.CL_TParam as ""Order codelist 1"",
               cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Order codelist 1 internal id"",
               Codelist_CL2.CL_TParam as ""Order codelist 2"",
               cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Order codelist 2 internal id"",
               Codelist_CL3.CL_TParam as ""Order codelist 3"",
               cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Order codelist 3 internal id"",
               Codelist_CL4.CL_TParam as ""Order codelist 4"",
               cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Order codelist 4 internal id"",
               Codelist_CL5.CL_TParam as ""Order codelist 5"",
               cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Order codelist 5 internal id"",
               Codelist_CL6.CL_TParam as ""Order codelist 6"",
               cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Order codelist 6 internal id"",      
               @userInternalId,      	
               Order_tab.ROU_ID ""Presale order route internal id"",              
               TmpOrderHeader.CustomerInternalId as ""Customer internal id"",    	
               TmpOrderHeader.WholesalerInternalId as ""Wholesaler internal id"",        	
               @activityInternalId,              	
               SalesTeam.ST_Name as ""Sales team"",       
               SalesTeam.ST_ID as ""Sales team internal id"",  	
               TmpOrderHeader.PONumber as ""Order PO number"",
               TmpOrderHeader.ReservedText as ""Order reserved text"",
               TmpOrderHeader.ReservedInteger as ""Order reserved number"",
               TmpOrderHeader.ReservedDecimal as ""Order reserved decimal number"",               
               TmpOrderHeader.Note as ""Order note"",
               tabExt.ORDE_ShippingCarrier as ""Shipping carrier"",
               tabExt.ORDE_TrackingCode as ""Tracking code"",
               tabExt.ORDE_TrackingLink as ""Tracking link""
        from  TemporaryOrder as TmpOrderHeader        
               join Order_tab as Order_tab               
                 on Order_tab.ORD_TID == TmpOrderHeader.OrderInternalId
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_ID = @orderType 
                    and Codelist_Type.CL_KEY = TmpOrderHeader.OrderType 
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderCodelist1
                    and Codelist_CL1.CL_KEY = TmpOrderHeader.Codelist1                         
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderCodelist2
                    and Codelist_CL2.CL_KEY = TmpOrderHeader.Codelist2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderCodelist3
                    and Codelist_CL3.CL_KEY = TmpOrderHeader.Codelist3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderCodelist4
                    and Codelist_CL4.CL_KEY = TmpOrderHeader.Codelist4             
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderCodelist5
                    and Codelist_CL5.CL_KEY = TmpOrderHeader.Codelist5           
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderCodelist6
                    and Codelist_CL6.CL_KEY = TmpOrderHeader.Codelist6
               left outer join SalesTeam as SalesTeam   
                 on TmpOrderHeader.SalesTeamInternalId = SalesTeam.ST_ID
               left outer join Order_tabExt as tabExt
                 on Order_tab.ORD_TID == tabExt.ORD_TID
         where TmpOrderHeader.OrderInternalId = @OrderInternalId";

            // Four of these status values feed the Order_tabLog subqueries. A status with no log
            // entry yields a null date for its column. Each subquery sorts dates descending, so
            // the newest matching log date is the one placed in the header.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                sql,
                true,
                new DbStringParameter("OrderInternalId", finalOrder.OrderInternalId.ToString(), true),
                new DbIntParameter("userInternalId", finalOrder.UserId),
                new DbIntParameter("activityInternalId", finalOrder.ActivityId),
                new DbIntParameter("orderType", (int)CodelistItemId.OrderType),
                new DbIntParameter("orderCodelist1", (int)CodelistItemId.OrderCodelist1),
                new DbIntParameter("orderCodelist2", (int)CodelistItemId.OrderCodelist2),
                new DbIntParameter("orderCodelist3", (int)CodelistItemId.OrderCodelist3),
                new DbIntParameter("orderCodelist4", (int)CodelistItemId.OrderCodelist4),
                new DbIntParameter("orderCodelist5", (int)CodelistItemId.OrderCodelist5),
                new DbIntParameter("orderCodelist6", (int)CodelistItemId.OrderCodelist6),
                new DbStringParameter("orderStatusCancelledText", OrderStatusCancelledText, true),
                new DbStringParameter("statusCreated", converter.Convert(OrderStatus.Created), true),
                new DbStringParameter("statusStorno", converter.Convert(OrderStatus.Cancelled), true),
                new DbStringParameter("statusAccepted", converter.Convert(OrderStatus.Accepted), true),
                new DbStringParameter("statusDelivered", converter.Convert(OrderStatus.Delivered), true));
        }

        #endregion

        #region Init Vats

        /// <summary>
        /// Copies the draft's computed VAT totals into the VAT printing table, one row per VAT
        /// level. Rate, VAT amount and assessment base come straight from the pricing objects, with
        /// no recalculation.
        /// </summary>
        private void InitOrderVatsForDraft(OrderDraft orderDraft)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string insertAsPrintingOrdersVatRatesViewStatement = @"
         insert into PrintingOrdersVatRatesView(
           ""Order internal id"", 
           ""VAT type"",    
           ""VAT rate"",
           ""Total VAT per level"",
           ""VAT assessment base""                      
         )
         Values(
           @orderInternalId,  
           @vatType, 
           @vatRate,
           @totalVat,
           @vatAssessment                      
         );";

            // A null VatTotals means no VAT rows for the draft. An empty collection has the same
            // effect through an empty loop.
            if (orderDraft.CommonPricingRepository.VatTotals != null)
            {
                // Turns each VatType into the text written to "VAT type". It is created once and
                // reused for every row.
                var converter = new VatTypesToDbValueConverter();

                // Each iteration runs its own insert with the same order key. Two totals with the
                // same VAT type therefore produce two rows; nothing merges them.
                foreach (VatTotal vatTotal in orderDraft.CommonPricingRepository.VatTotals)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                          insertAsPrintingOrdersVatRatesViewStatement,
                          true,
                          new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId, true),
                          new DbStringParameter("vatType", converter.Convert(vatTotal.VatType), true),
                          new DbDecimalParameter("vatRate", vatTotal.VatRate),
                          new DbDecimalParameter("totalVat", vatTotal.VatValue),
                          new DbDecimalParameter("vatAssessment", vatTotal.VatTotalValue));
                }
            }
        }

        /// <summary>
        /// Same VAT table as the draft path, but fed from the final order's stored VatRates. Here
        /// the assessment base and total per level are read directly from each VatRate instead of
        /// from pricing totals.
        /// </summary>
        private void InitOrderVatsForFinal(FinalOrder finalOrder)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string insertAsPrintingOrdersVatRatesViewStatement = @"
         insert into PrintingOrdersVatRatesView(
           ""Order internal id"", 
           ""VAT type"",    
           ""VAT rate"",
           ""Total VAT per level"",
           ""VAT assessment base""                      
         )
         Values(
           @orderInternalId,  
           @vatType, 
           @vatRate,
           @totalVat,
           @vatAssessment                      
         );";

            // When the collection is null, no VAT rows are written for the final order.
            VatRateCollection vatRates = finalOrder.VatRates;
            if (vatRates != null)
            {
                var converter = new VatTypesToDbValueConverter();
                // Called before iterating, whatever the collection's loaded state, so the loop
                // works over the loaded items.
                vatRates.LoadItems();

                foreach (VatRate vatRate in vatRates)
                {
                    DatabaseContext.Current.Database.ExecuteNonQuery(
                        insertAsPrintingOrdersVatRatesViewStatement,
                        true,
                        new DbStringParameter("orderInternalId", finalOrder.TemporaryOrderInternalId, true),
                        new DbStringParameter("vatType", converter.Convert(vatRate.VatType), true),
                        new DbDecimalParameter("vatRate", vatRate.PercentualVatRate),
                        new DbDecimalParameter("totalVat", vatRate.TotalVatPerLevel),
                        new DbDecimalParameter("vatAssessment", vatRate.VatAssessmentBase));
                }
            }
        }

        #endregion

        #region Init Order Rows

        /// <summary>
        /// Writes the draft's items into the item printing table. Product names come only from
        /// Product via an inner join, so an item whose product id has no Product row is left out.
        /// Confirmed, delivered, shipped and rejected quantities are written as null. The rejection
        /// reason text is resolved only when the row's reason belongs to the rejection-reason
        /// codelist.
        /// </summary>
        private void InitOrderRowsForDraft(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string sql = @"
         insert into PrintingOrdersItemsView(
           ""Order internal id"", 
           ""Order item internal id"", 
           ""Order item sequence number"",
           ""Product internal id"",
           ""Product name"",
           ""Product long name"",
           ""Ordered quantity"",
           ""Ordered UOM"",
           ""Ordered UOM weight"",
           ""Ordered UOM volume"",
           ""Eaches per ordered UOM"",
           ""Price per each"",
           ""Order item VAT rate"",
           ""Order item VAT"",
           ""Order item VAT rate 2"",
           ""Order item VAT 2"",
           ""Order item VAT rate 3"",
           ""Order item VAT 3"",
           ""Order item value wo VAT"",
           ""Order item value wo discounts and VAT"",
           ""Campaign internal id"",
           ""Campaign name"",
           ""Campaign product"",
           ""Order item type"", 
           ""Order item type internal id"",
           ""Order item codelist 1"", 
           ""Order item codelist 1 internal id"",
           ""Order item codelist 2"", 
           ""Order item codelist 2 internal id"",
           ""Order item codelist 3"", 
           ""Order item codelist 3 internal id"",
           ""Order item codelist 4"", 
           ""Order item codelist 4 internal id"",
           ""Order item codelist 5"", 
           ""Order item codelist 5 internal id"",
           ""Order item codelist 6"", 
           ""Order item codelist 6 internal id"",
           ""Order item reserved text"",
           ""Order item reserved number"",
           ""Order item reserved decimal number"",
           ""Order item note"",
           ""Confirmed quantity"",
           ""Confirmed unit"",
           ""Confirmed unit quantity"",
           ""Delivered quantity"",
           ""Delivered unit"",
           ""Delivered unit quantity"",
           ""Shipped quantity"",
           ""Shipped unit"",
           ""Shipped unit quantity"",
           ""Rejected quantity"",
           ""Rejected unit"",
           ""Rejected unit quantity"",
           ""Rejected reason"",
           ""Rejected reason internal id"",
           ""Subtotal 1"",
           ""Subtotal 2"",
           ""Subtotal 3"",
           ""Subtotal 4"",
           ""Subtotal 5""
         )
        select TmpOrderRow.OrderInternalId as ""Order internal id"",	
           TmpOrderRow.OrderItemInternalId as ""Order item internal id"",
           TmpOrderRow.SequenceNumber as ""Order item sequence number"",
           TmpOrderRow.ProductInternalId as ""Product internal id"",
           Product.PRD_Name as ""Product name"",
           Product.PRD_LongName as ""Product long name"",
           TmpOrderRow.Quantity as ""Ordered quantity"",
           TmpOrderRow.UoM as ""Ordered UOM"",
           TmpOrderRow.UoMWeight as ""Ordered UOM weight"",
           TmpOrderRow.UoMVolume as ""Ordered UOM volume"",
           TmpOrderRow.EachesPerUoM as ""Eaches per ordered UOM"",
           TmpOrderRow.PriceOfEach as ""Price per each"",
           TmpOrderRow.VATRate as ""Order item VAT rate"",
           TmpOrderRow.VATValue as ""Order item VAT"",
           TmpOrderRow.VAT2Rate as ""Order item VAT rate 2"",
           TmpOrderRow.VAT2Value as ""Order item VAT 2"",
           TmpOrderRow.VAT3Rate as ""Order item VAT rate 3"",
           TmpOrderRow.VAT3Value as ""Order item VAT 3"",
           TmpOrderRow.TotalValueWithoutVAT as ""Order item value wo VAT"",
           TmpOrderRow.TotalValueWithoutDiscountsAndVAT as ""Order item value wo discounts and VAT"",
           TmpOrderRow.CampaignInternalId as ""Campaign internal id"",
           MarkAct.MA_Name as ""Campaign name"",
           case when TmpOrderRow.CampaignItemType = 'CampaignProduct'
             then 1 
             else 0
           end as ""Campaign product"",
           Codelist_Type.CL_TParam as ""Order item type"",
           cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Order item type internal id"",	         	
           Codelist_CL1.CL_TParam as ""Order codelist 1"",
           cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Order codelist 1 internal id"",
           Codelist_CL2.CL_TParam as ""Order codelist 2"",
           cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Order codelist 2 internal id"",
           Codelist_CL3.CL_TParam as ""Order codelist 3"",
           cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Order codelist 3 internal id"",
           Codelist_CL4.CL_TParam as ""Order codelist 4"",
           cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Order codelist 4 internal id"",
           Codelist_CL5.CL_TParam as ""Order codelist 5"",
           cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Order codelist 5 internal id"",
           Codelist_CL6.CL_TParam as ""Order codelist 6"",
           cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Order codelist 6 internal id"",	
           TmpOrderRow.ReservedText as ""Order item reserved text"",
           TmpOrderRow.ReservedInteger as ""Order item reserved number"",
           TmpOrderRow.ReservedDecimal as ""Order item reserved decimal number"",
           TmpOrderRow.Note as ""Order item note"",
           null as ""Confirmed quantity"",	
           null as ""Confirmed unit"",	
           null as ""Confirmed unit quantity"",	
           null as ""Delivered quantity"",	
           null as ""Delivered unit"",	
           null as ""Delivered unit quantity"",	
           null as ""Shipped quantity"",	
           null as ""Shipped unit"",	
           null as ""Shipped unit quantity"",
           null as ""Rejected quantity"",
           null as ""Rejected unit"",
           null as ""Rejected unit quantity"",
           Codelist_Rejected.CL_TParam as  ""Rejected reason"",
           cast(Codelist_Rejected.CL_ID as varchar(5)) || '_' || cast(Codelist_Rejected.CL_KEY as varchar(5)) as ""Rejected reason internal id"",
           TmpOrderRow.Subtotal1 as ""Subtotal 1"",
           TmpOrderRow.Subtotal2 as ""Subtotal 2"",
           TmpOrderRow.Subtotal3 as ""Subtotal 3"",
           TmpOrderRow.Subtotal4 as ""Subtotal 4"",
           TmpOrderRow.Subtotal5 as ""Subtotal 5""
        from  TemporaryOrder as TmpOrderHeader        
               join TemporaryOrderItem as TmpOrderRow
                 on     TmpOrderHeader.OrderInternalId = TmpOrderRow.OrderInternalId           
                 and    (   TmpOrderRow.Quantity > 0
                         or TmpOrderRow.ReasonCodelistId = @rejectedReasonId)
               join Product as Product         
                 on Product.PRD_ID = TmpOrderRow.ProductInternalId 
               left outer join MarkAct
                 on MarkAct.MA_ID = TmpOrderRow.CampaignInternalId
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_ID = @orderRowType                            
                    and Codelist_Type.CL_KEY = TmpOrderRow.OrderItemType
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderRowCodelist1
                    and Codelist_CL1.CL_KEY = TmpOrderRow.Codelist1
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderRowCodelist2
                    and Codelist_CL2.CL_KEY = TmpOrderRow.Codelist2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderRowCodelist3
                    and Codelist_CL3.CL_KEY = TmpOrderRow.Codelist3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderRowCodelist4
                    and Codelist_CL4.CL_KEY = TmpOrderRow.Codelist4
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderRowCodelist5
                    and Codelist_CL5.CL_KEY = TmpOrderRow.Codelist5
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderRowCodelist6
                    and Codelist_CL6.CL_KEY = TmpOrderRow.Codelist6              
               left outer join Codelist as Codelist_Rejected
                 on     TmpOrderRow.ReasonCodelistId = @rejectedReasonId
                    and Codelist_Rejected.CL_ID = TmpOrderRow.ReasonCodelistId
                    and Codelist_Rejected.CL_Key = TmpOrderRow.ReasonCodelistKey
        where TmpOrderHeader.OrderInternalId = @orderInternalId";

            // rejectedReasonId serves two purposes: in the row filter, and as the guard in the
            // rejection-reason join. Each codelist id is cast from the CodelistItemId enum to
            // match Codelist.CL_ID. A codelist internal id is built as CL_ID, underscore, CL_KEY,
            // so CL_ID 12 with CL_KEY 3 gives "12_3". It is null when the join finds no codelist
            // row.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                sql,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbIntParameter("orderRowType", (int)CodelistItemId.OrderRowType),
                new DbIntParameter("rejectedReasonId", (int)CodelistItemId.OrderRowRejectionReason),
                new DbIntParameter("orderRowCodelist1", (int)CodelistItemId.OrderRowCodelist1),
                new DbIntParameter("orderRowCodelist2", (int)CodelistItemId.OrderRowCodelist2),
                new DbIntParameter("orderRowCodelist3", (int)CodelistItemId.OrderRowCodelist3),
                new DbIntParameter("orderRowCodelist4", (int)CodelistItemId.OrderRowCodelist4),
                new DbIntParameter("orderRowCodelist5", (int)CodelistItemId.OrderRowCodelist5),
                new DbIntParameter("orderRowCodelist6", (int)CodelistItemId.OrderRowCodelist6));
        }

        /// <summary>
        /// Writes items for a stored order. Product and campaign names prefer the values saved on
        /// OrderRow through COALESCE, falling back to Product and MarkAct when OrderRow has none.
        /// Products and OrderRow are left-joined, so an item is kept even without a Product or
        /// OrderRow match. Shipping and tracking data come from OrderRow.
        /// </summary>
        private void InitOrderRowsForFinal(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string sql = @"
         insert into PrintingOrdersItemsView(
           ""Order internal id"", 
           ""Order item internal id"",             
           ""Order item sequence number"",
           ""Product internal id"",
           ""Product name"",
           ""Product long name"",
           ""Ordered quantity"",
           ""Ordered UOM"",
           ""Ordered UOM weight"",
           ""Ordered UOM volume"",
           ""Eaches per ordered UOM"",
           ""Price per each"",
           ""Order item VAT rate"",
           ""Order item VAT"",
           ""Order item VAT rate 2"",
           ""Order item VAT 2"",
           ""Order item VAT rate 3"",
           ""Order item VAT 3"",
           ""Order item value wo VAT"",
           ""Order item value wo discounts and VAT"",
           ""Campaign internal id"",
           ""Campaign name"",
           ""Campaign product"",
           ""Order item type"", 
           ""Order item type internal id"",
           ""Order item codelist 1"", 
           ""Order item codelist 1 internal id"",
           ""Order item codelist 2"", 
           ""Order item codelist 2 internal id"",
           ""Order item codelist 3"", 
           ""Order item codelist 3 internal id"",
           ""Order item codelist 4"", 
           ""Order item codelist 4 internal id"",
           ""Order item codelist 5"", 
           ""Order item codelist 5 internal id"",
           ""Order item codelist 6"", 
           ""Order item codelist 6 internal id"",
           ""Order item reserved text"",
           ""Order item reserved number"",
           ""Order item reserved decimal number"",
           ""Order item note"",
           ""Confirmed quantity"",
           ""Confirmed unit"",
           ""Confirmed unit quantity"",
           ""Delivered quantity"",
           ""Delivered unit"",
           ""Delivered unit quantity"",
           ""Shipped quantity"",
           ""Shipped unit"",
           ""Shipped unit quantity"",
           ""Rejected quantity"",
           ""Rejected unit"",
           ""Rejected unit quantity"",
           ""Rejected reason"",
           ""Rejected reason internal id"",
           ""Subtotal 1"",
           ""Subtotal 2"",
           ""Subtotal 3"",
           ""Subtotal 4"",
           ""Subtotal 5"",
           ""Shipping carrier"",
           ""Tracking code"",
           ""Tracking link""
         )
        select TmpOrderRow.OrderInternalId as ""Order internal id"",	
           TmpOrderRow.OrderItemInternalId as ""Order item internal id"",
           TmpOrderRow.SequenceNumber as ""Order item sequence number"",
           TmpOrderRow.ProductInternalId as ""Product internal id"",
           COALESCE(OrderRow.ORDR_ProductName, Product.PRD_Name) as ""Product name"",
           COALESCE(OrderRow.ORDR_ProductLongName, Product.PRD_LongName) as ""Product long name"",
           TmpOrderRow.Quantity as ""Ordered quantity"",
           TmpOrderRow.UoM as ""Ordered UOM"",
           TmpOrderRow.UoMWeight as ""Ordered UOM weight"",
           TmpOrderRow.UoMVolume as ""Ordered UOM volume"",
           TmpOrderRow.EachesPerUoM as ""Eaches per ordered UOM"",
           TmpOrderRow.PriceOfEach as ""Price per each"",
           TmpOrderRow.VATRate as ""Order item VAT rate"",
           TmpOrderRow.VATValue as ""Order item VAT"",
           TmpOrderRow.VAT2Rate as ""Order item VAT rate 2"",
           TmpOrderRow.VAT2Value as ""Order item VAT 2"",
           TmpOrderRow.VAT3Rate as ""Order item VAT rate 3"",
           TmpOrderRow.VAT3Value as ""Order item VAT 3"",
           TmpOrderRow.TotalValueWithoutVAT as ""Order item value wo VAT"",
           TmpOrderRow.TotalValueWithoutDiscountsAndVAT as ""Order item value wo discounts and VAT"",
           TmpOrderRow.CampaignInternalId as ""Campaign internal id"",
           COALESCE(OrderRow.ORDR_MarkActName, MarkAct.MA_Name) as ""Campaign name"",
           case when TmpOrderRow.CampaignItemType = 'CampaignProduct'
             then 1 
             else 0
           end as ""Campaign product"",
           Codelist_Type.CL_TParam as ""Order item type"",
           cast(Codelist_Type.CL_ID as varchar(5)) || '_' || cast(Codelist_Type.CL_KEY as varchar(5)) as ""Order item type internal id"",	         	
           Codelist_CL1.CL_TParam as ""Order codelist 1"",
           cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Order codelist 1 internal id"",
           Codelist_CL2.CL_TParam as ""Order codelist 2"",
           cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Order codelist 2 internal id"",
           Codelist_CL3.CL_TParam as ""Order codelist 3"",
           cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Order codelist 3 internal id"",
           Codelist_CL4.CL_TParam as ""Order codelist 4"",
           cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Order codelist 4 internal id"",
           Codelist_CL5.CL_TParam as ""Order codelist 5"",
           cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Order codelist 5 internal id"",
           Codelist_CL6.CL_TParam as ""Order codelist 6"",
           cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Order codelist 6 internal id"",	
           TmpOrderRow.ReservedText as ""Order item reserved text"",
           TmpOrderRow.ReservedInteger as ""Order item reserved number"",
           TmpOrderRow.ReservedDecimal as ""Order item reserved decimal number"",
           TmpOrderRow.Note as ""Order item note"",
           OrderRowQty_Confirmed.ORDRQ_Qty as ""Confirmed quantity"",	
           OrderRowQty_Confirmed.ORDRQ_Unit as ""Confirmed unit"",	
           OrderRowQty_Confirmed.ORDRQ_UnitQty as ""Confirmed unit quantity"",	
           OrderRowQty_Delivered.ORDRQ_Qty as ""Delivered quantity"",	
           OrderRowQty_Delivered.ORDRQ_Unit as ""Delivered unit"",	
           OrderRowQty_Delivered.ORDRQ_UnitQty as ""Delivered unit quantity"",
           OrderRowQty_Shipped.ORDRQ_Qty as ""Shipped quantity"",	
           OrderRowQty_Shipped.ORDRQ_Unit as ""Shipped unit"",	
           OrderRowQty_Shipped.ORDRQ_UnitQty as ""Shipped unit quantity"",
           OrderRowQty_Rejected.ORDRQ_Qty as ""Rejected quantity"",	
           OrderRowQty_Rejected.ORDRQ_Unit as ""Rejected unit"",	
           OrderRowQty_Rejected.ORDRQ_UnitQty as ""Rejected unit quantity"",
           Codelist_Rejected.CL_TParam as  ""Rejected reason"",
           cast(Codelist_Rejected.CL_ID as varchar(5)) || '_' || cast(Codelist_Rejected.CL_KEY as varchar(5)) as ""Rejected reason internal id"",
           TmpOrderRow.Subtotal1 as ""Subtotal 1"",
           TmpOrderRow.Subtotal2 as ""Subtotal 2"",
           TmpOrderRow.Subtotal3 as ""Subtotal 3"",
           TmpOrderRow.Subtotal4 as ""Subtotal 4"",
           TmpOrderRow.Subtotal5 as ""Subtotal 5"",
           OrderRow.ORDR_ShippingCarrier as ""Shipping carrier"",
           OrderRow.ORDR_TrackingCode as ""Tracking code"",
           OrderRow.ORDR_TrackingLink as ""Tracking link""
        from  TemporaryOrder as TmpOrderHeader        
               join TemporaryOrderItem as TmpOrderRow
                 on     TmpOrderHeader.OrderInternalId = TmpOrderRow.OrderInternalId        
                 and    (   TmpOrderRow.Quantity > 0
                         or TmpOrderRow.ReasonCodelistId = @rejectedReasonId)
               left join OrderRow as OrderRow         
                 on    OrderRow.ORD_TID = TmpOrderRow.OrderInternalId
                  and  OrderRow.ORDR_ID = TmpOrderRow.OrderItemInternalId       
               left join Product as Product         
                 on Product.PRD_ID = TmpOrderRow.ProductInternalId 
               left outer join MarkAct
                 on MarkAct.MA_ID = TmpOrderRow.CampaignInternalId
               left outer join Codelist as Codelist_Type
                 on     Codelist_Type.CL_ID = @orderRowType                            
                    and Codelist_Type.CL_KEY = TmpOrderRow.OrderItemType
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @orderRowCodelist1
                    and Codelist_CL1.CL_KEY = TmpOrderRow.Codelist1
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @orderRowCodelist2
                    and Codelist_CL2.CL_KEY = TmpOrderRow.Codelist2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @orderRowCodelist3
                    and Codelist_CL3.CL_KEY = TmpOrderRow.Codelist3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @orderRowCodelist4
                    and Codelist_CL4.CL_KEY = TmpOrderRow.Codelist4
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @orderRowCodelist5
                    and Codelist_CL5.CL_KEY = TmpOrderRow.Codelist5
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @orderRowCodelist6
                    and Codelist_CL6.CL_KEY = TmpOrderRow.Codelist6   
               left outer join OrderRowQty as OrderRowQty_Confirmed
                 on     TmpOrderRow.OrderInternalId = OrderRowQty_Confirmed.ORD_TID
                    and TmpOrderRow.OrderItemInternalId = OrderRowQty_Confirmed.ORDR_ID
                    and OrderRowQty_Confirmed.ORDRQ_ID = 1                                                  
               left outer join OrderRowQty as OrderRowQty_Delivered
                 on     TmpOrderRow.OrderInternalId = OrderRowQty_Delivered.ORD_TID
                    and TmpOrderRow.OrderItemInternalId = OrderRowQty_Delivered.ORDR_ID
                    and OrderRowQty_Delivered.ORDRQ_ID = 2                 
               left outer join OrderRowQty as OrderRowQty_Shipped
                 on     TmpOrderRow.OrderInternalId = OrderRowQty_Shipped.ORD_TID
                    and TmpOrderRow.OrderItemInternalId = OrderRowQty_Shipped.ORDR_ID
                    and OrderRowQty_Shipped.ORDRQ_ID = 4
               left outer join OrderRowQty as OrderRowQty_Rejected
                 on     TmpOrderRow.OrderInternalId = OrderRowQty_Rejected.ORD_TID
                    and TmpOrderRow.OrderItemInternalId = OrderRowQty_Rejected.ORDR_ID
                    and OrderRowQty_Rejected.ORDRQ_ID = 5
               left outer join Codelist as Codelist_Rejected
                 on     OrderRowQty_Rejected.CL_ID_Reason = Codelist_Rejected.CL_ID
                    and OrderRowQty_Rejected.CL_Key_Reason = Codelist_Rejected.CL_Key                      
        where TmpOrderHeader.OrderInternalId = @orderInternalId";

            // The row filter keeps items with quantity above zero, or zero-quantity items whose
            // reason belongs to the rejection codelist. For example, a row with Quantity 0 and no
            // reason is skipped, while a rejected row with Quantity 0 is printed. Unlike the
            // draft, the rejected-reason text here comes from the OrderRowQty row joined as
            // rejected, not from the temporary row.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                sql,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbIntParameter("orderRowType", (int)CodelistItemId.OrderRowType),
                new DbIntParameter("rejectedReasonId", (int)CodelistItemId.OrderRowRejectionReason),
                new DbIntParameter("orderRowCodelist1", (int)CodelistItemId.OrderRowCodelist1),
                new DbIntParameter("orderRowCodelist2", (int)CodelistItemId.OrderRowCodelist2),
                new DbIntParameter("orderRowCodelist3", (int)CodelistItemId.OrderRowCodelist3),
                new DbIntParameter("orderRowCodelist4", (int)CodelistItemId.OrderRowCodelist4),
                new DbIntParameter("orderRowCodelist5", (int)CodelistItemId.OrderRowCodelist5),
                new DbIntParameter("orderRowCodelist6", (int)CodelistItemId.OrderRowCodelist6));
        }

        #endregion

        #region Init Order Partner Info

        /// <summary>
        /// Inserts one partner row from an in-memory customer object under the given function text.
        /// Every address part is passed as a string parameter. The caller decides which partners
        /// exist, so this method never checks for duplicates or null customerInfo; a null
        /// customerInfo would throw NullReferenceException when its Name is read.
        /// </summary>
        private void InitOrderPartnerInfoForDraft(
            string temporaryOrderInternalId, 
            string type, 
            ICustomerInfo customerInfo)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            var insertAsPrintingOrderPartnerInfoForDraftViewStatement = @"
         insert into PrintingOrderPartnerInfoView(
            ""Order internal id"",
            ""Partner function"",
            ""Partner name"",
            ""Partner name 2"",
            ""Partner name 3"",
            ""Partner name 4"",
            ""Partner address 1"",
            ""Partner address 2"",
            ""Partner city"",
            ""Partner zip code"",
            ""Partner district"",
            ""Partner country"",
            ""Partner state""
         )
         Values(
            @orderInternalId, 
            @partnerFunction,
            @partnerName,
            @partnerName2,
            @partnerName3,
            @partnerName4,
            @partnerAddress1,
            @partnerAddress2,
            @partnerCity,
            @partnerZipCode,
            @partnerDistrict,
            @partnerCountry,
            @partnerState
         );";

            // Each insert creates exactly one row, so the draft gets between zero and five partner
            // rows depending on which partners are set.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                  insertAsPrintingOrderPartnerInfoForDraftViewStatement,
                  true,
                  new DbStringParameter("orderInternalId", temporaryOrderInternalId, true),
                  new DbStringParameter("partnerFunction", type, true),
                  new DbStringParameter("partnerName", customerInfo.Name, true),
                  new DbStringParameter("partnerName2", customerInfo.Name2, true),
                  new DbStringParameter("partnerName3", customerInfo.Name3, true),
                  new DbStringParameter("partnerName4", customerInfo.Name4, true),
                  new DbStringParameter("partnerAddress1", customerInfo.Address1, true),
                  new DbStringParameter("partnerAddress2", customerInfo.Address2, true),
                  new DbStringParameter("partnerCity", customerInfo.City, true),
                  new DbStringParameter("partnerZipCode", customerInfo.Zip, true),
                  new DbStringParameter("partnerDistrict", customerInfo.District, true),
                  new DbStringParameter("partnerCountry", customerInfo.Country, true),
                  new DbStringParameter("partnerState", customerInfo.State, true));
        }

        /// <summary>
        /// Copies the stored partner snapshot of a final order from Order_tabCusInfo. ORDCI_ID
        /// values 1 to 5 become the same function texts the draft path uses. Any other ORDCI_ID
        /// produces a null "Partner function" but the row is still inserted. Only orders whose
        /// Order_tab.ORD_INTTYPE is 'Order' contribute rows.
        /// </summary>
        private void InitOrderPartnerInfoForFinal(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string insertAsPrintingOrderPartnerInfoForFinalViewStatement = @"
         insert into PrintingOrderPartnerInfoView(
            ""Order internal id"",
            ""Partner function"",
            ""Partner name"",
            ""Partner name 2"",
            ""Partner name 3"",
            ""Partner name 4"",
            ""Partner address 1"",
            ""Partner address 2"",
            ""Partner city"",
            ""Partner zip code"",
            ""Partner district"",
            ""Partner country"",
            ""Partner state""
         )
         select Order_tabCusInfo.ORD_TID as ""Order internal id"",
            case 
              when Order_tabCusInfo.ORDCI_ID = 1 then @partnerFunctionCustomerText 
              when Order_tabCusInfo.ORDCI_ID = 2 then @partnerFunctionDistributorText 
              when Order_tabCusInfo.ORDCI_ID = 3 then @partnerFunctionBillToText 
              when Order_tabCusInfo.ORDCI_ID = 4 then @partnerFunctionShipToText 
              when Order_tabCusInfo.ORDCI_ID = 5 then @partnerFunctionPayerText                 
             end as ""Partner function"",
            Order_tabCusInfo.ORDCI_Name1 as ""Partner name"",
            Order_tabCusInfo.ORDCI_Name2 as ""Partner name 2"",
            Order_tabCusInfo.ORDCI_Name3 as ""Partner name 3"",
            Order_tabCusInfo.ORDCI_Name4 as ""Partner name 4"",
            Order_tabCusInfo.ORDCI_Addr1 as ""Partner address 1"",
            Order_tabCusInfo.ORDCI_Addr2 as ""Partner address 2"",
            Order_tabCusInfo.ORDCI_City as ""Partner city"",
            Order_tabCusInfo.ORDCI_ZIP as ""Partner zip code"",
            Order_tabCusInfo.ORDCI_District as ""Partner district"",
            Order_tabCusInfo.ORDCI_Country as ""Partner country"",
            Order_tabCusInfo.ORDCI_State as ""Partner state""                  
        from   Order_tab as Order_tab
          join Order_tabCusInfo as Order_tabCusInfo
            on    Order_tab.ORD_TID = Order_tabCusInfo.ORD_TID
        where Order_tab.ORD_INTTYPE in ('Order')
          and Order_tab.ORD_TID = @orderInternalId ;";

            // The function texts are passed as parameters instead of being inlined in the SQL. The
            // constants at the top of the class therefore stay the single source for both draft
            // and final partner labels.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                insertAsPrintingOrderPartnerInfoForFinalViewStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true),
                new DbStringParameter("partnerFunctionCustomerText", PartnerFunctionCustomerText, true),
                new DbStringParameter("partnerFunctionDistributorText", PartnerFunctionDistributorText, true),
                new DbStringParameter("partnerFunctionBillToText", PartnerFunctionBillToText, true),
                new DbStringParameter("partnerFunctionShipToText", PartnerFunctionShipToText, true),
                new DbStringParameter("partnerFunctionPayerText", PartnerFunctionPayerText, true));
         }

        #endregion

        #region Init Order Tab Payment Term

        /// <summary>
        /// Writes at most one payment-term row for a draft, keyed as "Document internal id" by the
        /// temporary order id. The due value and reserved fields are copied as they are, and the
        /// two flags go through DbBoolParamter.
        /// </summary>
        private void InitOrderTabPaymentTermForDraft(OrderDraft orderDraft)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string insertAsPrintingOrderTabPaymentTermViewStatement = @"
         insert into PrintingOrderTabPaymentTermView(
           ""Document internal id"", 
           ""Payment term id"",    
           ""Payment term description"",
           ""Payment term due"",
           ""Payment term EOM"", 
           ""Payment term generate receivable"",    
           ""Payment term reserved text"",
           ""Payment term reserved number"",
           ""Payment term reserved decimal number""                      
         )
         Values(
           @orderInternalId,  
           @paymentTermId, 
           @paymentTermDescription,
           @paymentTermDue,
           @paymentTermEom, 
           @paymentTermGenRec,
           @paymentTermText,
           @paymentTermNum,
           @paymentTermDecNum
         );";

            // A draft without a payment term simply gets no row in this table.
            PaymentTerm paymentTerm = orderDraft.PaymentTerm;
            if (paymentTerm != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                       insertAsPrintingOrderTabPaymentTermViewStatement,
                       true,
                       new DbStringParameter("orderInternalId", orderDraft.TemporaryOrderInternalId, true),
                       new DbIntParameter("paymentTermId", paymentTerm.PaymentTermInternalId),
                       new DbStringParameter("paymentTermDescription", paymentTerm.Description, true),
                       new DbIntParameter("paymentTermDue", paymentTerm.Due),
                       new DbBoolParamter("paymentTermEom", paymentTerm.Eom),
                       new DbBoolParamter("paymentTermGenRec", paymentTerm.GenerateReceivable),
                       new DbStringParameter("paymentTermText", paymentTerm.TextField, true),
                       new DbIntParameter("paymentTermNum", paymentTerm.IntegerField),
                       new DbDecimalParameter("paymentTermDecNum", paymentTerm.DecimalField));
            }
        }

        /// <summary>
        /// Same single-row payment-term insert as the draft version, but for the final order's
        /// payment term. It uses the final order's TemporaryOrderInternalId as the key.
        /// </summary>
        private void InitOrderTabPaymentTermForFinal(FinalOrder finalOrder)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string insertAsPrintingOrderTabPaymentTermViewStatement = @"
         insert into PrintingOrderTabPaymentTermView(
           ""Document internal id"", 
           ""Payment term id"",    
           ""Payment term description"",
           ""Payment term due"",
           ""Payment term EOM"", 
           ""Payment term generate receivable"",    
           ""Payment term reserved text"",
           ""Payment term reserved number"",
           ""Payment term reserved decimal number""                      
         )
         Values(
           @orderInternalId,  
           @paymentTermId, 
           @paymentTermDescription,
           @paymentTermDue,
           @paymentTermEom, 
           @paymentTermGenRec,
           @paymentTermText,
           @paymentTermNum,
           @paymentTermDecNum
         );";

            // No payment term on the final order means no payment-term row.
            PaymentTerm paymentTerm = finalOrder.PaymentTerm;
            if (paymentTerm != null)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(
                       insertAsPrintingOrderTabPaymentTermViewStatement,
                       true,
                       new DbStringParameter("orderInternalId", finalOrder.TemporaryOrderInternalId, true),
                       new DbIntParameter("paymentTermId", paymentTerm.PaymentTermInternalId),
                       new DbStringParameter("paymentTermDescription", paymentTerm.Description, true),
                       new DbIntParameter("paymentTermDue", paymentTerm.Due),
                       new DbBoolParamter("paymentTermEom", paymentTerm.Eom),
                       new DbBoolParamter("paymentTermGenRec", paymentTerm.GenerateReceivable),
                       new DbStringParameter("paymentTermText", paymentTerm.TextField, true),
                       new DbIntParameter("paymentTermNum", paymentTerm.IntegerField),
                       new DbDecimalParameter("paymentTermDecNum", paymentTerm.DecimalField));
            }
        }

        #endregion

        #region Init Order Item Combo Members

        /// <summary>
        /// Copies the draft's combo members into their printing table. Only members with quantity
        /// above zero are kept. An inner join to Product also drops members whose product id has no
        /// Product row. UnitsInCombo is written as "Eaches per ordered UOM" for each member.
        /// </summary>
        private void InitPrintingOrderItemComboMembersForDraftView(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string initPrintingOrderItemComboMembersForDraftViewStatement = @"
         insert into PrintingOrderItemComboMembersView(
           ""Order internal id"", 
           ""Order item internal id"", 
           ""Order item combo member internal id"",
           ""Product internal id"",
           ""Product name"",
           ""Product long name"",
           ""Ordered quantity"",
           ""Ordered UOM"",
           ""Eaches per ordered UOM"",
           ""Price per each"",
           ""Order item combo member VAT rate"",
           ""Order item combo member VAT"",
           ""Order item combo member VAT rate 2"",
           ""Order item combo member VAT 2"",
           ""Order item combo member VAT rate 3"",
           ""Order item combo member VAT 3"",
           ""Order item combo member value wo VAT"",
           ""Order item combo member value wo discounts and VAT""
         )
        select TmpOrderRow.OrderInternalId as ""Order internal id"",	
           TmpOrderRow.OrderItemInternalId as ""Order item internal id"",
           TmpOrderRow.OrderItemComboMemberInternalId as ""Order item combo member internal id"",
           TmpOrderRow.ProductInternalId as ""Product internal id"",
           Product.PRD_Name as ""Product name"",
           Product.PRD_LongName as ""Product long name"",
           TmpOrderRow.Quantity as ""Ordered quantity"",
           TmpOrderRow.UoM as ""Ordered UOM"",
           TmpOrderRow.UnitsInCombo as ""Eaches per ordered UOM"",
           TmpOrderRow.PriceOfEach as ""Price per each"",
           TmpOrderRow.VATRate as ""Order item combo member VAT rate"",
           TmpOrderRow.VATValue as ""Order item combo member VAT"",
           TmpOrderRow.VAT2Rate as ""Order item combo member VAT rate 2"",
           TmpOrderRow.VAT2Value as ""Order item combo member VAT 2"",
           TmpOrderRow.VAT3Rate as ""Order item combo member VAT rate 3"",
           TmpOrderRow.VAT3Value as ""Order item combo member VAT 3"",
           TmpOrderRow.TotalValueWithoutVAT as ""Order item combo member value wo VAT"",
           TmpOrderRow.TotalValueWithoutDiscountsAndVAT as ""Order item combo member value wo discounts and VAT""
        from  TemporaryOrder as TmpOrderHeader        
               join TemporaryOrderItemComboMember as TmpOrderRow
                 on     TmpOrderHeader.OrderInternalId = TmpOrderRow.OrderInternalId
                 and    TmpOrderRow.Quantity > 0
               join Product as Product         
                 on Product.PRD_ID = TmpOrderRow.ProductInternalId
        where TmpOrderHeader.OrderInternalId = @orderInternalId";

        // Only the order id is needed; every other value comes from TemporaryOrderItemComboMember
        // and Product.
        DatabaseContext.Current.Database.ExecuteNonQuery(
                initPrintingOrderItemComboMembersForDraftViewStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Final counterpart of the combo-member copy. It left-joins the stored OrderRowComboMember
        /// on order, item and member ids so saved product names win over current Product names
        /// through COALESCE. Product is also a left join here, so a member is kept even when
        /// neither name source matches.
        /// </summary>
        private void InitPrintingOrderItemComboMembersForFinalView(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            var initPrintingOrderItemComboMembersForFinalViewStatement = @"
         insert into PrintingOrderItemComboMembersView(
           ""Order internal id"", 
           ""Order item internal id"", 
           ""Order item combo member internal id"",
           ""Product internal id"",
           ""Product name"",
           ""Product long name"",
           ""Ordered quantity"",
           ""Ordered UOM"",
           ""Eaches per ordered UOM"",
           ""Price per each"",
           ""Order item combo member VAT rate"",
           ""Order item combo member VAT"",
           ""Order item combo member VAT rate 2"",
           ""Order item combo member VAT 2"",
           ""Order item combo member VAT rate 3"",
           ""Order item combo member VAT 3"",
           ""Order item combo member value wo VAT"",
           ""Order item combo member value wo discounts and VAT""
         )
        select TmpOrderRow.OrderInternalId as ""Order internal id"",	
           TmpOrderRow.OrderItemInternalId as ""Order item internal id"",
           TmpOrderRow.OrderItemComboMemberInternalId as ""Order item combo member internal id"",
           TmpOrderRow.ProductInternalId as ""Product internal id"",
           COALESCE(OrderRow.ORCM_ProductName, Product.PRD_Name) as ""Product name"",
           COALESCE(OrderRow.ORCM_ProductLongName, Product.PRD_LongName) as ""Product long name"",
           TmpOrderRow.Quantity as ""Ordered quantity"",
           TmpOrderRow.UoM as ""Ordered UOM"",
           TmpOrderRow.UnitsInCombo as ""Eaches per ordered UOM"",
           TmpOrderRow.PriceOfEach as ""Price per each"",
           TmpOrderRow.VATRate as ""Order item combo member VAT rate"",
           TmpOrderRow.VATValue as ""Order item combo member VAT"",
           TmpOrderRow.VAT2Rate as ""Order item combo member VAT rate 2"",
           TmpOrderRow.VAT2Value as ""Order item combo member VAT 2"",
           TmpOrderRow.VAT3Rate as ""Order item combo member VAT rate 3"",
           TmpOrderRow.VAT3Value as ""Order item combo member VAT 3"",
           TmpOrderRow.TotalValueWithoutVAT as ""Order item combo member value wo VAT"",
           TmpOrderRow.TotalValueWithoutDiscountsAndVAT as ""Order item combo member value wo discounts and VAT""
        from  TemporaryOrder as TmpOrderHeader        
               join TemporaryOrderItemComboMember as TmpOrderRow
                 on     TmpOrderHeader.OrderInternalId = TmpOrderRow.OrderInternalId
                 and    TmpOrderRow.Quantity > 0
               left join OrderRowComboMember as OrderRow         
                 on    OrderRow.ORD_TID = TmpOrderRow.OrderInternalId
                  and  OrderRow.ORDR_ID = TmpOrderRow.OrderItemInternalId
                  and  OrderRow.ORCM_ID = TmpOrderRow.OrderItemComboMemberInternalId
               left join Product as Product         
                 on Product.PRD_ID = TmpOrderRow.ProductInternalId
        where TmpOrderHeader.OrderInternalId = @orderInternalId";

            // Members with zero quantity are still excluded, as on the draft path.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                initPrintingOrderItemComboMembersForFinalViewStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        #endregion

        #region Init Order Item Delivery Dates

        /// <summary>
        /// Copies the draft's delivery schedule: one row per TemporaryOrderItemDeliverySchedule
        /// entry whose item has quantity above zero. An item split into three delivery dates yields
        /// three rows with the same order and item ids.
        /// </summary>
        private void InitPrintingOrderItemDeliveryDatesForDraftView(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string initPrintingOrderItemDeliveryDatesForDraftViewStatement = @"
         insert into PrintingOrderItemDeliveryDatesView(
           ""Order internal id"", 
           ""Order item internal id"",    
           ""Delivery date"",
           ""Quantity""                    
         )
         select TmpOrderRow.OrderInternalId as ""Order internal id"",	
                TmpOrderRow.OrderItemInternalId as ""Order item internal id"",
                TmpOrderItemDeliverySchedule.DeliveryDate as ""Delivery date"",
                TmpOrderItemDeliverySchedule.Quantity as ""Quantity""
         from   TemporaryOrderItem as TmpOrderRow
                 join TemporaryOrderItemDeliverySchedule as TmpOrderItemDeliverySchedule         
                   on TmpOrderRow.OrderInternalId = TmpOrderItemDeliverySchedule.OrderInternalId
                  and TmpOrderRow.OrderItemInternalId = TmpOrderItemDeliverySchedule.OrderItemInternalId 
         where  TmpOrderRow.OrderInternalId = @orderInternalId
           and  TmpOrderRow.Quantity > 0";

            // The filter is on the item's total quantity, not on the scheduled quantity, so a zero
            // scheduled quantity under a non-zero item is still printed.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                initPrintingOrderItemDeliveryDatesForDraftViewStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        /// <summary>
        /// Final delivery dates come straight from OrderRowDeliveryDate for the order id. There is
        /// no quantity filter and no link to the temporary item rows, so every stored date for the
        /// order is printed.
        /// </summary>
        private void InitPrintingOrderItemDeliveryDatesForFinalView(string orderInternalId)
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string initPrintingOrderItemDeliveryDatesForDraftViewStatement = @"
         insert into PrintingOrderItemDeliveryDatesView(
           ""Order internal id"", 
           ""Order item internal id"",    
           ""Delivery date"",
           ""Quantity""                    
         )
         select OrderRowDeliveryDate.ORD_TID as ""Order internal id"",	
                OrderRowDeliveryDate.ORDR_ID as ""Order item internal id"",
                OrderRowDeliveryDate.ORDRDD_DeliveryDate as ""Delivery date"",
                OrderRowDeliveryDate.ORDRDD_Qty as ""Quantity""
         from   OrderRowDeliveryDate as OrderRowDeliveryDate     
         where  OrderRowDeliveryDate.ORD_TID = @orderInternalId";

            // The parameter name matches @orderInternalId in the statement above.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                initPrintingOrderItemDeliveryDatesForDraftViewStatement,
                true,
                new DbStringParameter("orderInternalId", orderInternalId, true));
        }

        #endregion

        #region Init Applied Discounts

        /// <summary>
        /// Empties every printing table without a where clause, so rows of any order, not just the
        /// current one, are removed. A new printing table fed by the Save methods must also be
        /// cleared here, or its rows would pile up across prints.
        /// </summary>
        private void DeleteOldPrintingData()
        {
            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrdersViewStatement = @"
         delete from PrintingOrdersView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrdersItemsViewStatement = @"
         delete from PrintingOrdersItemsView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrdersVatRatesViewStatement = @"
         delete from PrintingOrdersVatRatesView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrderPartnerInfoViewStatement = @"
         delete from PrintingOrderPartnerInfoView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrderTabPaymentTermViewStatement = @"
         delete from PrintingOrderTabPaymentTermView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrderItemComboMembersViewStatement = @"
         delete from PrintingOrderItemComboMembersView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string deletePrintingOrderItemDeliveryDatesViewStatement = @"
         delete from PrintingOrderItemDeliveryDatesView";

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            // CAUTION! You should add this statement here as new views will be added!
            const string deletePrintingAppliedDiscountsViewStatement = @"
         delete from PrintingAppliedDiscountsView";

            // Each delete is a separate statement. Because Save calls this inside its transaction,
            // the cleanup belongs to the same transaction as the following inserts.
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrdersVatRatesViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrdersItemsViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrdersViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrderPartnerInfoViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrderTabPaymentTermViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrderItemComboMembersViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingOrderItemDeliveryDatesViewStatement, false);
            DatabaseContext.Current.Database.ExecuteNonQuery(deletePrintingAppliedDiscountsViewStatement, false);
        }

        /// <summary>
        /// Walks every item of the final order and writes its applied discounts with the stored
        /// order id as the document key. Items are loaded only if not yet loaded, while each item's
        /// discount collection is loaded on every call.
        /// </summary>
        private void InitPrintingAppliedDiscountsForFinalView(FinalOrder finalOrder)
        {
            // The order key is rebuilt from OrderInternalId.Value for every discount inside the
            // loop below. It gives the same text as the key Save computes for the SQL steps.
            ReadOnlyOrderItemCollection orderItems = finalOrder.OrderItems;
            if (!orderItems.IsLoaded)
            {
                orderItems.LoadItems();
            }

            foreach (var orderItem in orderItems)
            {
                AppliedDiscountCollection appliedDiscounts = orderItem.AppliedDiscounts;
                // Called for every item before filtering, so discounts are read from the loaded
                // collection.
                appliedDiscounts.LoadItems();

                // The sequence restarts at 1 for each order item. It counts only the discounts
                // passed to the insert, giving 1, 2, 3 within one item with no gaps.
                int seqNo = 1;
                // Discounts applied to combo members are skipped and do not consume a sequence
                // number. For example, discounts [combo, A, B] on one item give A=1 and B=2.
                foreach (AppliedDiscount appliedDiscount in appliedDiscounts.Where(x => x.IsAppliedToComboMember == false))
                {
                    FillPrintingAppliedDiscountsView(
                        appliedDiscount,
                        seqNo,
                        finalOrder.OrderInternalId.Value.ToString(),
                        orderItem.OrderItemInternalId);
                    seqNo++;
                }
            }
        }

        /// <summary>
        /// Draft counterpart of the discount walk, with identical filtering and numbering. Rows are
        /// keyed by the temporary order id so they line up with the draft's header and item rows.
        /// </summary>
        private void InitPrintingAppliedDiscountsView(OrderDraft orderDraft)
        {
            // The draft's items are editable objects, so discounts reflect the current unsaved
            // state of the draft.
            EditableOrderItemCollection orderItems = orderDraft.OrderItems;
            if (!orderItems.IsLoaded)
            {
                orderItems.LoadItems();
            }

            foreach (var orderItem in orderItems)
            {
                AppliedDiscountCollection appliedDiscounts = orderItem.AppliedDiscounts;
                appliedDiscounts.LoadItems();

                // Numbering is per item, the same as the final path, so "Discount sequence id" is
                // unique only together with the item id.
                int seqNo = 1;
                foreach (AppliedDiscount appliedDiscount in appliedDiscounts.Where(x => x.IsAppliedToComboMember == false))
                {
                    FillPrintingAppliedDiscountsView(
                        appliedDiscount,
                        seqNo,
                        orderDraft.TemporaryOrderInternalId,
                        orderItem.OrderItemInternalId);
                    seqNo++;
                }
            }
        }

        /// <summary>
        /// Turns one applied discount into one printing row. The discount's Type picks the concrete
        /// class to read the value from and the value-type text. The amount is read before the
        /// insert, whose SQL is shared by both callers.
        /// </summary>
        private void FillPrintingAppliedDiscountsView(
            AppliedDiscount appliedDiscount,
            int seqNo,
            string temporaryOrderInternalId,
            int orderRowInternalId)
        {
            // Both amounts start at zero, so any type not handled by the switch is still written,
            // with zero value and zero calculated discount.
            decimal discountValue = 0;
            decimal calculatedDiscount = 0;

            // Every discount is labelled either manual or automatic, based only on IsManual.
            string discountType = appliedDiscount.IsManual
                ? ManualAppliedDiscountType
                : AutomaticAppliedDiscountType;

            // Stays null for a type the switch does not cover, so the "Discount value type" column
            // is null for that discount.
            string valueType = null;

            // Each case casts to the concrete applied-discount class. If an object's Type does not
            // match its runtime class, the cast throws InvalidCastException and the whole Save
            // fails.
            switch (appliedDiscount.Type)
            {
                // For a percentage discount only the percentage is printed; the calculated
                // discount stays 0.
                case DiscountType.PercentageDiscount:
                    discountValue = ((AppliedPercentageDiscount)appliedDiscount).PercentageDiscount;
                    valueType = PercentageAppliedDiscountValueType;
                    break;

                // A special price prints both the set price and the price recalculated for the
                // ordered unit of measure, under the absolute value type.
                case DiscountType.SpecialPrice:
                    discountValue = ((AppliedSpecialPrice)appliedDiscount).SpecialPrice;
                    calculatedDiscount = ((AppliedSpecialPrice)appliedDiscount).CalculatedSpecialPriceForOrderedUOM;
                    valueType = AbsoluteAppliedDiscountValueType;
                    break;

                // A value discount prints both the set amount and the amount recalculated for the
                // ordered unit of measure, under the relative value type.
                case DiscountType.ValueDiscount:
                    discountValue = ((AppliedValueDiscount)appliedDiscount).ValueDiscount;
                    calculatedDiscount = ((AppliedValueDiscount)appliedDiscount).CalculatedValueDiscountForOrderedUOM;
                    valueType = RelativeAppliedDiscountValueType;
                    break;
            }

            // Attention! If you'll try to rename the columns don't forget to sync the places where this view is declared!
            const string insertAsPrintingAppliedDiscountsViewStatement = @"
         insert into PrintingAppliedDiscountsView(
           ""Document internal id"",
           ""Document item internal id"",
           ""Discount sequence id"",
           ""Discount type"",
           ""Discount internal id"",
           ""Discount description"",
           ""Discount value type"",
           ""Discount value"",
           ""Calculated discount""               
         )
         Values(
           @orderInternalId,  
           @orderItemInternalId, 
           @discountSeqNo,
           @discountType,
           @discountInternalId, 
           @discountDescription,
           @discountValueType,
           @discountValue,
           @discountCalculatedValue
         );";

            // The seqNo and the item id passed in form the per-item position of this row.
            // AppliedDiscountInternalId and Description are copied from the discount itself.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                  insertAsPrintingAppliedDiscountsViewStatement,
                  true,
                  new DbStringParameter("orderInternalId", temporaryOrderInternalId, true),
                  new DbIntParameter("orderItemInternalId", orderRowInternalId),
                  new DbIntParameter("discountSeqNo", seqNo),
                  new DbStringParameter("discountType", discountType, true),
                  new DbIntParameter("discountInternalId", appliedDiscount.AppliedDiscountInternalId),
                  new DbStringParameter("discountDescription", appliedDiscount.Description, true),
                  new DbStringParameter("discountValueType", valueType, true),
                  new DbDecimalParameter("discountValue", discountValue),
                  new DbDecimalParameter("discountCalculatedValue", calculatedDiscount));
        }

        #endregion
    }
}
