/*
 * Fills the two print tables, PrintingPosAuditsView and PrintingPosAuditItemsView, with one POS
 * audit's header and items. Each Save overload first empties both tables and then refills them
 * inside one transaction, so the tables hold only the most recently printed audit. The overload
 * for an unsaved EditablePosAudit writes values taken from the object, using its temporary string
 * id and numbering items from 1. The overload for a FinalPosAudit copies stored rows from POSAudit
 * and POSAuditRow with insert-select statements. On both paths a reason id is written as the
 * codelist id and item id joined by an underscore.
 */
namespace Ixritec.BusinessLayer.PosMaterials.PosAudits.Repository
{
    using System.Linq;
    using Infrastructure;
    using Infrastructure.Database;
    using Infrastructure.Database.DbWrappers;
    using Activities;
    using Codelists;

    internal class PosAuditPrintingRepository
    {
        /// <summary>
        /// Writes one header row from in-memory values. The internal id bound here is the editable
        /// audit's temporary string id, because no POSAudit row exists yet.
        /// </summary>
        private const string InserPosAuditsViewStatement = @"
         insert into PrintingPosAuditsView
            (
               ""POS audit internal id"",                 
               ""POS audit date"",	                   
               ""User internal id"",       	       
               ""Customer internal id"",	   
               ""Appointment internal id"",	            
               ""POS audit reserved text"",	           
               ""POS audit reserved number"",	         
               ""POS audit reserved decimal number""
            )
         Values
            (
               @internalId,               
               @date,             
               @userId,            
               @customerId,                
               @appointmentId,              
               @textField,             
               @integerField,          
               @decimalField    
            )";

        /// <summary>
        /// Writes one row per audit item. The audit id parameter repeats the temporary header id,
        /// which links the items to that header row.
        /// </summary>
        private const string InserPosAudiItemsViewStatement = @"
         insert into PrintingPosAuditItemsView
            (
               ""POS audit internal id"",	        
               ""POS audit item internal id"",	   
               ""Expected product quantity"",	      
               ""Product quantity"",	               
               ""Product serial number"",	  
               ""Product TAG number"",      
               ""Product internal id"",           
               ""Form internal id"",	             
               ""POS audit item photo storage filename"",	         
               ""Missing reason"",	               
               ""Missing reason internal id""	   
            )
         Values
            (
               @auditInternalId,               
               @itemId,
               @expectedquantity,
               @quantity,
               @serialNumber,
               @tagNumber,
               @productId,
               @formId,
               @photo,
               @reason,
               @reasonId
            )";

        /// <summary>
        /// Copies a stored POSAudit header by insert-select. Target columns are filled by position,
        /// so the select list must keep the same order as the column list; the aliases do not
        /// decide where a value lands.
        /// </summary>
        private const string InitPrintingPosAuditsViewForPosMaterialMovementStatement =
            @"
         insert into PrintingPosAuditsView(
               ""POS audit internal id"",
               ""POS audit date"",
               ""User internal id"",
               ""Customer internal id"",
               ""Appointment internal id"",
               ""POS audit reserved text"",
               ""POS audit reserved number"",
               ""POS audit reserved decimal number"")
       select POSAudit.PA_ID as ""Stock move internal id"",     
              POSAudit.PA_Placed as ""Stock move date"",
              POSAudit.USR_ID as ""Bill to internal id"",
              POSAudit.CUS_ID as ""Ship to internal id"",
              POSAudit.APP_ID as ""Payer internal id"",
              POSAudit.PA_TReserved as ""Order value wo VAT"",
              POSAudit.PA_LReserved as ""Order value wo global discounts and VAT"",	
              POSAudit.PA_NReserved as ""Total order value""
        from  POSAudit as POSAudit        
        where POSAudit.PA_ID = @posAuditInternalId";

