/*
 * Copies one payment into four printing tables (header, payment type, items and taxes), which the
 * print step reads. One Save overload handles a payment still being edited: it draws new ids,
 * numbers the items itself and adds up the header totals in C#. The other handles a stored
 * payment: it reuses the stored ids and lets SQL copy and total the header from the Payment
 * tables. Both overloads first empty all four tables, then write the header, the payment type,
 * each item and, for order and compensation items, three tax rows. The tables are shared by every
 * call, so after a Save they hold only the payment saved last.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.Payments.Repository
{
	/// <summary>
	/// Has no instance state. Every method works through DatabaseContext.Current.Database, so all
	/// reads and writes go to the database that is current when the method is called.
	/// </summary>
	internal class PaymentPrintingRepository
	{
		/// <summary>
		/// Codes written into the "Payment item type" column. Booking sheet, order and compensation
		/// items all go into the same PrintingPaymentItemsView, and this code is the only column
		/// that says which kind a row is.
		/// </summary>
		internal const string PaymentItemBookingsheetType = "BSO";
		internal const string PaymentItemOrderType = "ORD";
		internal const string PaymentItemCompensationType = "COM";

		/// <summary>
		/// Written into the "Type description" column. Booking sheet items get the rebate text, and
		/// order and compensation items both get the refund text.
		/// </summary>
		internal const string RebateTypeDescription = "rebate";
		internal const string RefundTypeDescription = "refund";

		internal const string CustomItemGroupName = "Custom items";

		/// <summary>
		/// Prefixes for the "Payment item codelist N internal id" strings. Each string is built as
		/// prefix + "_" + the codelist item's internal id, so codelist 2 with item id 15 becomes
		/// "1021_15". This has the same shape as the VAT codelist ids that GetPaymentTaxesStatement
		/// builds in SQL.
		/// </summary>
		private const int PaymentItemCodelist1UniversalType = 1020;
		private const int PaymentItemCodelist2UniversalType = 1021;
		private const int PaymentItemCodelist3UniversalType = 1022;
		private const int PaymentItemCodelist4UniversalType = 1023;
		private const int PaymentItemCodelist5UniversalType = 1024;
		private const int PaymentItemCodelist6UniversalType = 1025;

		/// <summary>
		/// Passed as the CL_ID parameters of GetPaymentTaxesStatement to choose which Codelist rows
		/// are joined. The product level is matched on Product.PRD_VAT, and the three customer
		/// levels on Customer.CUS_VAT, CUS_VAT2 and CUS_VAT3.
		/// </summary>
		private const int ProductVatLevelUniversalType = 246;
		private const int CustomerVatLevelUniversalType = 172;
		private const int CustomerVatLevel2UniversalType = 173;
		private const int CustomerVatLevel3UniversalType = 174;

		/// <summary>
		/// Takes every value from parameters, because an editable payment is not yet in the Payment
		/// table. "Date created" and "Date cancelled" are always written as null here. The two
		/// totals come from the loop in InsertEditablePaymentHeader and are not read from the item
		/// tables.
		/// </summary>
		private const string InsertPrintingEditablePaymentHeaderStatement = @"
         insert into PrintingPaymentHeaderView(
           ""Payment internal id"",
           ""Payment type internal id"",
           ""Sales team internal id"",
           ""Sales team"",
           ""Customer internal id"",
           ""Pay-to customer internal id"",
           ""Date created"",
           ""Creator internal id"",
           ""Date cancelled"",
           ""Payment number"",
           ""Contact name"",
           ""Contact signature"",
           ""Total value without tax"",
           ""Total tax"",
           ""Check number"",
           ""Check date"",
           ""Bank name"",
           ""Check photo storage filename"")
         values (
            @paymentId,
            @typeId,
            @salesTeamId,
            @salesTeamName,
            @customerId,
            @payerId,
            null,
            @creatorInternalId,
            null,
            @paymentNumber,
            @contactName,
            @contactSignature,
            @totalValueWithoutTax,
            @totalTax,
            @CheckNumber,
            @CheckDate,
            @BankName,
            @CheckPhoto)";

		/// <summary>
		/// Copies a stored payment in one insert-select. CheckPayment is left-joined, so a payment
		/// without a check row gets null check columns, and a payment without a sales team gets a
		/// null team name. The value total adds the PaymentItemBSO and PaymentItemORD sums, each
		/// turned to 0 when empty, so a payment with no items totals 0. Each tax column is
		/// coalesced, but the outer sum is not, so with no ORD rows the tax is null. Example: BSO
		/// values 100 and 40 and one ORD value 60 with taxes 6, null and 1.2 give a total of 200
		/// and a tax of 7.2.
		/// </summary>
		private const string InsertPrintingHistoricalPaymentHeaderStatement = @"
         insert into PrintingPaymentHeaderView(
           ""Payment internal id"",
           ""Payment type internal id"",
           ""Sales team internal id"",
           ""Sales team"",
           ""Customer internal id"",
           ""Pay-to customer internal id"",
           ""Date created"",
           ""Creator internal id"",
           ""Date cancelled"",
           ""Payment number"",
           ""Contact name"",
           ""Contact signature"",       
           ""Total value without tax"",
           ""Total tax"",
           ""Check number"",
           ""Check date"",
           ""Bank name"",
           ""Check photo storage filename"")
         select 
                  Payment.PMT_ID as ""Payment internal id"",
                  Payment.PMTT_ID as ""Payment type internal id"",
                  Payment.ST_ID as ""Sales team internal id"",
                  SalesTeam.ST_Name as ""Sales team"",
                  Payment.CUS_ID as ""Customer internal id"",
                  Payment.PMT_PayToCustomer as ""Pay-to customer internal id"",
                  Payment.PMT_DateCreated as ""Date created"",
                  Payment.PMT_Creator as ""Creator internal id"",
                  Payment.PMT_DateCancelled as ""Date cancelled"",
                  Payment.PMT_PaymentNumber as ""Payment number"",
                  Payment.PMT_ContactName as ""Contact name"",
                  Payment.PMT_ContactSignature as ""Contact signature"",                  
                  coalesce((select sum(PMTI_Value) 
                              from PaymentItemBSO as PaymentItemBSO
                             where PaymentItemBSO.PMT_ID = Payment.PMT_ID
                            ),0)
                  +
                  coalesce((select sum(PaymentItemORD.PMTI_Value) 
                              from PaymentItemORD as PaymentItemORD
                             where PaymentItemORD.PMT_ID = Payment.PMT_ID
                            ),0) as ""Total value without tax"",
                  (select sum(coalesce(PaymentItemORD.PMTI_TaxS, 0) + coalesce(PaymentItemORD.PMTI_TaxS2, 0) + coalesce(PaymentItemORD.PMTI_TaxS3, 0))
                     from PaymentItemORD as PaymentItemORD
                    where PaymentItemORD.PMT_ID = Payment.PMT_ID 
                  ) as ""Total tax"",
                  CheckPayment.CHPMT_Number as ""Check number"",
                  CheckPayment.CHPMT_Date as ""Check date"",
                  CheckPayment.CHPMT_BankName as ""Bank name"",
                  CheckPayment.CHPMT_Photo_StorageFileName as ""Check photo storage filename""
            from Payment as Payment
               left outer join CheckPayment
                 on CheckPayment.PMT_ID = Payment.PMT_ID
               left join SalesTeam as SalesTeam
                 on SalesTeam.ST_ID = Payment.ST_ID
           where Payment.PMT_ID = @paymentInternalId";
				

		/// <summary>
		/// Copies the single PaymentType row with the given id. If no row has that id, the select
		/// returns nothing and no type row is written, without any error.
		/// </summary>
		private const string InsertPrintingPaymentTypeStatement = @"
         insert into PrintingPaymentTypesView(
           ""Payment type internal id"",
           ""Payment type name"",
           ""Payment type id"",
           ""Is paid by check"",
           ""Minimum value"",
           ""Maximum value"",
           ""Minimum check digit count"",
           ""Maximum check digit count"")
         select PaymentType.PMTT_ID,
                PaymentType.PMTT_Name,
                PaymentType.PMTT_RealID,
                PaymentType.PMTT_CheckPayment,
                PaymentType.PMTT_MinValue,
                PaymentType.PMTT_MaxValue,
                PaymentType.PMTT_MinCheckDigit,
                PaymentType.PMTT_MaxCheckDigit
           from PaymentType
          where PaymentType.PMTT_ID = @paymentTypeId";

		/// <summary>
		/// Insert-select from BookingSheetOrderRow, matched on header, product group and product.
		/// Only the item name and the product code come from tables: the long product name is used,
		/// falling back to the short one. Every other column comes from a parameter. If no order
		/// row matches, the item is silently not written. By SQL join rules, each matching order
		/// row and BudgetSpending pair gives one item row, and "Budget spending internal id" is
		/// null when no spending is linked through the BSO columns.
		/// </summary>
		private const string InsertPrintingPaymentBookingSheetItemStatement = @"
         insert into PrintingPaymentItemsView(
            ""Payment internal id"",
            ""Payment item internal id"",
            ""Booking sheet order header internal id"",
            ""Booking sheet product group internal id"",
            ""Booking sheet product internal id"",
            ""Payment item type"",
            ""Group name"",
            ""Document id"",
            ""Type description"",
            ""Item name"",
            ""Item description"",
            ""Value"",
            ""Budget spending internal id"",
            ""Budget internal id"",
            ""Budget territory internal id"",
            ""Payment item codelist 1"",
            ""Payment item codelist 1 internal id"",
            ""Payment item codelist 2"",
            ""Payment item codelist 2 internal id"",
            ""Payment item codelist 3"",
            ""Payment item codelist 3 internal id"",
            ""Payment item codelist 4"",
            ""Payment item codelist 4 internal id"",
            ""Payment item codelist 5"",
            ""Payment item codelist 5 internal id"",
            ""Payment item codelist 6"",
            ""Payment item codelist 6 internal id"")
         select
            @paymentId,
            @paymentItemId,
            @bsoHeaderId,
            @bsoGroupId,
            @bsoProductId,
            @paymentItemType,
            @groupName,
            @documentId,
            @typeDescription,
            coalesce(BookingSheetOrderRow.BSOR_ProductLongName, BookingSheetOrderRow.BSOR_ProductName) as ItemName,
            Product.PRD_RealID as ItemDescription,
            @value,
            BudgetSpending.BS_ID,
            @budgetId,
            @budgetTerritoryId,
            @codelist1,
            @codelist1ID,
            @codelist2,
            @codelist2ID,
            @codelist3,
            @codelist3ID,
            @codelist4,
            @codelist4ID,
            @codelist5,
            @codelist5ID,
            @codelist6,
            @codelist6ID
         from BookingSheetOrderRow
            left outer join Product as Product
              on     Product.PRD_ID = BookingSheetOrderRow.PRD_ID
            left outer join BudgetSpending
              on     BudgetSpending.PaymentItemBSO_PMT_ID = @paymentId
                 and BudgetSpending.PaymentItemBSO_PMTI_ID = @paymentItemId 
         where BookingSheetOrderRow.BSOH_ID = @bsoHeaderId
           and BookingSheetOrderRow.BSPG_ID = @bsoGroupId
           and BookingSheetOrderRow.PRD_ID = @bsoProductId";

		/// <summary>
		/// Same shape as the booking sheet statement, but it reads from OrderRow matched on ORD_TID
		/// and ORDR_ID. Budget spending is linked through the PaymentItemORD_* columns, and the
		/// item name again prefers the long product name. No matching order row means no item row
		/// is written.
		/// </summary>
		private const string InsertPrintingPaymentOrderItemStatement = @"
         insert into PrintingPaymentItemsView(
            ""Payment internal id"",
            ""Payment item internal id"",
            ""Order internal id"",
            ""Order item internal id"",
            ""Payment item type"",
            ""Group name"",
            ""Document id"",
            ""Type description"",
            ""Item name"",
            ""Item description"",
            ""Value"",
            ""Budget spending internal id"",
            ""Budget internal id"",
            ""Budget territory internal id"",
            ""Payment item codelist 1"",
            ""Payment item codelist 1 internal id"",
            ""Payment item codelist 2"",
            ""Payment item codelist 2 internal id"",
            ""Payment item codelist 3"",
            ""Payment item codelist 3 internal id"",
            ""Payment item codelist 4"",
            ""Payment item codelist 4 internal id"",
            ""Payment item codelist 5"",
            ""Payment item codelist 5 internal id"",
            ""Payment item codelist 6"",
            ""Payment item codelist 6 internal id"")
         select
            @paymentId,
            @paymentItemId,
            @orderInternalId,
            @orderRowInternalId,
            @paymentItemType,
            @groupName,
            @documentId,
            @typeDescription,
            coalesce(OrderRow.ORDR_ProductLongName, OrderRow.ORDR_ProductName) as ItemName,
            Product.PRD_RealID as ItemDescription,
            @value,
            BudgetSpending.BS_ID,
            @budgetId,
            @budgetTerritoryId,
            @codelist1,
            @codelist1ID,
            @codelist2,
            @codelist2ID,
            @codelist3,
            @codelist3ID,
            @codelist4,
            @codelist4ID,
            @codelist5,
            @codelist5ID,
            @codelist6,
            @codelist6ID
         from OrderRow
            left outer join Product as product
              on     OrderRow.PRD_ID = Product.PRD_ID        
            left outer join BudgetSpending
              on     BudgetSpending.PaymentItemORD_PMT_ID = @paymentId
                 and BudgetSpending.PaymentItemORD_PMTI_ID = @paymentItemId 
          where OrderRow.ORD_TID = @orderInternalId    
            and OrderRow.ORDR_ID = @orderRowInternalId";

		/// <summary>
		/// Uses the same select as the order statement. Only the two target id columns differ, and
		/// they are named as compensation ids. The parameters keep their order names, and the
		/// compensation inserts fill them with the compensation header id and the compensated item
		/// id.
		/// </summary>
		private const string InsertPrintingPaymentCompensationItemStatement = @"
         insert into PrintingPaymentItemsView(
            ""Payment internal id"",
            ""Payment item internal id"",
            ""Compensation internal id"",
            ""Compensation item internal id"",
            ""Payment item type"",
            ""Group name"",
            ""Document id"",
            ""Type description"",
            ""Item name"",
            ""Item description"",
            ""Value"",
            ""Budget spending internal id"",
            ""Budget internal id"",
            ""Budget territory internal id"",
            ""Payment item codelist 1"",
            ""Payment item codelist 1 internal id"",
            ""Payment item codelist 2"",
            ""Payment item codelist 2 internal id"",
            ""Payment item codelist 3"",
            ""Payment item codelist 3 internal id"",
            ""Payment item codelist 4"",
            ""Payment item codelist 4 internal id"",
            ""Payment item codelist 5"",
            ""Payment item codelist 5 internal id"",
            ""Payment item codelist 6"",
            ""Payment item codelist 6 internal id"")
         select
            @paymentId,
            @paymentItemId,
            @orderInternalId,
            @orderRowInternalId,
            @paymentItemType,
            @groupName,
            @documentId,
            @typeDescription,
            coalesce(OrderRow.ORDR_ProductLongName, OrderRow.ORDR_ProductName) as ItemName,
            Product.PRD_RealID as ItemDescription,
            @value,
            BudgetSpending.BS_ID,
            @budgetId,
            @budgetTerritoryId,
            @codelist1,
            @codelist1ID,
            @codelist2,
            @codelist2ID,
            @codelist3,
            @codelist3ID,
            @codelist4,
            @codelist4ID,
            @codelist5,
            @codelist5ID,
            @codelist6,
            @codelist6ID
         from OrderRow
            left outer join Product as product
              on     OrderRow.PRD_ID = Product.PRD_ID        
            left outer join BudgetSpending
              on     BudgetSpending.PaymentItemORD_PMT_ID = @paymentId
                 and BudgetSpending.PaymentItemORD_PMTI_ID = @paymentItemId 
          where OrderRow.ORD_TID = @orderInternalId    
            and OrderRow.ORDR_ID = @orderRowInternalId";

		/// <summary>
		/// Writes one tax row. A null customer or product VAT level is stored as '0' by coalesce,
		/// and the percentage and value are stored exactly as passed, null included.
		/// InsertPaymentItemTaxes calls this three times per item, once for each customer VAT
		/// level.
		/// </summary>
		private const string InsertPrintingPaymentTaxesStatement = @"
         insert into PrintingPaymentTaxesView(
            ""Payment internal id"",
            ""Payment item internal id"",
            ""Customer VAT level"",
            ""Product VAT level"",
            ""Tax percentage"",
            ""Tax value"",
            ""Product vat codelist internal id"", 
            ""Customer vat level codelist internal id"")
            Values(
              @paymentInternalId,
              @paymentItemInternalId,
              coalesce(@customerVatLevel, '0'),
              coalesce(@productVatLevel, '0'),
              @taxPercentage,
              @taxValue,
              @productVatCodelistInternalId,
              @customerVatLevelCodelistInternalId)";

		/// <summary>
		/// For one order row, reads the CL_TParam text of the product VAT codelist item and of the
		/// three customer VAT codelist items. It also builds each item's id as CL_ID + "_" +
		/// CL_KEY; for example, product level 246 with key 3 gives "246_3". The order and customer
		/// are inner-joined, so a row whose order or customer is missing returns no result. Product
		/// and codelists are left-joined, so a missing match leaves those columns null, and a
		/// concatenation with a null operand is null in standard SQL.
		/// </summary>
		private const string GetPaymentTaxesStatement = @"
             select
                       ProductVatLevel.CL_TParam as ProductVatLevel1,
                       CustomerVatLevel.CL_TParam as CustomerVatLevel1,
                       CustomerVatLevel2.CL_TParam as CustomerVatLevel2,
                       CustomerVatLevel3.CL_TParam as CustomerVatLevel3,
                       cast(ProductVatLevel.CL_ID as varchar(5)) || '_' || cast(ProductVatLevel.CL_KEY as varchar(5)) as ProductVatCodelistInternalId,
                       cast(CustomerVatLevel.CL_ID as varchar(5)) || '_' || cast(CustomerVatLevel.CL_KEY as varchar(5)) as CustomerVatLevelCodelistInternalId,
                       cast(CustomerVatLevel2.CL_ID as varchar(5)) || '_' || cast(CustomerVatLevel2.CL_KEY as varchar(5)) as CustomerVatLevelCodelistInternalId2,
                       cast(CustomerVatLevel3.CL_ID as varchar(5)) || '_' || cast(CustomerVatLevel3.CL_KEY as varchar(5)) as CustomerVatLevelCodelistInternalId3
                  from OrderRow as OrderRow
	              join Order_tab as Order_tab
		              on Order_tab.ORD_TID = OrderRow.ORD_TID
                  join Customer as Customer 
                    on Customer.CUS_ID = Order_tab.CUS_ID
                  left join Product as Product
                    on Product.PRD_ID = OrderRow.PRD_ID
                  left join Codelist as ProductVatLevel
                    on     ProductVatLevel.CL_ID = @productVatLevel
                       and ProductVatLevel.CL_Key = Product.PRD_VAT
                  left join Codelist as CustomerVatLevel
                    on     CustomerVatLevel.CL_ID = @customerVatLevel
                       and CustomerVatLevel.CL_Key = Customer.CUS_VAT
                  left join Codelist as CustomerVatLevel2
                    on     CustomerVatLevel2.CL_ID = @customerVatLevel2
                       and CustomerVatLevel2.CL_Key = Customer.CUS_VAT2
                  left join Codelist as CustomerVatLevel3
                    on     CustomerVatLevel3.CL_ID = @customerVatLevel3
                       and CustomerVatLevel3.CL_Key = Customer.CUS_VAT3
                where OrderRow.ORD_TID = @orderId
                       and OrderRow.ORDR_ID = @orderItemId";

		/// <summary>
		/// None of the four delete statements has a where clause. Each one empties its whole table,
		/// not just the rows of one payment.
		/// </summary>
		private const string DeletePrintingPaymentStatement = @"
          delete from PrintingPaymentHeaderView";

		private const string DeletePrintingPaymentTypesViewStatement = @"
         delete from PrintingPaymentTypesView";

		private const string DeletePrintingPaymentItemsStatement = @"
         delete from PrintingPaymentItemsView";

		private const string DeletePrintingPaymentTaxesStatement = @"
         delete from PrintingPaymentTaxesView";

		/// <summary>
		/// Builds the printing rows for a payment that has not been stored, taking all values from
		/// the in-memory object. The order of steps is: draw the ids, clear the tables, write the
		/// header, write the payment type, then write each item and its taxes. The items are
		/// numbered by local counters, not by stored ids.
		/// </summary>
		internal void Save(EditablePayment editablePayment, User user, CustomerActivity activity)
		{
			// All the deletes and inserts below run inside the one ExecuteWithinTransaction call,
			// so they form a single unit of work against the current database.
			DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
			{
				// The generator is created for the user's device. It supplies an integer internal
				// id, which keys every row written below, and a prefixed string that becomes the
				// printed "Payment number".
				var nextTabIdGenerator = new DatabaseIdGenerator(user.Device);
				var paymentInternalId = nextTabIdGenerator.GetNextTabId(DatabaseTable.PaymentInternalId);
				var paymentId = nextTabIdGenerator.GetNextTabIdWithPrefix(DatabaseTable.PaymentId);

				// There are two separate item counters. Booking sheet items use the first, and
				// order and compensation items share the second. Example: the items BSO(with
				// value), Order, BSO(no value), Compensation, BSO(with value) get BSO ids 1 and 2,
				// Order id 1 and Compensation id 2. A booking sheet item and an order item can
				// therefore share an id, and only "Payment item type" keeps them apart. Tax rows
				// exist only for the second sequence.
				var bookingSheetItemId = 1;
				var orderItemId = 1;

				// Must run before the inserts. Because the deletes are unconditional, running them
				// later would also wipe the rows just written for this payment.
				this.DeletePayment();

				// The header is written first. Its totals come from the full item list, including
				// booking sheet items that are skipped below for having no value, which are
				// counted as 0.
				this.InsertEditablePaymentHeader(paymentInternalId, paymentId, editablePayment, user);

				// A payment type row is written only when a method is set and the `as` cast to the
				// subclass for its Type succeeds. Any other Type value, or a failed cast, leaves
				// the types table empty.
				if (editablePayment.PaymentMethod != null)
				{
					switch (editablePayment.PaymentMethod.Type)
					{
						case PaymentMethodTypes.NonCheck:
							var paymentMethodNonCheck = editablePayment.PaymentMethod as NonCheckPaymentMethod;
							if (paymentMethodNonCheck != null)
							{
								this.InsertPaymentType(paymentMethodNonCheck.PaymentMethodTypeNonCheck.PaymentTypeInternalId);
							}
							break;
						case PaymentMethodTypes.Check:
							var paymentMethodCheck = editablePayment.PaymentMethod as CheckPaymentMethod;
							if (paymentMethodCheck != null)
							{
								this.InsertPaymentType(paymentMethodCheck.PaymentMethodType.PaymentTypeInternalId);
							}
							break;
					}
				}

				// The items are walked in the collection's order, and that order alone decides the
				// ids handed out by the two counters.
				foreach (var editablePaymentItem in editablePayment.PaymentItems.AlllEditablePaymentItems)
				{
					switch (editablePaymentItem.Type)
					{
						case PaymentItemType.BookingSheet:
							var editablePaymentBookingSheetItem = editablePaymentItem as EditablePaymentBookingSheetItem;

							if (editablePaymentBookingSheetItem != null)
							{
								// Booking sheet items without a value are not written and do not
								// use up an id, so the ids of the items that are written stay
								// consecutive.
								if (editablePaymentBookingSheetItem.Value.HasValue)
								{
									this.InsertEditablePaymentItemBookingSheetOrder(paymentInternalId, bookingSheetItemId,
										editablePaymentBookingSheetItem);
									bookingSheetItemId++;
								}
							}
							break;
						case PaymentItemType.Order:
							var editablePaymentOrderItem = editablePaymentItem as EditablePaymentOrderItem;

							if (editablePaymentOrderItem != null)
							{
								// The item row and its three tax rows are written with the same
								// orderItemId, which ties them together in the printing tables. A
								// null OrderInternalId is passed as 0.
								this.InsertEditablePaymentItemOrder(paymentInternalId, orderItemId, editablePaymentOrderItem);
								this.InsertPaymentItemTaxes(paymentInternalId, orderItemId, editablePaymentOrderItem.FinalOrder.OrderInternalId.GetValueOrDefault(), editablePaymentOrderItem.ReadOnlyOrderItem.OrderItemInternalId, editablePaymentOrderItem.VATRate, editablePaymentOrderItem.VAT, editablePaymentOrderItem.VAT2Rate, editablePaymentOrderItem.VAT2, editablePaymentOrderItem.VAT3Rate, editablePaymentOrderItem.VAT3);
								orderItemId++;
							}
							break;
						case PaymentItemType.Compensation:
							var editablePaymentCompensatedItem = editablePaymentItem as EditablePaymentCompensatedItem;

							if (editablePaymentCompensatedItem != null)
							{
								// A compensation item draws its id from the same counter as order
								// items and gets tax rows the same way. Its compensation ids are
								// passed where InsertPaymentItemTaxes expects order ids.
								this.InsertEditablePaymentCompensatedItem(paymentInternalId, orderItemId, editablePaymentCompensatedItem);
								this.InsertPaymentItemTaxes(paymentInternalId, orderItemId, editablePaymentCompensatedItem.FinalCompensation.CompensationInternalId, editablePaymentCompensatedItem.ReadOnlyCompensatedItem.CompensatedItemInternalId, editablePaymentCompensatedItem.VATRate, editablePaymentCompensatedItem.VAT, editablePaymentCompensatedItem.VAT2Rate, editablePaymentCompensatedItem.VAT2, editablePaymentCompensatedItem.VAT3Rate, editablePaymentCompensatedItem.VAT3);
								orderItemId++;
							}
							break;
					}
				}

			});
		}

		/// <summary>
		/// Builds the printing rows for a stored payment. Nothing is generated here: the payment id
		/// and each item's PaymentItemInternalId come from storage, and the header is copied and
		/// totalled in SQL. There is no user-specific data; the user argument is not read in this
		/// method.
		/// </summary>
		internal void Save(HistoricalPayment historicalPayment, User user)
		{
			DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
			{
				// Clears all four tables first, as the editable path does, so the rows of a
				// previously printed payment do not mix with this one.
				this.DeletePayment();

				this.InsertHistoricalPaymentHeader(historicalPayment);

				// Chooses the payment type the same way as the editable path, but through the
				// historical method classes. For check payments it reads PaymentMethodTypeCheck.
				if (historicalPayment.PaymentMethod != null)
				{
					switch (historicalPayment.PaymentMethod.Type)
					{
						case PaymentMethodTypes.NonCheck:
							var historicalPaymentMethodNonCheck = historicalPayment.PaymentMethod as HistoricalNonCheckPaymentMethod;
							if (historicalPaymentMethodNonCheck != null)
							{
								this.InsertPaymentType(historicalPaymentMethodNonCheck.PaymentMethodTypeNonCheck.PaymentTypeInternalId);
							}
							break;
						case PaymentMethodTypes.Check:
							var historicalPaymentMethodCheck = historicalPayment.PaymentMethod as HistoricalCheckPaymentMethod;
							if (historicalPaymentMethodCheck != null)
							{
								this.InsertPaymentType(historicalPaymentMethodCheck.PaymentMethodTypeCheck.PaymentTypeInternalId);
							}
							break;
					}
				}

				// The items are not taken from the payment object directly. They are loaded into a
				// new collection built from the payment, and LoadItems runs before the loop
				// enumerates it.
				var historicalPaymentItems = new HistoricalPaymentItemCollection(historicalPayment);
				historicalPaymentItems.LoadItems();

				foreach (var historicalPaymentItem in historicalPaymentItems)
				{
					switch (historicalPaymentItem.Type)
					{
						case PaymentItemType.BookingSheet:
							var historicalPaymentBookingSheetItem = historicalPaymentItem as HistoricalPaymentBookingSheetItem;

							if (historicalPaymentBookingSheetItem != null)
							{
								// Unlike the editable path, booking sheet items are written
								// whatever their value, and with their stored item ids.
								this.InsertHistoricalPaymentItemBookingSheetOrder(historicalPayment, historicalPaymentBookingSheetItem);
							}
							break;
						case PaymentItemType.Order:
							var historicalPaymentOrderItem = historicalPaymentItem as HistoricalPaymentOrderItem;

							if (historicalPaymentOrderItem != null)
							{
								this.InsertHistoricalPaymentItemOrder(historicalPayment, historicalPaymentOrderItem);
								// The tax rows use the item's stored PaymentItemInternalId, so
								// they line up with the item row written just before.
								this.InsertPaymentItemTaxes(historicalPayment.PaymentInternalId, historicalPaymentOrderItem.PaymentItemInternalId, historicalPaymentOrderItem.FinalOrder.OrderInternalId.GetValueOrDefault(), historicalPaymentOrderItem.ReadOnlyOrderItem.OrderItemInternalId, historicalPaymentOrderItem.VATRate, historicalPaymentOrderItem.VAT, historicalPaymentOrderItem.VAT2Rate, historicalPaymentOrderItem.VAT2, historicalPaymentOrderItem.VAT3Rate, historicalPaymentOrderItem.VAT3);
							}
							break;
						case PaymentItemType.Compensation:
							var historicalPaymentCompensatedItem = historicalPaymentItem as HistoricalPaymentCompensatedItem;

							if (historicalPaymentCompensatedItem != null)
							{
								this.InsertHistoricalPaymentCompensatedItem(historicalPayment,
									historicalPaymentCompensatedItem);
								this.InsertPaymentItemTaxes(historicalPayment.PaymentInternalId, historicalPaymentCompensatedItem.PaymentItemInternalId, historicalPaymentCompensatedItem.FinalCompensation.CompensationInternalId, historicalPaymentCompensatedItem.ReadOnlyCompensatedItem.CompensatedItemInternalId, historicalPaymentCompensatedItem.VATRate, historicalPaymentCompensatedItem.VAT, historicalPaymentCompensatedItem.VAT2Rate, historicalPaymentCompensatedItem.VAT2, historicalPaymentCompensatedItem.VAT3Rate, historicalPaymentCompensatedItem.VAT3);
							}
							break;
					}
				}

			});
		}

		/// <summary>
		/// Empties the four printing tables from taxes through items and types up to the header.
		/// Both Save overloads call it first, inside their transaction.
		/// </summary>
		private void DeletePayment()
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingPaymentTaxesStatement);
			DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingPaymentItemsStatement);
			DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingPaymentTypesViewStatement);
			DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingPaymentStatement);
		}

		/// <summary>
		/// Writes the single header row for an editable payment. It works out the payment type id,
		/// the check details, the totals and the payer from the in-memory object, then runs one
		/// insert.
		/// </summary>
		private void InsertEditablePaymentHeader(int paymentInternalId, string paymentId, EditablePayment editablePayment, User user)
		{
			// Both stay null unless a matching method is found. A null checkPayment makes all four
			// check columns null, which is what a non-check payment prints.
			int? paymentTypeId = null;
			CheckPaymentMethod checkPayment = null;
			if (editablePayment.PaymentMethod != null)
			{
				switch (editablePayment.PaymentMethod.Type)
				{
					case PaymentMethodTypes.NonCheck:
						var paymentMethodNonCheck = editablePayment.PaymentMethod as NonCheckPaymentMethod;
						if (paymentMethodNonCheck != null)
						{
							paymentTypeId = paymentMethodNonCheck.PaymentMethodTypeNonCheck.PaymentTypeInternalId;
						}
						break;
					case PaymentMethodTypes.Check:
						checkPayment = editablePayment.PaymentMethod as CheckPaymentMethod;
						if (checkPayment != null)
						{
							paymentTypeId = checkPayment.PaymentMethodType.PaymentTypeInternalId;
						}
						break;
				}
			}

			// Booking sheet items add only their value; order and compensation items add their
			// value without VAT, and their VAT goes to the tax total. The tax total stays null
			// until an order or compensation item appears. Example: BSO 100 plus an order of 50
			// with VAT 10 gives 150 and 10, while BSO items alone give a total with a null tax,
			// matching the historical SQL.
			decimal totalValueWithoutTax = 0.0m;
			decimal? totalTax = null;

			foreach (var editablePaymentItem in editablePayment.PaymentItems.AlllEditablePaymentItems)
			{
				if (editablePaymentItem.Type == PaymentItemType.Order)
				{
					// These are direct casts, so an item whose Type does not match its class
					// throws InvalidCastException. Save uses `as` instead and skips such an item.
					var order = (EditablePaymentOrderItem)editablePaymentItem;
					totalValueWithoutTax = totalValueWithoutTax + order.ValueWithoutVAT;
					totalTax = (totalTax ?? 0) + order.TotalVat;
				}
				else if (editablePaymentItem.Type == PaymentItemType.BookingSheet)
				{
					var bsoOrder = (EditablePaymentBookingSheetItem)editablePaymentItem;
					totalValueWithoutTax = totalValueWithoutTax + bsoOrder.Value.GetValueOrDefault();
				}
				else if (editablePaymentItem.Type == PaymentItemType.Compensation)
				{
					var compens = (EditablePaymentCompensatedItem)editablePaymentItem;
					totalValueWithoutTax = totalValueWithoutTax + compens.ValueWithoutVAT;
					totalTax = (totalTax ?? 0) + compens.TotalVat;
				}
			}

			// The payer is set only when the payment has a sales team. It is taken from the
			// customer's data for that team; otherwise "Pay-to customer internal id" is null.
			// Customer is dereferenced without a check, so it must be non-null.
			Customers.Customer preferedCustomer = null;

			if (editablePayment.SalesTeam != null)
			{
				preferedCustomer = editablePayment.Customer.GetSTData(editablePayment.SalesTeam).PreferredPayer;
			}

			// The check date is sent only when the check number is non-empty, so a check without a
			// number prints no date. The check number, bank name and photo name are sent whenever
			// a check method exists, even if they are empty.
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingEditablePaymentHeaderStatement, true, new DbIntParameter("paymentId", paymentInternalId),
				new DbIntParameter("typeId", paymentTypeId),
				new DbIntParameter("salesTeamId", editablePayment.SalesTeam != null ? editablePayment.SalesTeam.SalesTeamInternalId : (int?)null),
				new DbStringParameter("salesTeamName", editablePayment.SalesTeam != null ? editablePayment.SalesTeam.Name : null),
				new DbIntParameter("customerId", editablePayment.Customer.CustomerInternalId),
				new DbIntParameter("payerId", preferedCustomer != null ? preferedCustomer.CustomerInternalId : (int?)null),
				new DbIntParameter("creatorInternalId", user.UserInternalId),
				new DbStringParameter("paymentNumber", paymentId),
				new DbStringParameter("contactName", editablePayment.ContactName),
				new DbBlobParamter("contactSignature", editablePayment.ContactSignature),
				new DbDecimalParameter("totalValueWithoutTax", totalValueWithoutTax),
				new DbDecimalParameter("totalTax", totalTax),
				new DbStringParameter("CheckNumber", checkPayment != null ? checkPayment.Number : null),
				new DbDateTimeParameter("CheckDate", checkPayment != null && !string.IsNullOrEmpty(checkPayment.Number) ? (DateTime?)checkPayment.Date : null),
				new DbStringParameter("BankName", checkPayment != null ? checkPayment.BankName : null),
				new DbStringParameter("CheckPhoto", checkPayment != null ? checkPayment.PhotoName : null));

		}

		/// <summary>
		/// Everything except the payment id is read by
		/// InsertPrintingHistoricalPaymentHeaderStatement itself. If no Payment row has that id, no
		/// header row is written.
		/// </summary>
		private void InsertHistoricalPaymentHeader(HistoricalPayment historicalPayment)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingHistoricalPaymentHeaderStatement, true, new DbIntParameter("paymentInternalId", historicalPayment.PaymentInternalId));
		}

		/// <summary>
		/// Copies the payment type's row from PaymentType by id. Both Save overloads call it for
		/// check and non-check methods alike.
		/// </summary>
		private void InsertPaymentType(int paymentTypeInternalId)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentTypeStatement, true, new DbIntParameter("paymentTypeId", paymentTypeInternalId));
		}

		/// <summary>
		/// Writes one booking sheet item, using the id handed out by Save's booking sheet counter.
		/// The group name is the booking sheet definition's name, and the type description is
		/// always the rebate text.
		/// </summary>
		private void InsertEditablePaymentItemBookingSheetOrder(int paymentInternalId, int paymentItemId, EditablePaymentBookingSheetItem editablePaymentBookingSheetItem)
		{
			// The document id is the order's finalized date in parentheses, formatted as "MMM dd,
			// yyyy" in the current culture. It is null when
			// GetCreationDateOfCurrentBookinSheetOrder finds no date for the order's type.
			var documentDate = this.GetCreationDateOfCurrentBookinSheetOrder(editablePaymentBookingSheetItem.BookingSheetOrder);

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentBookingSheetItemStatement, true, new DbIntParameter("paymentId", paymentInternalId),
				new DbIntParameter("paymentItemId", paymentItemId),
				new DbIntParameter("bsoHeaderId", editablePaymentBookingSheetItem.BookingSheetOrder.BookingSheetOrderInternalId),
				new DbIntParameter("bsoGroupId", editablePaymentBookingSheetItem.BookingSheetOrderProduct.BookingSheetProductGroupInternalId),
				new DbIntParameter("bsoProductId", editablePaymentBookingSheetItem.BookingSheetOrderProduct.ProductInternalId),
				new DbStringParameter("paymentItemType", PaymentItemBookingsheetType),
				new DbStringParameter("groupName", editablePaymentBookingSheetItem.BookingSheetOrder.BookingSheetDefinition.Name),
				new DbStringParameter("documentId", !documentDate.HasValue ? null : string.Format("({0})", documentDate.Value.ToString("MMM dd, yyyy"))),
				new DbStringParameter("typeDescription",RebateTypeDescription),
				new DbDecimalParameter("value", editablePaymentBookingSheetItem.Value),
				new DbIntParameter("budgetId", editablePaymentBookingSheetItem.Budget != null ? editablePaymentBookingSheetItem.Budget.BudgetInternalId : (int?)null),
				new DbIntParameter("budgetTerritoryId", editablePaymentBookingSheetItem.Budget != null ? editablePaymentBookingSheetItem.Budget.TerritoryInternalId : (int?)null),
				new DbStringParameter("codelist1", editablePaymentBookingSheetItem.Codelist1Value != null ? editablePaymentBookingSheetItem.Codelist1Value.Value : null),
				new DbStringParameter("codelist1ID", editablePaymentBookingSheetItem.Codelist1Value != null ? PaymentItemCodelist1UniversalType.ToString() + "_" + editablePaymentBookingSheetItem.Codelist1Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist2", editablePaymentBookingSheetItem.Codelist2Value != null ? editablePaymentBookingSheetItem.Codelist2Value.Value : null),
				new DbStringParameter("codelist2ID", editablePaymentBookingSheetItem.Codelist2Value != null ? PaymentItemCodelist2UniversalType.ToString() + "_" + editablePaymentBookingSheetItem.Codelist2Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist3", editablePaymentBookingSheetItem.Codelist3Value != null ? editablePaymentBookingSheetItem.Codelist3Value.Value : null),
				new DbStringParameter("codelist3ID", editablePaymentBookingSheetItem.Codelist3Value != null ? PaymentItemCodelist3UniversalType.ToString() + "_" + editablePaymentBookingSheetItem.Codelist3Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist4", editablePaymentBookingSheetItem.Codelist4Value != null ? editablePaymentBookingSheetItem.Codelist4Value.Value : null),
				new DbStringParameter("codelist4ID", editablePaymentBookingSheetItem.Codelist4Value != null ? PaymentItemCodelist4UniversalType.ToString() + "_" + editablePaymentBookingSheetItem.Codelist4Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist5", editablePaymentBookingSheetItem.Codelist5Value != null ? editablePaymentBookingSheetItem.Codelist5Value.Value : null),
				new DbStringParameter("codelist5ID", editablePaymentBookingSheetItem.Codelist5Value != null ? PaymentItemCodelist5UniversalType.ToString() + "_" + editablePaymentBookingSheetItem.Codelist5Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist6", editablePaymentBookingSheetItem.Codelist6Value != null ? editablePaymentBookingSheetItem.Codelist6Value.Value : null),
				new DbStringParameter("codelist6ID", editablePaymentBookingSheetItem.Codelist6Value != null ? PaymentItemCodelist6UniversalType.ToString() + "_" + editablePaymentBookingSheetItem.Codelist6Value.CodelistItemInternalId.ToString() : null));
		}

		private void InsertHistoricalPaymentItemBookingSheetOrder(HistoricalPayment historicalPayment, HistoricalPaymentBookingSheetItem historicalPaymentBookingSheetItem)
		{
			// Fills the same statement as the editable version, but the payment id and item id
			// come from the stored payment and item. The value is passed as stored, null included.
			var documentDate = this.GetCreationDateOfCurrentBookinSheetOrder(historicalPaymentBookingSheetItem.BookingSheetOrder);

			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentBookingSheetItemStatement, true,
				new DbIntParameter("paymentId", historicalPayment.PaymentInternalId),
				new DbIntParameter("paymentItemId", historicalPaymentBookingSheetItem.PaymentItemInternalId),
				new DbIntParameter("bsoHeaderId", historicalPaymentBookingSheetItem.BookingSheetOrder.BookingSheetOrderInternalId),
				new DbIntParameter("bsoGroupId", historicalPaymentBookingSheetItem.BookingSheetOrderProduct.BookingSheetProductGroupInternalId),
				new DbIntParameter("bsoProductId", historicalPaymentBookingSheetItem.BookingSheetOrderProduct.ProductInternalId),
				new DbStringParameter("paymentItemType", PaymentItemBookingsheetType),
				new DbStringParameter("groupName", historicalPaymentBookingSheetItem.BookingSheetOrder.BookingSheetDefinition.Name),
				new DbStringParameter("documentId", !documentDate.HasValue ? null : string.Format("({0})", documentDate.Value.ToString("MMM dd, yyyy"))),
				new DbStringParameter("typeDescription",RebateTypeDescription),
				new DbDecimalParameter("value", historicalPaymentBookingSheetItem.Value),
				new DbIntParameter("budgetId", historicalPaymentBookingSheetItem.Budget != null ? historicalPaymentBookingSheetItem.Budget.BudgetInternalId : (int?)null),
				new DbIntParameter("budgetTerritoryId", historicalPaymentBookingSheetItem.Budget != null ? historicalPaymentBookingSheetItem.Budget.TerritoryInternalId : (int?)null),
				new DbStringParameter("codelist1", historicalPaymentBookingSheetItem.Codelist1Value != null ? historicalPaymentBookingSheetItem.Codelist1Value.Value : null),
				new DbStringParameter("codelist1ID", historicalPaymentBookingSheetItem.Codelist1Value != null ? PaymentItemCodelist1UniversalType.ToString() + "_" + historicalPaymentBookingSheetItem.Codelist1Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist2", historicalPaymentBookingSheetItem.Codelist2Value != null ? historicalPaymentBookingSheetItem.Codelist2Value.Value : null),
				new DbStringParameter("codelist2ID", historicalPaymentBookingSheetItem.Codelist2Value != null ? PaymentItemCodelist2UniversalType.ToString() + "_" + historicalPaymentBookingSheetItem.Codelist2Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist3", historicalPaymentBookingSheetItem.Codelist3Value != null ? historicalPaymentBookingSheetItem.Codelist3Value.Value : null),
				new DbStringParameter("codelist3ID", historicalPaymentBookingSheetItem.Codelist3Value != null ? PaymentItemCodelist3UniversalType.ToString() + "_" + historicalPaymentBookingSheetItem.Codelist3Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist4", historicalPaymentBookingSheetItem.Codelist4Value != null ? historicalPaymentBookingSheetItem.Codelist4Value.Value : null),
				new DbStringParameter("codelist4ID", historicalPaymentBookingSheetItem.Codelist4Value != null ? PaymentItemCodelist4UniversalType.ToString() + "_" + historicalPaymentBookingSheetItem.Codelist4Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist5", historicalPaymentBookingSheetItem.Codelist5Value != null ? historicalPaymentBookingSheetItem.Codelist5Value.Value : null),
				new DbStringParameter("codelist5ID", historicalPaymentBookingSheetItem.Codelist5Value != null ? PaymentItemCodelist5UniversalType.ToString() + "_" + historicalPaymentBookingSheetItem.Codelist5Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist6", historicalPaymentBookingSheetItem.Codelist6Value != null ? historicalPaymentBookingSheetItem.Codelist6Value.Value : null),
				new DbStringParameter("codelist6ID", historicalPaymentBookingSheetItem.Codelist6Value != null ? PaymentItemCodelist6UniversalType.ToString() + "_" + historicalPaymentBookingSheetItem.Codelist6Value.CodelistItemInternalId.ToString() : null));
		}

		/// <summary>
		/// Writes one order item. The group name is the order type's codelist value (or null), the
		/// document id is the order number, and the value is the amount without VAT. A null order
		/// internal id is sent as 0.
		/// </summary>
		private void InsertEditablePaymentItemOrder(int paymentInternalId, int paymentItemId, EditablePaymentOrderItem editablePaymentOrderItem)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentOrderItemStatement, true,
				new DbIntParameter("orderInternalId", editablePaymentOrderItem.FinalOrder.OrderInternalId.GetValueOrDefault()),
				new DbIntParameter("orderRowInternalId", editablePaymentOrderItem.ReadOnlyOrderItem.OrderItemInternalId),
				new DbIntParameter("paymentId", paymentInternalId),
				new DbIntParameter("paymentItemId", paymentItemId),
				new DbStringParameter("paymentItemType", PaymentItemOrderType),
				new DbStringParameter("groupName", editablePaymentOrderItem.FinalOrder.Type != null ? editablePaymentOrderItem.FinalOrder.Type.Value : null),
				new DbStringParameter("documentId", editablePaymentOrderItem.FinalOrder.OrderNumber),
				new DbStringParameter("typeDescription",RefundTypeDescription),
				new DbDecimalParameter("value", editablePaymentOrderItem.ValueWithoutVAT),
				new DbIntParameter("budgetId", editablePaymentOrderItem.Budget != null ? editablePaymentOrderItem.Budget.BudgetInternalId : (int?)null),
				new DbIntParameter("budgetTerritoryId", editablePaymentOrderItem.Budget != null ? editablePaymentOrderItem.Budget.TerritoryInternalId : (int?)null),
				new DbStringParameter("codelist1", editablePaymentOrderItem.Codelist1Value != null ? editablePaymentOrderItem.Codelist1Value.Value : null),
				new DbStringParameter("codelist1ID", editablePaymentOrderItem.Codelist1Value != null ? PaymentItemCodelist1UniversalType.ToString() + "_" + editablePaymentOrderItem.Codelist1Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist2", editablePaymentOrderItem.Codelist2Value != null ? editablePaymentOrderItem.Codelist2Value.Value : null),
				new DbStringParameter("codelist2ID", editablePaymentOrderItem.Codelist2Value != null ? PaymentItemCodelist2UniversalType.ToString() + "_" + editablePaymentOrderItem.Codelist2Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist3", editablePaymentOrderItem.Codelist3Value != null ? editablePaymentOrderItem.Codelist3Value.Value : null),
				new DbStringParameter("codelist3ID", editablePaymentOrderItem.Codelist3Value != null ? PaymentItemCodelist3UniversalType.ToString() + "_" + editablePaymentOrderItem.Codelist3Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist4", editablePaymentOrderItem.Codelist4Value != null ? editablePaymentOrderItem.Codelist4Value.Value : null),
				new DbStringParameter("codelist4ID", editablePaymentOrderItem.Codelist4Value != null ? PaymentItemCodelist4UniversalType.ToString() + "_" + editablePaymentOrderItem.Codelist4Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist5", editablePaymentOrderItem.Codelist5Value != null ? editablePaymentOrderItem.Codelist5Value.Value : null),
				new DbStringParameter("codelist5ID", editablePaymentOrderItem.Codelist5Value != null ? PaymentItemCodelist5UniversalType.ToString() + "_" + editablePaymentOrderItem.Codelist5Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist6", editablePaymentOrderItem.Codelist6Value != null ? editablePaymentOrderItem.Codelist6Value.Value : null),
				new DbStringParameter("codelist6ID", editablePaymentOrderItem.Codelist6Value != null ? PaymentItemCodelist6UniversalType.ToString() + "_" + editablePaymentOrderItem.Codelist6Value.CodelistItemInternalId.ToString() : null));
		}

		/// <summary>
		/// Same parameters as the editable order item, but the payment and item ids come from the
		/// stored payment and its item.
		/// </summary>
		private void InsertHistoricalPaymentItemOrder(HistoricalPayment historicalPayment, HistoricalPaymentOrderItem historicalPaymentOrderItem)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentOrderItemStatement, true,
				new DbIntParameter("orderInternalId", historicalPaymentOrderItem.FinalOrder.OrderInternalId.GetValueOrDefault()),
				new DbIntParameter("orderRowInternalId", historicalPaymentOrderItem.ReadOnlyOrderItem.OrderItemInternalId),
				new DbIntParameter("paymentId", historicalPayment.PaymentInternalId),
				new DbIntParameter("paymentItemId", historicalPaymentOrderItem.PaymentItemInternalId),
				new DbStringParameter("paymentItemType", PaymentItemOrderType),
				new DbStringParameter("groupName", historicalPaymentOrderItem.FinalOrder.Type != null ? historicalPaymentOrderItem.FinalOrder.Type.Value : null),
				new DbStringParameter("documentId", historicalPaymentOrderItem.FinalOrder.OrderNumber),
				new DbStringParameter("typeDescription",RefundTypeDescription),
				new DbDecimalParameter("value", historicalPaymentOrderItem.ValueWithoutVAT),
				new DbIntParameter("budgetId", historicalPaymentOrderItem.Budget != null ? historicalPaymentOrderItem.Budget.BudgetInternalId : (int?)null),
				new DbIntParameter("budgetTerritoryId", historicalPaymentOrderItem.Budget != null ? historicalPaymentOrderItem.Budget.TerritoryInternalId : (int?)null),
				new DbStringParameter("codelist1", historicalPaymentOrderItem.Codelist1Value != null ? historicalPaymentOrderItem.Codelist1Value.Value : null),
				new DbStringParameter("codelist1ID", historicalPaymentOrderItem.Codelist1Value != null ? PaymentItemCodelist1UniversalType.ToString() + "_" + historicalPaymentOrderItem.Codelist1Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist2", historicalPaymentOrderItem.Codelist2Value != null ? historicalPaymentOrderItem.Codelist2Value.Value : null),
				new DbStringParameter("codelist2ID", historicalPaymentOrderItem.Codelist2Value != null ? PaymentItemCodelist2UniversalType.ToString() + "_" + historicalPaymentOrderItem.Codelist2Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist3", historicalPaymentOrderItem.Codelist3Value != null ? historicalPaymentOrderItem.Codelist3Value.Value : null),
				new DbStringParameter("codelist3ID", historicalPaymentOrderItem.Codelist3Value != null ? PaymentItemCodelist3UniversalType.ToString() + "_" + historicalPaymentOrderItem.Codelist3Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist4", historicalPaymentOrderItem.Codelist4Value != null ? historicalPaymentOrderItem.Codelist4Value.Value : null),
				new DbStringParameter("codelist4ID", historicalPaymentOrderItem.Codelist4Value != null ? PaymentItemCodelist4UniversalType.ToString() + "_" + historicalPaymentOrderItem.Codelist4Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist5", historicalPaymentOrderItem.Codelist5Value != null ? historicalPaymentOrderItem.Codelist5Value.Value : null),
				new DbStringParameter("codelist5ID", historicalPaymentOrderItem.Codelist5Value != null ? PaymentItemCodelist5UniversalType.ToString() + "_" + historicalPaymentOrderItem.Codelist5Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist6", historicalPaymentOrderItem.Codelist6Value != null ? historicalPaymentOrderItem.Codelist6Value.Value : null),
				new DbStringParameter("codelist6ID", historicalPaymentOrderItem.Codelist6Value != null ? PaymentItemCodelist6UniversalType.ToString() + "_" + historicalPaymentOrderItem.Codelist6Value.CodelistItemInternalId.ToString() : null));
		}

		/// <summary>
		/// Fills the order-named parameters with the compensation id and the compensated item id.
		/// The group name is the compensation type's value, the document id is the compensation
		/// number, and the type description is the refund text.
		/// </summary>
		private void InsertEditablePaymentCompensatedItem(int paymentInternalId, int paymentItemId, EditablePaymentCompensatedItem editablePaymentCompensatedItem)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentCompensationItemStatement, true,
				new DbIntParameter("orderInternalId", editablePaymentCompensatedItem.FinalCompensation.CompensationInternalId),
				new DbIntParameter("orderRowInternalId", editablePaymentCompensatedItem.ReadOnlyCompensatedItem.CompensatedItemInternalId),
				new DbIntParameter("paymentId", paymentInternalId),
				new DbIntParameter("paymentItemId", paymentItemId),
				new DbStringParameter("paymentItemType", PaymentItemCompensationType),
				new DbStringParameter("groupName", editablePaymentCompensatedItem.FinalCompensation.Type != null ? editablePaymentCompensatedItem.FinalCompensation.Type.Value : null),
				new DbStringParameter("documentId", editablePaymentCompensatedItem.FinalCompensation.CompensationNumber),
				new DbStringParameter("typeDescription",RefundTypeDescription),
				new DbDecimalParameter("value", editablePaymentCompensatedItem.ValueWithoutVAT),
				new DbIntParameter("budgetId", editablePaymentCompensatedItem.Budget != null ? editablePaymentCompensatedItem.Budget.BudgetInternalId : (int?)null),
				new DbIntParameter("budgetTerritoryId", editablePaymentCompensatedItem.Budget != null ? editablePaymentCompensatedItem.Budget.TerritoryInternalId : (int?)null),
				new DbStringParameter("codelist1", editablePaymentCompensatedItem.Codelist1Value != null ? editablePaymentCompensatedItem.Codelist1Value.Value : null),
				new DbStringParameter("codelist1ID", editablePaymentCompensatedItem.Codelist1Value != null ? PaymentItemCodelist1UniversalType.ToString() + "_" + editablePaymentCompensatedItem.Codelist1Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist2", editablePaymentCompensatedItem.Codelist2Value != null ? editablePaymentCompensatedItem.Codelist2Value.Value : null),
				new DbStringParameter("codelist2ID", editablePaymentCompensatedItem.Codelist2Value != null ? PaymentItemCodelist2UniversalType.ToString() + "_" + editablePaymentCompensatedItem.Codelist2Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist3", editablePaymentCompensatedItem.Codelist3Value != null ? editablePaymentCompensatedItem.Codelist3Value.Value : null),
				new DbStringParameter("codelist3ID", editablePaymentCompensatedItem.Codelist3Value != null ? PaymentItemCodelist3UniversalType.ToString() + "_" + editablePaymentCompensatedItem.Codelist3Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist4", editablePaymentCompensatedItem.Codelist4Value != null ? editablePaymentCompensatedItem.Codelist4Value.Value : null),
				new DbStringParameter("codelist4ID", editablePaymentCompensatedItem.Codelist4Value != null ? PaymentItemCodelist4UniversalType.ToString() + "_" + editablePaymentCompensatedItem.Codelist4Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist5", editablePaymentCompensatedItem.Codelist5Value != null ? editablePaymentCompensatedItem.Codelist5Value.Value : null),
				new DbStringParameter("codelist5ID", editablePaymentCompensatedItem.Codelist5Value != null ? PaymentItemCodelist5UniversalType.ToString() + "_" + editablePaymentCompensatedItem.Codelist5Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist6", editablePaymentCompensatedItem.Codelist6Value != null ? editablePaymentCompensatedItem.Codelist6Value.Value : null),
				new DbStringParameter("codelist6ID", editablePaymentCompensatedItem.Codelist6Value != null ? PaymentItemCodelist6UniversalType.ToString() + "_" + editablePaymentCompensatedItem.Codelist6Value.CodelistItemInternalId.ToString() : null));
		}

		/// <summary>
		/// Same as the editable compensation insert, with the payment and item ids taken from the
		/// stored records.
		/// </summary>
		private void InsertHistoricalPaymentCompensatedItem(HistoricalPayment historicalPayment, HistoricalPaymentCompensatedItem historicalPaymentCompensatedItem)
		{
			DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentCompensationItemStatement, true,
				new DbIntParameter("orderInternalId", historicalPaymentCompensatedItem.FinalCompensation.CompensationInternalId),
				new DbIntParameter("orderRowInternalId", historicalPaymentCompensatedItem.ReadOnlyCompensatedItem.CompensatedItemInternalId),
				new DbIntParameter("paymentId", historicalPayment.PaymentInternalId),
				new DbIntParameter("paymentItemId", historicalPaymentCompensatedItem.PaymentItemInternalId),
				new DbStringParameter("paymentItemType", PaymentItemCompensationType),
				new DbStringParameter("groupName", historicalPaymentCompensatedItem.FinalCompensation.Type != null ? historicalPaymentCompensatedItem.FinalCompensation.Type.Value : null),
				new DbStringParameter("documentId", historicalPaymentCompensatedItem.FinalCompensation.CompensationNumber),
				new DbStringParameter("typeDescription",RefundTypeDescription),
				new DbDecimalParameter("value", historicalPaymentCompensatedItem.ValueWithoutVAT),
				new DbIntParameter("budgetId", historicalPaymentCompensatedItem.Budget != null ? historicalPaymentCompensatedItem.Budget.BudgetInternalId : (int?)null),
				new DbIntParameter("budgetTerritoryId", historicalPaymentCompensatedItem.Budget != null ? historicalPaymentCompensatedItem.Budget.TerritoryInternalId : (int?)null),
				new DbStringParameter("codelist1", historicalPaymentCompensatedItem.Codelist1Value != null ? historicalPaymentCompensatedItem.Codelist1Value.Value : null),
				new DbStringParameter("codelist1ID", historicalPaymentCompensatedItem.Codelist1Value != null ? PaymentItemCodelist1UniversalType.ToString() + "_" + historicalPaymentCompensatedItem.Codelist1Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist2", historicalPaymentCompensatedItem.Codelist2Value != null ? historicalPaymentCompensatedItem.Codelist2Value.Value : null),
				new DbStringParameter("codelist2ID", historicalPaymentCompensatedItem.Codelist2Value != null ? PaymentItemCodelist2UniversalType.ToString() + "_" + historicalPaymentCompensatedItem.Codelist2Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist3", historicalPaymentCompensatedItem.Codelist3Value != null ? historicalPaymentCompensatedItem.Codelist3Value.Value : null),
				new DbStringParameter("codelist3ID", historicalPaymentCompensatedItem.Codelist3Value != null ? PaymentItemCodelist3UniversalType.ToString() + "_" + historicalPaymentCompensatedItem.Codelist3Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist4", historicalPaymentCompensatedItem.Codelist4Value != null ? historicalPaymentCompensatedItem.Codelist4Value.Value : null),
				new DbStringParameter("codelist4ID", historicalPaymentCompensatedItem.Codelist4Value != null ? PaymentItemCodelist4UniversalType.ToString() + "_" + historicalPaymentCompensatedItem.Codelist4Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist5", historicalPaymentCompensatedItem.Codelist5Value != null ? historicalPaymentCompensatedItem.Codelist5Value.Value : null),
				new DbStringParameter("codelist5ID", historicalPaymentCompensatedItem.Codelist5Value != null ? PaymentItemCodelist5UniversalType.ToString() + "_" + historicalPaymentCompensatedItem.Codelist5Value.CodelistItemInternalId.ToString() : null),
				new DbStringParameter("codelist6", historicalPaymentCompensatedItem.Codelist6Value != null ? historicalPaymentCompensatedItem.Codelist6Value.Value : null),
				new DbStringParameter("codelist6ID", historicalPaymentCompensatedItem.Codelist6Value != null ? PaymentItemCodelist6UniversalType.ToString() + "_" + historicalPaymentCompensatedItem.Codelist6Value.CodelistItemInternalId.ToString() : null));
		}

		/// <summary>
		/// Writes exactly three tax rows for one item, one per customer VAT level, whether or not
		/// the second and third rates and values are null. Each row repeats the product VAT level
		/// and its codelist id, and pairs one customer level with the matching rate and value. The
		/// VAT levels come from GetPaymentTaxesStatement, matched on headerInternalId and
		/// itemInternalId against OrderRow.
		/// </summary>
		private void InsertPaymentItemTaxes(int paymentInternalId, int paymentItemInternalId, int headerInternalId, int itemInternalId, decimal? vatRate, decimal? vatValue, decimal? vatRate2, decimal? vatValue2, decimal? vatRate3, decimal? vatValue3)
		{
			// Reads only the first row of the lookup. The using block disposes the result once the
			// three inserts have run.
			using (var data = DatabaseContext.Current.Database.ExecuteQueryTopOne(GetPaymentTaxesStatement, true, new DbIntParameter("orderId", headerInternalId), new DbIntParameter("orderItemId", itemInternalId),
				new DbIntParameter("productVatLevel", ProductVatLevelUniversalType),
				new DbIntParameter("customerVatLevel", CustomerVatLevelUniversalType),
				new DbIntParameter("customerVatLevel2", CustomerVatLevel2UniversalType),
				new DbIntParameter("customerVatLevel3", CustomerVatLevel3UniversalType)))
			{

				// These are the text parameters of the matched codelist items. A null value here
				// is stored as '0' by the insert statement.
				var productVatLevel = data.GetStringValue("ProductVatLevel1", true);
				var customerVatLevel = data.GetStringValue("CustomerVatLevel1", true);
				var customerVatLevel2 = data.GetStringValue("CustomerVatLevel2", true);
				var customerVatLevel3 = data.GetStringValue("CustomerVatLevel3", true);

				// These are the "CL_ID_CL_KEY" strings built in SQL. They are written as given, so
				// a missing codelist match gives a null id.
				var productVatCodelistInternalId = data.GetStringValue("ProductVatCodelistInternalId", true);
				var customerVatLevelCodelistInternalId = data.GetStringValue("CustomerVatLevelCodelistInternalId", true);
				var customerVatLevelCodelistInternalId2 = data.GetStringValue("CustomerVatLevelCodelistInternalId2", true);
				var customerVatLevelCodelistInternalId3 = data.GetStringValue("CustomerVatLevelCodelistInternalId3", true);

				// The first row pairs customer VAT level 1 and its codelist id with vatRate and
				// vatValue.
				DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentTaxesStatement, true,
				new DbIntParameter("paymentInternalId", paymentInternalId),
				new DbIntParameter("paymentItemInternalId", paymentItemInternalId),
				new DbStringParameter("productVatLevel", productVatLevel),
				new DbStringParameter("customerVatLevel", customerVatLevel),
				new DbDecimalParameter("taxPercentage", vatRate),
				new DbDecimalParameter("taxValue", vatValue),
				new DbStringParameter("productVatCodelistInternalId", productVatCodelistInternalId),
				new DbStringParameter("customerVatLevelCodelistInternalId", customerVatLevelCodelistInternalId));

				// The second row pairs customer VAT level 2 with vatRate2 and vatValue2, and keeps
				// the same product level and product codelist id.
				DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentTaxesStatement, true,
					new DbIntParameter("paymentInternalId", paymentInternalId),
					new DbIntParameter("paymentItemInternalId", paymentItemInternalId),
					new DbStringParameter("productVatLevel", productVatLevel),
					new DbStringParameter("customerVatLevel", customerVatLevel2),
					new DbDecimalParameter("taxPercentage", vatRate2),
					new DbDecimalParameter("taxValue", vatValue2),
					new DbStringParameter("productVatCodelistInternalId", productVatCodelistInternalId),
					new DbStringParameter("customerVatLevelCodelistInternalId", customerVatLevelCodelistInternalId2));

				// The third row pairs customer VAT level 3 with vatRate3 and vatValue3. A null
				// rate or value is stored as null, not skipped.
				DatabaseContext.Current.Database.ExecuteNonQuery(InsertPrintingPaymentTaxesStatement, true,
					new DbIntParameter("paymentInternalId", paymentInternalId),
					new DbIntParameter("paymentItemInternalId", paymentItemInternalId),
					new DbStringParameter("productVatLevel", productVatLevel),
					new DbStringParameter("customerVatLevel", customerVatLevel3),
					new DbDecimalParameter("taxPercentage", vatRate3),
					new DbDecimalParameter("taxValue", vatValue3),
					new DbStringParameter("productVatCodelistInternalId", productVatCodelistInternalId),
					new DbStringParameter("customerVatLevelCodelistInternalId", customerVatLevelCodelistInternalId3));
			}
		}

		/// <summary>
		/// Returns the FinalizedDate for the five booking sheet order types listed, and null for
		/// any other type. The result becomes the item's document id.
		/// </summary>
		private DateTime? GetCreationDateOfCurrentBookinSheetOrder(BookingSheets.Order.BookingSheetOrder bookingSheetOrder)
		{
			DateTime? result = null;

			// Each case casts to the class for its Type. An order whose Type does not match its
			// runtime class throws InvalidCastException instead of returning null.
			switch (bookingSheetOrder.Type)
			{
				case BookingSheetType.FinalConfirmedSuggested:
					result = ((BookingSheets.Order.FinalConfirmedSuggestedBookingSheetOrder)bookingSheetOrder).FinalizedDate;
					break;
				case BookingSheetType.ConfirmedSuggested:
					result = ((BookingSheets.Order.ConfirmedSuggestedBookingSheetOrder)bookingSheetOrder).FinalizedDate;
					break;
				case BookingSheetType.FinalOfficial:
					result = ((BookingSheets.Order.FinalOfficialBookingSheetOrder)bookingSheetOrder).FinalizedDate;
					break;
				case BookingSheetType.FinalSuggested:
					result = ((BookingSheets.Order.FinalSuggestedBookingSheetOrder)bookingSheetOrder).FinalizedDate;
					break;
				case BookingSheetType.Official:
					result = ((BookingSheets.Order.OfficialBookingSheetOrder)bookingSheetOrder).FinalizedDate;
					break;

			}

			// Stays null for any type not listed above, so those booking sheet items print no
			// document id.
			return result;
		}
	}
}
