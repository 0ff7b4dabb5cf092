/*
 * Manages two SQLite scratch tables for assortment monitoring: change requests keyed by GuID and
 * ACCH_ID, and product rows keyed by customer, sales team and product. Creation makes sure both
 * tables exist and rebuilds the product row table when it lacks the AssortmentStatus column.
 * Clearing empties only the change request table, and dropping removes only that table, so the
 * product row table and its rows outlive both calls.
 */
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Payments;

namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables
{
    internal class TemporaryAssortment
    {
        private const string CreateTemporaryAssortmentToCustomerChangeRequestStatement = @"
         CREATE TABLE IF NOT EXISTS ""TemporaryAssortmentToCustomerChangeRequest""
         (
            ""GuID"" UNIQUEIDENTIFIER NOT NULL
           ,""ACCH_ID"" integer not null
           ,""CUS_ID"" integer null
           ,""ST_ID"" smallint null
           ,""PRC_ID"" smallint null
           ,""HIE_ID_Category"" integer null
           ,""HIN_ID_Category"" integer null
           ,""ACCH_CreatedBy"" smallint null
           ,""ACCH_Created"" datetimeoffset null
           ,""HIE_ID_Typology"" integer null
           ,""HIN_ID_Typology_Old"" integer null
           ,""HIN_ID_Typology_New"" integer null
           ,""ACCH_ReqNote"" text null collate nocase
            ,PRIMARY KEY (""GuID"", ""ACCH_ID"")
         );";

        /// <summary>
        /// The composite primary key allows one row per customer, sales team and product.
        /// </summary>
        private const string CreateTemporaryAssortmentRowStatement = @"
         CREATE TABLE IF NOT EXISTS ""TemporaryAssortmentProductRow""
         (
            ""CustomerId"" integer NOT NULL
           ,""SalesTeamId"" integer NOT NULL
           ,""ProductId"" integer NOT NULL
           ,""NReserved"" numeric(14,4) NULL
           ,""LReserved"" integer NULL
           ,""TReserved"" varchar(128) NULL collate nocase
           ,""NReserved2"" numeric(14,4) NULL
           ,""LReserved2"" integer NULL
           ,""TReserved2"" varchar(128) NULL collate nocase
           ,""Codelist1"" smallint NULL
           ,""Codelist2"" smallint NULL
           ,""Codelist3"" smallint NULL
           ,""Codelist4"" smallint NULL
           ,""Codelist5"" smallint NULL
           ,""Codelist6"" smallint NULL
           ,""AssortmentStatus"" smallint NULL
           ,""IsNew"" bit NULL 
            ,PRIMARY KEY (""CustomerId"", ""SalesTeamId"", ""ProductId"")
         );";

        /// <summary>
        /// This counts the columns named AssortmentStatus in TemporaryAssortmentProductRow. A count
        /// of 0 means either an older layout or no table at all.
        /// </summary>
        private const string CheckIfTableTemporaryAssortmentToCustomerChangeRequestWithNewColumnsExistsStatement = @"
         SELECT COUNT(*) AS NewColumn 
          FROM pragma_table_info('TemporaryAssortmentProductRow') 
         WHERE name = 'AssortmentStatus'";

        private const string CheckIfTableTemporaryAssortmentToCustomerChangeRequestExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='TemporaryAssortmentToCustomerChangeRequest' ";

        private const string DropTemporaryAssortmentToCustomerChangeRequestStatement = @"
         drop table if exists TemporaryAssortmentToCustomerChangeRequest";

        private const string DropTemporaryAssortmentProductRowStatement = @"
         drop table if exists TemporaryAssortmentProductRow";

        private const string DeleteTemporaryAssortmentToCustomerChangeRequestStatement = @"
         delete from TemporaryAssortmentToCustomerChangeRequest";

        /// <summary>
        /// Creates temporary tables for monitoring.
        /// </summary>
        internal static void CreateTemporaryMonitoringTables()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(CreateTemporaryAssortmentToCustomerChangeRequestStatement);
            
            // A count of 0 drops the product row table, discarding its rows, so the CREATE IF NOT
            // EXISTS that follows builds the current layout. Without the drop, IF NOT EXISTS would
            // keep the old table without the column. When the table is absent, the drop does
            // nothing.
            if(DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableTemporaryAssortmentToCustomerChangeRequestWithNewColumnsExistsStatement) == 0)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DropTemporaryAssortmentProductRowStatement);
            }

           DatabaseContext.Current.Database.ExecuteNonQuery(CreateTemporaryAssortmentRowStatement);
        }

        /// <summary>
        /// Deletes data for temporary tables for monitoring.
        /// </summary>
        internal static void ClearTemporaryMonitoringTables()
        {
            // The existence check lets this run before the tables are created, since deleting from
            // a missing table would raise an error.
            if (DatabaseContext.Current.Database.ExecuteScalar<int>(CheckIfTableTemporaryAssortmentToCustomerChangeRequestExistsStatement) == 1)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteTemporaryAssortmentToCustomerChangeRequestStatement);
            }
        }

        /// <summary>
        /// Only the change request table is dropped; TemporaryAssortmentProductRow is left in
        /// place.
        /// </summary>
        internal static void DropTemporaryMonitoringTables()
        {
            DatabaseContext.Current.Database.ExecuteNonQuery(DropTemporaryAssortmentToCustomerChangeRequestStatement);
        }
    }
}
