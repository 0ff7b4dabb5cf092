/*
 * Fills the printing tables PrintingStockMovesView and PrintingStockMoveItemsView with one
 * point-of-sale material movement so that it can be printed. Each of the three Save overloads
 * follows the same pattern inside one ExecuteWithinTransaction call. It first clears both tables,
 * then writes a single header row, then writes the item rows. The delivery and pickup overloads
 * take every value from an unsaved editable movement, keyed by its temporary string id, and build
 * each item row through the static helpers at the end. The overload for a stored movement instead
 * copies header and items straight from ProdMove and ProdMoveRow with insert-select statements
 * keyed by the integer id.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.PosMaterials.Repository
{
   /// <summary>
   ///   This class is specifically used to initialise the printing tables with data required to print
   ///   a pos material movement.
   ///   Typically, this class will be used during the saving of an activity document.
   /// </summary>   
   internal class PosMaterialPrintingRepository
   {
      #region SQL statements

      /// <summary>
      /// Header insert used for unsaved delivery and pickup movements. Only these columns are bound
      /// from parameters: the id, type, both dates, status, user, customer, appointment, the three
      /// reserved fields and the note. Every other column is written as a literal null. As a
      /// result, stock, description, route, link, replenishment, compensation and signature columns
      /// stay empty on printouts of movements that are not yet stored.
      /// </summary>
      private const string InserStockMoveViewStatement =
         @"
         insert into PrintingStockMovesView
            (
               ""Stock move internal id"",               
               ""Stock move id"",                         
               ""Stock move type"",                   
               ""Stock move date"", 
               ""Stock move proposed date"",              
               ""Stock move status"",
               ""Stock move description"",        
               ""Stock internal id"",                   
               ""User internal id"",            
               ""Customer internal id"",                
               ""Appointment internal id"",
               ""Warehouse clerk internal id"",
               ""Stock move reserved text"",             
               ""Stock move reserved number"",          
               ""Stock move reserved decimal number"",    
               ""Replenishment order internal id"",     
               ""Compensation internal id"",
               ""Stock move link GUID"",
               ""Route name"",
               ""Route number"",
               ""User signature"",
               ""User signature text"",
               ""Stock move note"",
               ""Route internal id"" 
            )
         Values
            (
               @internalId,               
               null,                         
               @type,                   
               @date,
               @proposeddate,             
               @status,
               null,        
               null,                   
               @userId,            
               @customerId,                
               @appointmentId,              
               null,
               @textField,             
               @integerField,          
               @decimalField,    
               null,     
               null,
               null,
               null,
               null,
               null,
               null,
               @note,
               null
            )";

      /// <summary>
      /// Item insert for unsaved movements, executed once per item. The two stock move reason
      /// columns are always written as null here, and only the take away reason is taken from the
      /// item. The codelist id parameters carry the text built by GetCodelistId, so they have the
      /// same shape as the ids produced by the stored-movement statement.
      /// </summary>
      private const string InserStockMoveRowViewStatement =
         @"
         insert into PrintingStockMoveItemsView
            (
               ""Stock move internal id"",
               ""Stock move item internal id"",
               ""Product quantity"",
               ""Product serial number"",
               ""Product TAG number"",
               ""Product internal id"",
               ""Stock move item codelist 1"",
               ""Stock move item codelist 1 internal id"",
               ""Stock move item codelist 2"",
               ""Stock move item codelist 2 internal id"",
               ""Stock move item codelist 3"",
               ""Stock move item codelist 3 internal id"",
               ""Stock move item codelist 4"",
               ""Stock move item codelist 4 internal id"",
               ""Stock move item codelist 5"",
               ""Stock move item codelist 5 internal id"",
               ""Stock move item codelist 6"",
               ""Stock move item codelist 6 internal id"",
               ""Take away reason"",
               ""Take away reason internal id"",
               ""Stock move item photo storage filename"",
               ""Stock move item note"",
               ""Stock move reason"",
               ""Stock move reason internal id""	  
            )
         Values
            (
               @moveInternalId,               
               @itemId,
               @quantity,
               @serialNumber,
               @tagNumber,
               @productId,
               @codelist1,
               @codelist1Id,
               @codelist2,
               @codelist2Id,
               @codelist3,
               @codelist3Id,
               @codelist4,
               @codelist4Id,
               @codelist5,
               @codelist5Id,
               @codelist6,
               @codelist6Id,
               @reason,
               @reasonId,
               @photo,
               @note,
               null,
               null
            )";

      /// <summary>
      /// Copies one ProdMove row, together with its Route, into the header table. In an
      /// insert-select, values go to the target columns by their position in the select list, not
      /// by alias. The order of the select expressions therefore decides where each value lands,
      /// and both lists must be reordered together. The left join keeps the header when the
      /// movement has no route, leaving the route columns null. If no ProdMove row has the given
      /// id, nothing is inserted.
      /// </summary>
      private const string InitPrintingStockMovesViewForPosMaterialMovementStatement =
         @"
         insert into PrintingStockMovesView(
               ""Stock move internal id"",               
               ""Stock move id"",                         
               ""Stock move type"",                   
               ""Stock move date"",
               ""Stock move proposed date"",             
               ""Stock move status"",
               ""Stock move description"",        
               ""Stock internal id"",                   
               ""User internal id"",            
               ""Customer internal id"",                
               ""Appointment internal id"",              
               ""Stock move reserved text"",             
               ""Stock move reserved number"",          
               ""Stock move reserved decimal number"",    
               ""Stock move link GUID"",
               ""Route name"",
               ""Route number"", 
               ""Replenishment order internal id"",     
               ""Compensation internal id"",
               ""User signature"",
               ""User signature text"",
               ""Stock move note"",
               ""Route internal id"")
       select ProdMove.PM_TID as ""Stock move internal id"",     
              ProdMove.PM_ID as ""Stock move id"",    	
              ProdMove.PM_IntType as ""Stock move type"",
              ProdMove.PM_Date as ""Stock move date"",
              ProdMove.PM_ProposedDate as ""Stock move proposed date"",
              ProdMove.PM_Status as ""Stock move status"",                   
              ProdMove.PM_Desc as ""Stock move description"",       	  
              ProdMove.STO_ID as ""Stock internal id"",	       	      	 	
              ProdMove.USR_ID as ""Bill to internal id"",
              ProdMove.CUS_ID as ""Ship to internal id"",
              ProdMove.APP_ID as ""Payer internal id"",
              ProdMove.PM_TReserved as ""OStock move reserved text"",
              ProdMove.PM_LReserved as ""Stock move reserved number"",	
              ProdMove.PM_NReserved as ""Stock move reserved decimal number"",  	
              ProdMove.PM_ProdMoveLinkID as [Stock move link GUID],
              Route.ROU_Name as ""Route name"", 
              Route.ROU_Number as ""Route number"",
              ProdMove.PM_ReplenishmentID as ""Replenishment order internal id"",       	
              ProdMove.PM_CompensationID as ""Compensation internal id"",
              ProdMove.PM_Signature as ""User signature"",
              ProdMove.PM_SignatureText as ""User signature text"",
              ProdMove.PM_Note as ""Stock move note"",
              Route.ROU_ID as ""Route internal id""
        from  ProdMove as ProdMove        
         left join Route
           on    Route.ROU_ID  = ProdMove.ROU_ID
        where ProdMove.PM_TID = @prodMoveInternalId";

      /// <summary>
      /// Copies only those rows of the stored movement whose quantity is above zero; rows with zero
      /// or negative quantity are never printed. Each codelist join matches the codelist id passed
      /// in as a parameter and the key stored on the row. Because the joins are outer joins, a row
      /// without that value still prints, with null columns. Internal ids are built as id,
      /// underscore, key, so list 12 with key 3 gives 12_3. The stock move reason takes its
      /// codelist id from the row itself rather than from a parameter.
      /// </summary>
      private const string InitPrintingStockMoveItemsViewForPosMaterialMovementStatement =
         @"
         insert into PrintingStockMoveItemsView(
            ""Stock move internal id"",
            ""Stock move item internal id"",
            ""Product quantity"",
            ""Product serial number"",
            ""Product TAG number"",
            ""Product internal id"",
            ""Stock move item codelist 1"",
            ""Stock move item codelist 1 internal id"",
            ""Stock move item codelist 2"",
            ""Stock move item codelist 2 internal id"",
            ""Stock move item codelist 3"",
            ""Stock move item codelist 3 internal id"",
            ""Stock move item codelist 4"",
            ""Stock move item codelist 4 internal id"",
            ""Stock move item codelist 5"",
            ""Stock move item codelist 5 internal id"",
            ""Stock move item codelist 6"",
            ""Stock move item codelist 6 internal id"",
            ""Take away reason"",
            ""Take away reason internal id"",
            ""Stock move item photo storage filename"",
            ""Stock move item note"",
            ""Stock move reason"",
            ""Stock move reason internal id""	  
         )
        select ProdMoveRow.PM_TID as ""Stock move internal id"",	
           ProdMoveRow.PMR_Row as ""Stock move item internal id"",
           ProdMoveRow.PMR_Quantity as ""Product quantity"",
           ProdMoveRow.PMR_SerialNumber as ""Product serial number"",
           ProdMoveRow.PMR_TagNumber as ""Product TAG number"",
           ProdMoveRow.PRD_ID as ""Product internal id"",                                    	
           Codelist_CL1.CL_TParam as ""Stock move item codelist 1"",
           cast(Codelist_CL1.CL_ID as varchar(5)) || '_' || cast(Codelist_CL1.CL_KEY as varchar(5)) as ""Stock move item codelist 1 internal id"",
           Codelist_CL2.CL_TParam as ""Stock move item codelist 2"",
           cast(Codelist_CL2.CL_ID as varchar(5)) || '_' || cast(Codelist_CL2.CL_KEY as varchar(5)) as ""Stock move item codelist 2 internal id"",
           Codelist_CL3.CL_TParam as ""Stock move item codelist 3"",
           cast(Codelist_CL3.CL_ID as varchar(5)) || '_' || cast(Codelist_CL3.CL_KEY as varchar(5)) as ""Stock move item codelist 3 internal id"",
           Codelist_CL4.CL_TParam as ""Stock move item codelist 4"",
           cast(Codelist_CL4.CL_ID as varchar(5)) || '_' || cast(Codelist_CL4.CL_KEY as varchar(5)) as ""Stock move item codelist 4 internal id"",
           Codelist_CL5.CL_TParam as ""Stock move item codelist 5"",
           cast(Codelist_CL5.CL_ID as varchar(5)) || '_' || cast(Codelist_CL5.CL_KEY as varchar(5)) as ""Stock move item codelist 5 internal id"",
           Codelist_CL6.CL_TParam as ""Stock move item codelist 6"",
           cast(Codelist_CL6.CL_ID as varchar(5)) || '_' || cast(Codelist_CL6.CL_KEY as varchar(5)) as ""Stock move item codelist 6 internal id"",	
           Codelist_Reason.CL_TParam as ""Take away reason"",
           cast(Codelist_Reason.CL_ID as varchar(5)) || '_' || cast(Codelist_Reason.CL_KEY as varchar(5)) as ""Take away reason internal id"",           
           ProdMoveRow.PMR_Photo_StorageFileName as ""Stock move item photo storage filename"",
           ProdMoveRow.PMR_Note as ""Stock move item note"",
           ReasonCodelist.CL_TParam as ""Stock move reason"",
           cast(ReasonCodelist.CL_ID as varchar(5)) || '_' || cast(ReasonCodelist.CL_KEY as varchar(5)) as ""Stock move reason internal id""
        from  ProdMoveRow as ProdMoveRow         
               left outer join Codelist as Codelist_Reason
                 on     Codelist_Reason.CL_ID = @reasonId                            
                    and Codelist_Reason.CL_KEY = ProdMoveRow.PMR_TakeAwayReason
               left outer join Codelist as Codelist_CL1
                 on     Codelist_CL1.CL_ID = @codelist1Id
                    and Codelist_CL1.CL_KEY = ProdMoveRow.PMR_CL1
               left outer join Codelist as Codelist_CL2
                 on     Codelist_CL2.CL_ID = @codelist2Id
                    and Codelist_CL2.CL_KEY = ProdMoveRow.PMR_CL2
               left outer join Codelist as Codelist_CL3
                 on     Codelist_CL3.CL_ID = @codelist3Id
                    and Codelist_CL3.CL_KEY = ProdMoveRow.PMR_CL3
               left outer join Codelist as Codelist_CL4
                 on     Codelist_CL4.CL_ID = @codelist4Id
                    and Codelist_CL4.CL_KEY = ProdMoveRow.PMR_CL4
               left outer join Codelist as Codelist_CL5
                 on     Codelist_CL5.CL_ID = @codelist5Id
                    and Codelist_CL5.CL_KEY = ProdMoveRow.PMR_CL5
               left outer join Codelist as Codelist_CL6
                 on     Codelist_CL6.CL_ID = @codelist6Id
                    and Codelist_CL6.CL_KEY = ProdMoveRow.PMR_CL6      
               left outer join Codelist as ReasonCodelist
                     on    ReasonCodelist.CL_ID = ProdMoveRow.CL_ID_Reason
                       and ReasonCodelist.CL_KEY = ProdMoveRow.CL_Key_Reason               
   where ProdMoveRow.PM_TID = @prodMoveInternalId
          and ProdMoveRow.PMR_Quantity > 0";

      /// <summary>
      /// Neither delete has a where clause, so each one removes every row in its table, not only
      /// the rows of one movement.
      /// </summary>
      private const string DeletePrintingStockMovesViewStatement =
         @"
         delete from PrintingStockMovesView";

      private const string DeletePrintingStockMoveItemsViewStatement =
         @"
         delete from PrintingStockMoveItemsView";

      #endregion

      /// <summary>
      /// Saves an unsaved delivery movement for printing. Header and items share the temporary id,
      /// so the printed items belong to the header just written. Items are numbered 1, 2, 3 and so
      /// on in the enumeration order of AllPosMaterialMovementItems. A movement with no items
      /// produces only the header row.
      /// </summary>
      internal void Save(EditablePosMaterialDeliveryMovement editablePosMaterialDeliveryMovement, CustomerActivity activity) {
         string posMaterialMovementId = editablePosMaterialDeliveryMovement.TemporaryPosMaterialInternalId;

         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () => {
                 // Clearing first leaves the tables holding just this one movement once the save
                 // completes.
                 DeleteOldPrintingData();
                 InsertDeliveryMoveToView(editablePosMaterialDeliveryMovement, activity);
                 
                 // The counter restarts at 1 on every save and fills the stock move item internal
                 // id column; it is a print position, not a stored row key.
                 int itemId = 1;      
                 foreach (EditablePosMaterialDeliveryMovementItem item in editablePosMaterialDeliveryMovement.DeliveryItems.AllPosMaterialMovementItems) {
                    InserStockMoveRowToView(posMaterialMovementId, itemId, item);
                    itemId++;
                 }
              });
      }

      /// <summary>
      /// Pickup counterpart of the delivery save. It writes the header through
      /// InsertPickupMoveToView and the items from PickupItems, which, unlike delivery items, yield
      /// a take away reason in GetTakeReason.
      /// </summary>
      internal void Save(EditablePosMaterialPickupMovement editablePosMaterialPickupMovement, CustomerActivity activity) {
         string posMaterialMovementId = editablePosMaterialPickupMovement.TemporaryPosMaterialInternalId;

         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () => {
               DeleteOldPrintingData();
               InsertPickupMoveToView(editablePosMaterialPickupMovement, activity);
                     
               int itemId = 1;      
               foreach (EditablePosMaterialPickupMovementItem item in editablePosMaterialPickupMovement.PickupItems.AllPosMaterialMovementItems) {
                  InserStockMoveRowToView(posMaterialMovementId, itemId, item);
                  itemId++;
               }
            });
      }

      /// <summary>
      /// Saves a movement that already exists in ProdMove and ProdMoveRow, reading everything from
      /// the database by its integer id rather than from memory. The header and item copies use the
      /// same id. If that id matches no stored movement, both tables end up empty after the clear.
      /// </summary>
      internal void Save(PosMaterialMovement posMaterialMovement, CustomerActivity activity) {
         DatabaseContext.Current.Database.ExecuteWithinTransaction(
            () => {
               DeleteOldPrintingData();
               InitPrintingStockMovesViewForPosMaterialMovement(posMaterialMovement.PosMaterialMovementInternalId);
               InitPrintingStockMoveItemsViewForPosMaterialMovement(posMaterialMovement.PosMaterialMovementInternalId);
            });
      }

      #region Private methods

      /// <summary>
      /// The date column receives the current time from CurrentDateTime at the moment of printing,
      /// while the proposed date comes from the movement. The type is turned into its stored
      /// identifier by PosMaterialMovementTypeToDbValueConverter. The status is the class-level
      /// StatusIdentifier of the pickup movement type, not a value taken from the instance.
      /// </summary>
      private void InsertPickupMoveToView(
         EditablePosMaterialPickupMovement editablePosMaterialPickupMovement, 
         CustomerActivity activity
      ) {
         string posMaterialMovementId = editablePosMaterialPickupMovement.TemporaryPosMaterialInternalId;

         var moveTypeConverter = new PosMaterialMovementTypeToDbValueConverter();                  
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InserStockMoveViewStatement, true,
            new DbStringParameter("internalId", posMaterialMovementId, true), 
            new DbStringParameter("type", moveTypeConverter.GetDbIdentifier(editablePosMaterialPickupMovement.Type), true),
            new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()), 
            new DbDateParameter("proposeddate", editablePosMaterialPickupMovement.ProposedDate),
            new DbStringParameter("status", EditablePosMaterialPickupMovement.StatusIdentifier, true), 
            new DbIntParameter("userId", activity.User.UserInternalId), 
            new DbIntParameter("customerId", activity.Customer.CustomerInternalId),                  
            new DbIntParameter("appointmentId", activity.GetActivityInternalId()),                  
            new DbStringParameter("textField", editablePosMaterialPickupMovement.TextField, true), 
            new DbIntParameter("integerField", editablePosMaterialPickupMovement.IntegerField), 
            new DbDecimalParameter("decimalField", editablePosMaterialPickupMovement.DecimalField),
            new DbStringParameter("note", editablePosMaterialPickupMovement.Note, true)
         );
      }

      /// <summary>
      /// Mirrors InsertPickupMoveToView parameter for parameter, using the delivery movement and
      /// EditablePosMaterialDeliveryMovement.StatusIdentifier. Any change to the header columns has
      /// to be made in both methods and in the header insert statement.
      /// </summary>
      private void InsertDeliveryMoveToView(
         EditablePosMaterialDeliveryMovement editablePosMaterialDeliveryMovement, 
         CustomerActivity activity
      ) {
         string posMaterialMovementId = editablePosMaterialDeliveryMovement.TemporaryPosMaterialInternalId;

         var moveTypeConverter = new PosMaterialMovementTypeToDbValueConverter();                  
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InserStockMoveViewStatement, true,
            new DbStringParameter("internalId", posMaterialMovementId, true), 
            new DbStringParameter("type", moveTypeConverter.GetDbIdentifier(editablePosMaterialDeliveryMovement.Type), true), 
            new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()), 
            new DbDateParameter("proposeddate", editablePosMaterialDeliveryMovement.ProposedDate),
            new DbStringParameter("status", EditablePosMaterialDeliveryMovement.StatusIdentifier, true), 
            new DbIntParameter("userId", activity.User.UserInternalId), 
            new DbIntParameter("customerId", activity.Customer.CustomerInternalId),                  
            new DbIntParameter("appointmentId", activity.GetActivityInternalId()),                  
            new DbStringParameter("textField", editablePosMaterialDeliveryMovement.TextField, true), 
            new DbIntParameter("integerField", editablePosMaterialDeliveryMovement.IntegerField), 
            new DbDecimalParameter("decimalField", editablePosMaterialDeliveryMovement.DecimalField),
            new DbStringParameter("note", editablePosMaterialDeliveryMovement.Note, true)
         );
      }

      /// <summary>
      /// The single integer parameter feeds the where clause, so at most the rows of one ProdMove
      /// id are copied.
      /// </summary>
      private void InitPrintingStockMovesViewForPosMaterialMovement(int posMaterialMovementInternalId) {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InitPrintingStockMovesViewForPosMaterialMovementStatement, true,
            new DbIntParameter("prodMoveInternalId", posMaterialMovementInternalId));
      }

      /// <summary>
      /// Builds one item row. Each of the six codelists, and the take away reason, supplies two
      /// parameters: the display value and the id text from GetCodelistId. Both are null when that
      /// value is absent on the item. Quantity, serial number, tag number and photo come from
      /// helpers that cast the item according to its serial number type and movement type.
      /// </summary>
      private void InserStockMoveRowToView(string temporaryPosMaterialInternalId, int rowId, EditablePosMaterialMovementItem item) {
         // Fetched once and reused, so both reason parameters come from the same codelist item.
         var takeReason = GetTakeReason(item);

         DatabaseContext.Current.Database.ExecuteNonQuery(
              InserStockMoveRowViewStatement, true,
              new DbStringParameter("moveInternalId", temporaryPosMaterialInternalId, true),                     
              new DbIntParameter("itemId", rowId),
              new DbDecimalParameter("quantity", GetMovementItemQuantity(item)),                 
              new DbStringParameter("serialNumber", GetMovementItemSerialNumber(item), true),
              new DbStringParameter("tagNumber", GetMovementItemTagNumber(item), true),
              new DbIntParameter("productId", item.Product.ProductInternalId),
              new DbStringParameter("codelist1", item.Codelist1Value != null ? item.Codelist1Value.Value : null, true),
              new DbStringParameter("codelist1Id", item.Codelist1Value != null ? GetCodelistId(item.Codelist1Value) : null, true),
              new DbStringParameter("codelist2", item.Codelist2Value != null ? item.Codelist2Value.Value : null, true),
              new DbStringParameter("codelist2Id", item.Codelist2Value != null ? GetCodelistId(item.Codelist2Value) : null, true),
              new DbStringParameter("codelist3", item.Codelist3Value != null ? item.Codelist3Value.Value : null, true),
              new DbStringParameter("codelist3Id", item.Codelist3Value != null ? GetCodelistId(item.Codelist3Value) : null, true),
              new DbStringParameter("codelist4", item.Codelist4Value != null ? item.Codelist4Value.Value : null, true),
              new DbStringParameter("codelist4Id", item.Codelist4Value != null ? GetCodelistId(item.Codelist4Value) : null, true),
              new DbStringParameter("codelist5", item.Codelist5Value != null ? item.Codelist5Value.Value : null, true),
              new DbStringParameter("codelist5Id", item.Codelist5Value != null ? GetCodelistId(item.Codelist5Value) : null, true),
              new DbStringParameter("codelist6", item.Codelist6Value != null ? item.Codelist6Value.Value : null, true),
              new DbStringParameter("codelist6Id", item.Codelist6Value != null ? GetCodelistId(item.Codelist6Value) : null, true),              
              new DbStringParameter("reason", takeReason != null ? takeReason.Value : null, true),
              new DbStringParameter("reasonId", takeReason != null ? GetCodelistId(takeReason) : null, true),
              new DbStringParameter("photo", GetMovementItemImage(item), true),
              new DbStringParameter("@note", item.Note, true)
         );
      }

      /// <summary>
      /// The CodelistItemId enum values, cast to int, choose which codelist each join in the item
      /// statement reads from, while ProdMoveRow supplies the key within that codelist.
      /// </summary>
      private void InitPrintingStockMoveItemsViewForPosMaterialMovement(int posMaterialMovementInternalId) {
         DatabaseContext.Current.Database.ExecuteNonQuery(
            InitPrintingStockMoveItemsViewForPosMaterialMovementStatement, true,
            new DbIntParameter("prodMoveInternalId", posMaterialMovementInternalId),
            new DbIntParameter("reasonId", (int)CodelistItemId.PosMaterialMovementItemReason),
            new DbIntParameter("codelist1Id", (int)CodelistItemId.PosMaterialMovementItemCodelist1),
            new DbIntParameter("codelist2Id", (int)CodelistItemId.PosMaterialMovementItemCodelist2),
            new DbIntParameter("codelist3Id", (int)CodelistItemId.PosMaterialMovementItemCodelist3),
            new DbIntParameter("codelist4Id", (int)CodelistItemId.PosMaterialMovementItemCodelist4),
            new DbIntParameter("codelist5Id", (int)CodelistItemId.PosMaterialMovementItemCodelist5),
            new DbIntParameter("codelist6Id", (int)CodelistItemId.PosMaterialMovementItemCodelist6));
      }

      /// <summary>
      /// Item rows are removed before header rows. Both deletes run unconditionally, even when the
      /// tables are already empty.
      /// </summary>
      private void DeleteOldPrintingData() {
         DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingStockMoveItemsViewStatement, false);         
         DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingStockMovesViewStatement, false);
      }

      #endregion

      #region Helper methods

      /// <summary>
      /// Joins the codelist id and the item id with an underscore, so codelist 12 and item 3 give
      /// 12_3. This matches the text the SQL path builds with cast and concatenation.
      /// </summary>
      private static string GetCodelistId(CodelistItem codelistItem) {
         return string.Format("{0}_{1}", codelistItem.CodelistInternalId, codelistItem.CodelistItemInternalId);
      }

      /// <summary>
      /// Items with a serial number always count as 1. Items without one take Quantity from their
      /// concrete delivery or pickup class, chosen by movement type. For example, a delivery item
      /// without serial number holding quantity 3 yields 3, while a serial-numbered pickup item
      /// yields 1. Movement types other than these four keep the default of 1. If the runtime type
      /// does not match the flags, the cast throws InvalidCastException.
      /// </summary>
      private static decimal GetMovementItemQuantity(EditablePosMaterialMovementItem item) {
         decimal quantity = decimal.One;
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest) {
               quantity = ((EditablePosMaterialDeliveryMovementItemWithoutSerialNumber) item).Quantity;
               return quantity;
            }            
         }
         // Reached for pickup-type items, for serial-numbered items, or for other movement types.
         // Only unserialised pickup and pickup request items change the default here.
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithoutSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest) {
               quantity = ((EditablePosMaterialPickupMovementItemWithoutSerialNumber) item).Quantity;
            }
         }

         return quantity;
      }

      /// <summary>
      /// Only serial-numbered items have a serial number. Items counted by quantity return null,
      /// which leaves the column null on their printed row.
      /// </summary>
      private static string GetMovementItemSerialNumber(EditablePosMaterialMovementItem item) {
         string serialNumber = null;
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest) {
               serialNumber = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber) item).SerialNumber;
               return serialNumber;
            }            
         }
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest) {
               serialNumber = ((EditablePosMaterialPickupMovementItemWithSerialNumber) item).SerialNumber;
            }
         }

         return serialNumber;
      }

      /// <summary>
      /// Follows the same casts as the serial number. Only serial-numbered delivery or pickup items
      /// yield a tag number; all others yield null.
      /// </summary>
      private static string GetMovementItemTagNumber(EditablePosMaterialMovementItem item) {
         string tagNumber = null;
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest) {
               tagNumber = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber) item).TagNumber;
               return tagNumber;
            }            
         }
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest) {
               tagNumber = ((EditablePosMaterialPickupMovementItemWithSerialNumber) item).TagNumber;
            }
         }

         return tagNumber;
      }

      /// <summary>
      /// Only serial-numbered items carry an image name. Items counted by quantity always print
      /// without a photo storage filename.
      /// </summary>
      private static string GetMovementItemImage(EditablePosMaterialMovementItem item) {
         string imageName = null;
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Delivery || item.PosMaterialMovementType == PosMaterialMovementType.DeliveryRequest) {
               imageName = ((EditablePosMaterialDeliveryMovementItemWithSerialNumber) item).ImageName;
               return imageName;
            }            
         }
         if (item.PosMaterialSerialNumberType == PosMaterialSerialNumberType.WithSerialNumber) {
            if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest) {
               imageName = ((EditablePosMaterialPickupMovementItemWithSerialNumber) item).ImageName;
            }
         }

         return imageName;
      }

      /// <summary>
      /// Only pickup and pickup request items have a reason, read through the pickup item base type
      /// whether or not the item has a serial number. Delivery items return null, so both take away
      /// reason columns stay null for them.
      /// </summary>
      private static CodelistItem GetTakeReason(EditablePosMaterialMovementItem item) {
         CodelistItem takeReason = null;
         if (item.PosMaterialMovementType == PosMaterialMovementType.Pickup || item.PosMaterialMovementType == PosMaterialMovementType.PickupRequest) {
            takeReason = ((EditablePosMaterialPickupMovementItem) item).Reason;            
         }

         return takeReason;
      }

      #endregion
   }
}