        /// <summary>
        /// Copies every POSAuditRow of one audit. The left outer join keeps items without a
        /// matching reason and leaves both reason columns null. The reason id is built as codelist
        /// id, underscore, item key: codelist 7 with key 3 gives "7_3", the same shape
        /// GetCodelistId produces for unsaved audits.
        /// </summary>
        private const string InitPrintingPosAuditItemsViewForPosAuditStatement = @"
         insert into PrintingPosAuditItemsView(
            ""POS audit internal id"",
            ""POS audit item internal id"",
            ""Expected product quantity"",
            ""Product quantity"",
            ""Product serial number"",
            ""Product TAG number"",
            ""Product internal id"",
            ""Form internal id"",
            ""POS audit item photo storage filename"",
            ""Missing reason"",
            ""Missing reason internal id"")
        select POSAuditRow.PA_ID as ""POS audit internal id"",	
           POSAuditRow.PAR_ID as ""POS audit item internal id"",
           POSAuditRow.PAR_ExpectedQuantity as ""Expected product quantity"",
           POSAuditRow.PAR_Quantity as ""Product quantity"",
           POSAuditRow.PAR_SerialNumber as ""Product serial number"",
           POSAuditRow.PAR_TagNumber as ""Product TAG number"",
           POSAuditRow.PRD_ID as ""Product internal id"",                                    	
           POSAuditRow.FA_ID ""Form internal id"",
           POSAuditRow.PAR_Photo_StorageFileName as ""POS audit item photo storage filename"",
	        Codelist_Reason.CL_TParam as ""Take away reason"",
           cast(Codelist_Reason.CL_ID as varchar(5)) || '_' || cast(Codelist_Reason.CL_KEY as varchar(5)) as ""Take away reason internal id""        
        from  POSAuditRow as POSAuditRow         
               left outer join Codelist as Codelist_Reason
                 on     Codelist_Reason.CL_ID = @reasonId                            
                    and Codelist_Reason.CL_KEY = POSAuditRow.PAR_MissingReason 
         where POSAuditRow.PA_ID = @posAuditInternalId";

        /// <summary>
        /// Both delete statements have no where clause, so every earlier print row is removed, not
        /// just rows of the audit about to be written.
        /// </summary>
        private const string DeletePrintingPosAuditsViewStatement = @"
         delete from PrintingPosAuditsView";

        private const string DeletePrintingPosAuditItemsViewStatement = @"
         delete from PrintingPosAuditItemsView";

        /// <summary>
        /// Prints an audit that is not saved yet. It clears the tables, writes the header from the
        /// object, then writes each item, all within one ExecuteWithinTransaction call.
        /// </summary>
        internal void Save(EditablePosAudit editablePosAudit, CustomerActivity activity)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                DeleteOldPrintingData();
                InserPosAuditToView(editablePosAudit, activity);
                var posAuditItems = editablePosAudit.PosAuditItems.AllPosAuditItems;

