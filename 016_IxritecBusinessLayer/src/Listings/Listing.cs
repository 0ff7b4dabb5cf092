/*
 * Loads one listing node row by its hierarchy id and node id and copies its columns into the
 * properties of a `Listing`. The constructor runs the query and throws `RecordNotFoundException`
 * when no row comes back, so every constructed instance has its fields filled.
 * `FillFieldsFromDataReader` maps each aliased column and prepares a sales team that is built on
 * first use from the row's sales team id. The sales team comes through a left join, so a listing
 * still loads when its hierarchy has no team, with `SalesTeamName` and `SalesTeam` then null.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Listings
{
   public class Listing
   {
      internal const int IntType = 3;
      /// <summary>
      /// Each alias is the column name that `FillFieldsFromDataReader` reads back, so renaming an
      /// alias means changing the matching Get call. The left outer join keeps the row when
      /// Hierarchy.ST_ID has no SalesTeam. "limit 1" returns at most one row.
      /// </summary>
      private const string SqlStatement = @"
         select HierarchyNode.HIE_ID as ListingInternalId,
                HierarchyNode.HIN_ID as ListingNodeInternalId,
                HierarchyNode.HIN_REALID as Id, 
                HierarchyNode.HIN_Name as Name, 
                HierarchyNode.HIN_ValidFrom as ValidFrom,
                HierarchyNode.HIN_ValidTill as ValidTill,
                HierarchyNode.HIN_SUPERID as SuperId,
                HierarchyNode.HIN_IDPATH as IdPath,
                HierarchyNode.HIN_FLAGS as Flags,
                HierarchyNode.HIN_TReserved as TReserved,
                HierarchyNode.HIN_NReserved as NReserved,
                HierarchyNode.HIN_LReserved as LReserved,
                HierarchyNode.HIN_TReserved2 as TReserved2,
                HierarchyNode.HIN_NReserved2 as NReserved2,
                HierarchyNode.HIN_LReserved2 as LReserved2,
                HierarchyNode.GRP_IDCUS as CustomerGroupId,
                HierarchyNode.HIN_CustomerHQ as HeadquartersId,
                Hierarchy.ST_ID as SalesTeamId,
                SalesTeam.ST_Name as SalesTeamName,
                HierarchyNode.HIN_Note as Note
         from HierarchyNode as HierarchyNode
             join Hierarchy 
               on     Hierarchy.HIE_ID = HierarchyNode.HIE_ID
                  and Hierarchy.HIE_INTTYPE = @listingIntType
             left outer join SalesTeam
               on SalesTeam.ST_ID = Hierarchy.ST_ID
         where HierarchyNode.HIE_ID = @hie_id and HierarchyNode.HIN_ID = @hin_id limit 1";

      /// <summary>
      /// Assigned only in `FillFieldsFromDataReader`, which the constructor always runs before
      /// returning, so the `SalesTeam` getter never meets an unassigned field.
      /// </summary>
      private Lazy<SalesTeam> _salesTeam;

      internal Listing(int listingInternalId, int listingNodeInternalId)
      {
         using (var dataReaderRow =
            DatabaseContext.Current.Database.ExecuteQueryTopOne(
               SqlStatement, 
               true,
               new DbIntParameter("hie_id", listingInternalId), 
               new DbIntParameter("hin_id", listingNodeInternalId),
               new DbIntParameter("listingIntType", IntType)))
         {
            // A null row means nothing matched the node id, hierarchy id and type together.
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            FillFieldsFromDataReader(dataReaderRow);
         }
      }

      public int ListingInternalId { get; internal set; }
      public int ListingNodeInternalId { get; internal set; }
      public string Name { get; internal set; }
      public string Id { get; internal set; }
      public DateTime? ValidFrom { get; internal set; }
      public DateTime? ValidTill { get; internal set; }
      public string IdPath { get; internal set; }
      public int? SuperId { get; internal set; }
      public Flags Flags { get; internal set; }
      public string SalesTeamName { get; internal set; }
      /// <summary>
      /// The first read runs the factory lambda and caches its result, so the same `SalesTeam`
      /// instance, or null, is returned afterwards.
      /// </summary>
      public SalesTeam SalesTeam { get { return _salesTeam.Value; } }
      public string TextField { get; internal set; }
      public int? IntegerField { get; internal set; }
      public decimal? DecimalField { get; internal set; }
      public string TextField2 { get; internal set; }
      public int? IntegerField2 { get; internal set; }
      public decimal? DecimalField2 { get; internal set; }
      public string Note { get; internal set; }

      /// <summary>
      /// Kept internal: filled from the row but not exposed outside the assembly.
      /// </summary>
      internal int? CustomerGroupId { get; set; }
      internal int? HeadquartersId { get; set; }

      private void FillFieldsFromDataReader(
         DbDataReaderRow dataReaderRow)
      {
         // A null id column becomes 0 through `GetValueOrDefault`, not null.
         ListingInternalId = dataReaderRow.GetIntValue("ListingInternalId").GetValueOrDefault();
         ListingNodeInternalId = dataReaderRow.GetIntValue("ListingNodeInternalId").GetValueOrDefault();
         Id = dataReaderRow.GetStringValue("Id", true);
         Name = dataReaderRow.GetStringValue("Name", true);
         ValidFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
         ValidTill = dataReaderRow.GetDateTimeValue("ValidTill");
         IdPath = dataReaderRow.GetStringValue("IdPath", true);
         SuperId = dataReaderRow.GetIntValue("SuperId");
         // A null Flags column is treated as no flags set, giving Flags(0).
         Flags = new Flags(dataReaderRow.GetIntValue("Flags").GetValueOrDefault());
         TextField = dataReaderRow.GetStringValue("TReserved", true);
         // The integer field reads LReserved and the decimal field reads NReserved, matching the
         // aliases of HIN_LReserved and HIN_NReserved in the query.
         IntegerField = dataReaderRow.GetIntValue("LReserved");
         DecimalField = dataReaderRow.GetDecimalValue("NReserved");
         TextField2 = dataReaderRow.GetStringValue("TReserved2", true);
         IntegerField2 = dataReaderRow.GetIntValue("LReserved2");
         DecimalField2 = dataReaderRow.GetDecimalValue("NReserved2");
         CustomerGroupId = dataReaderRow.GetIntValue("CustomerGroupId");
         HeadquartersId = dataReaderRow.GetIntValue("HeadquartersId");
         Note = dataReaderRow.GetStringValue("Note", true);
         SalesTeamName = dataReaderRow.GetStringValue("SalesTeamName", true);
         // Captured by the lambda below, so building the team later needs only this id and no
         // second read of the row.
         var salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");

         _salesTeam = new Lazy<SalesTeam>(() =>
                  {
                     // No sales team id on the row means no team object is built.
                     if (salesTeamId == null)
                     {
                        return null;
                     }

                     return new SalesTeam(salesTeamId.Value);
                  });
      }
   }
}
