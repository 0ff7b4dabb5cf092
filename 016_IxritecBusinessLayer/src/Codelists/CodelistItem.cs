/*
 * Loads one row of the Codelist table, chosen by codelist id and item key, and exposes its text,
 * integer, decimal, sequence, flags and color columns as properties. Both constructors run the
 * same query through the current database context and throw RecordNotFoundException when no row
 * comes back. Otherwise they copy the columns in FillFieldsFromDataReader. The constructors differ
 * in how the codelist id is typed and in SalesTeams: the enum constructor builds a
 * SalesTeamCollection for this item on first use, while the integer one yields null. Equality
 * looks only at the codelist id and the item key.
 */
namespace Ixritec.BusinessLayer.Codelists
{
   using System;
   using System.Linq;

   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
   using Ixritec.BusinessLayer.SalesTeams;

   public class CodelistItem
   {
      /// <summary>
      /// The column aliases must match the names read in FillFieldsFromDataReader; renaming either
      /// side leaves that property at its default.
      /// </summary>
      private const string CodelistItemStatement =
         @"
         select Codelist.CL_KEY as CodelistItemInternalId,
                Codelist.CL_TParam as Value,
                Codelist.CL_LParam as IntegerValue,
                Codelist.CL_NParam as DecimalValue,
                Codelist.CL_SeqNo as SequenceNumber,
                Codelist.CL_Flags as Flags,
                Codelist.CL_Color as Color
         from Codelist
         where Codelist.CL_ID = @clId
           and Codelist.CL_KEY = @clKey";

      /// <summary>
      /// Lazy defers building the sales-team collection until SalesTeams is first read, so loading
      /// many items costs no extra queries.
      /// </summary>
      private readonly Lazy<SalesTeamCollection> _salesTeams;

      internal CodelistItem(CodelistItemId codelistInternalId, int codelistItemKey)
      {
         var database = DatabaseContext.Current.Database;
         CodelistInternalId = (int)codelistInternalId;
         Type = codelistInternalId;

         using (var readerRow = database.ExecuteQueryTopOne(
            CodelistItemStatement,
            true,
            new DbIntParameter("@clId", CodelistInternalId),
            new DbIntParameter("@clKey", codelistItemKey)))
         {
            // Because the constructor throws here, every constructed instance has its fields
            // filled from a real row.
            if (readerRow == null)
            { 
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(readerRow);
         }

         // The factory captures this, and it is created only after the fields are filled, so the
         // collection sees a fully loaded item.
         _salesTeams = new Lazy<SalesTeamCollection>(() => new SalesTeamCollection(this));
      }

      internal CodelistItem(int customCodelistInternalId, int codelistItemKey)
      {
         var database = DatabaseContext.Current.Database;
         CodelistInternalId = customCodelistInternalId;
         // Any integer is cast to the enum, so Type may hold a value that is not a named member.
         Type = (CodelistItemId)customCodelistInternalId;

         using (var readerRow = database.ExecuteQueryTopOne(
            CodelistItemStatement,
            true,
            new DbIntParameter("@clId", customCodelistInternalId),
            new DbIntParameter("@clKey", codelistItemKey)))
         {
            if (readerRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(readerRow);
         }

         // Items built from a plain integer codelist id have no sales teams, and SalesTeams
         // returns null for them.
         _salesTeams = new Lazy<SalesTeamCollection>(() => null);
      }

      internal int CodelistInternalId { get; set; }

      public CodelistItemId Type { get; private set; }

      public int CodelistItemInternalId { get; internal set; }

      public string Value { get; internal set; }

      public decimal? DecimalValue { get; internal set; }

      public int? IntegerValue { get; internal set; }

      public int? SequenceNumber { get; internal set; }

      public string Color { get; private set; }

      public Flags Flags { get; set; }

      public SalesTeamCollection SalesTeams
      {
         get
         {
            return _salesTeams.Value;
         }
      }

      /// <summary>
      /// This overloads rather than overrides object.Equals, so only calls typed as CodelistItem
      /// use it. Value, Flags and the other loaded fields are ignored: two loads of the same key
      /// compare equal even if the row changed in between.
      /// </summary>
      public bool Equals(CodelistItem codelistItem)
      {
         return codelistItem != null 
            && CodelistInternalId == codelistItem.CodelistInternalId 
               && CodelistItemInternalId == codelistItem.CodelistItemInternalId;
      }

      private void FillFieldsFromDataReader(DbDataReaderRow readerRow)
      {
         // A null key column becomes 0.
         CodelistItemInternalId = readerRow.GetIntValue("CodelistItemInternalId").GetValueOrDefault();

         Value = readerRow.GetStringValue("Value", true);

         DecimalValue = readerRow.GetDecimalValue("DecimalValue");
         IntegerValue = readerRow.GetIntValue("IntegerValue");
         SequenceNumber = readerRow.GetIntValue("SequenceNumber");

         // A null flags column becomes an empty Flags built from 0.
         Flags = new Flags(readerRow.GetIntValue("Flags").GetValueOrDefault(0));

         Color = readerRow.GetStringValue("Color", true);
      }
   }
}