                // Item ids are 1-based positions in enumeration order, so three items get 1, 2 and
                // 3 whatever their own internal ids are.
                int rowId = 1;
                foreach (var posAuditItem in posAuditItems)
                {
                    this.InserPosAuditRowToView(editablePosAudit.TemporaryPosAuditInternalId, rowId, posAuditItem);
                    rowId++;
                }
            });
        }

        /// <summary>
        /// Prints a saved audit by copying directly from the audit tables. PosDetailInternalId
        /// holds the saved audit's id and must have a value, because .Value on an empty nullable
        /// throws InvalidOperationException.
        /// </summary>
        internal void Save(FinalPosAudit finalPosAudit, CustomerActivity activity)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                DeleteOldPrintingData();
                InitPrintingPosAuditsViewForPosAudit(finalPosAudit.PosDetailInternalId.Value);
                InitPrintingPosAuditItemsViewForPosAudit(finalPosAudit.PosDetailInternalId.Value);
            });
        }

        /// <summary>
        /// The date is the current time of printing. User and customer are taken from the activity
        /// rather than from the audit.
        /// </summary>
        private void InserPosAuditToView(EditablePosAudit editablePosAudit, CustomerActivity activity)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
               InserPosAuditsViewStatement,
               true,
               new DbStringParameter("internalId", editablePosAudit.TemporaryPosAuditInternalId, true),
               new DbDateTimeParameter("date", CurrentDateTime.Instance.Get()),
               new DbIntParameter("userId", activity.User.UserInternalId),
               new DbIntParameter("customerId", activity.Customer.CustomerInternalId),
               new DbIntParameter("appointmentId", activity.GetActivityInternalId()),
               new DbStringParameter("textField", editablePosAudit.TextField, true),
               new DbIntParameter("integerField", editablePosAudit.IntegerField),
               new DbDecimalParameter("decimalField", editablePosAudit.DecimalField));
        }

        /// <summary>
        /// The id passed in is matched against POSAudit.PA_ID, so only that audit's header rows are
        /// copied.
        /// </summary>
        private void InitPrintingPosAuditsViewForPosAudit(int posMaterialMovementInternalId)
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InitPrintingPosAuditsViewForPosMaterialMovementStatement,
                true,
                new DbIntParameter("posAuditInternalId", posMaterialMovementInternalId));
        }

        private void InserPosAuditRowToView(string temporaryPosAuditInternalId, int rowId, EditablePosAuditItem item)
        {
            var itemWithSerialNumber = item as EditablePosAuditItemWithSerialNumber;
            // Items that are not EditablePosAuditItemWithSerialNumber make the cast yield null, so
            // serial, tag and photo are written as null. Reason text and reason id are both null
            // when the item has no reason, and formId is null when no form answer is attached.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InserPosAudiItemsViewStatement,
                true,
                new DbStringParameter("auditInternalId", temporaryPosAuditInternalId, true),
                new DbIntParameter("itemId", rowId),
                new DbDecimalParameter("expectedquantity", item.ExpectedQuantity),
                new DbDecimalParameter("quantity", item.Quantity),
                new DbStringParameter("serialNumber", itemWithSerialNumber?.SerialNumber, true),
                new DbStringParameter("tagNumber", itemWithSerialNumber?.TagNumber, true),
                new DbIntParameter("productId", item.Product.ProductInternalId),
                new DbIntParameter("formId", item.FormAnswer?.AnswerInternalId),
                new DbStringParameter("reason", item.Reason?.Value, true),
                new DbStringParameter("reasonId", item.Reason != null ? GetCodelistId(item.Reason) : null, true),
                new DbStringParameter("photo", itemWithSerialNumber?.ImageName, true));
        }

        private void InitPrintingPosAuditItemsViewForPosAudit(int posAuditInternalId)
        {
            // Passing the codelist id of audit item reasons makes the statement's join look up
            // PAR_MissingReason only within that codelist.
            DatabaseContext.Current.Database.ExecuteNonQuery(
                InitPrintingPosAuditItemsViewForPosAuditStatement,
                true,
                new DbIntParameter("posAuditInternalId", posAuditInternalId),
                new DbIntParameter("reasonId", (int)CodelistItemId.PosAuditItemReason));
        }

        /// <summary>
        /// Clears item rows before header rows. Both calls run inside the transaction opened by
        /// whichever Save overload called them.
        /// </summary>
        private void DeleteOldPrintingData()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingPosAuditItemsViewStatement);
            DatabaseContext.Current.Database.ExecuteNonQuery(DeletePrintingPosAuditsViewStatement);
        }

        /// <summary>
        /// Formats a reason as codelist id and item id joined by an underscore: 12 and 4 give
        /// "12_4". This matches the string the SQL builds for saved audits.
        /// </summary>
        private static string GetCodelistId(Codelists.CodelistItem codelistItem)
        {
            return $"{codelistItem.CodelistInternalId}_{codelistItem.CodelistItemInternalId}";
        }
    }
}
