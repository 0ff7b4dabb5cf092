/*
 * Builds, per customer and per day, the products that hierarchies of type
 * Products.MinimumMustList.IntType assign to that customer, in the SQLite table
 * MinimumMustListProductsInternal, with a marker table InsertedMinimumMustListProducts holding the
 * day each customer's rows were built. InsertMinimumMustListProducts rebuilds a customer's rows
 * only when the in-memory dictionary, loaded lazily from the marker table, shows no build for the
 * requested day, then writes the marker and updates the dictionary. ClearMinimumMustListProducts
 * deletes either all rows or only those of customers built on an earlier day. It and
 * CreateMinimumMustListProductsTables replace the dictionary so that it reloads from the table.
 * The tables must exist before InsertMinimumMustListProducts runs or the dictionary is first read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
namespace Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables {
	internal class MinimumMustListProducts {
		/// <summary>
		/// Marker table with one row per customer (primary key CustomerId), holding the day that
		/// customer's product rows were last built.
		/// </summary>
		private const string CreateInsertedMinimumMustListProductsStatement = @"
         CREATE TABLE IF NOT EXISTS ""InsertedMinimumMustListProducts""
         (
           ""CustomerId""             integer NOT NULL ,
           ""InsertDate""             datetime NOT NULL ,
            PRIMARY KEY (""CustomerId"")
         );";

		/// <summary>
		/// The key (CustomerId, ProductId, SalesTeamId) is why a customer's old rows are deleted
		/// before a rebuild; inserting again without that delete would hit duplicate keys.
		/// </summary>
		private const string CreateMinimumMustListProductsStatement = @"
         CREATE TABLE IF NOT EXISTS ""MinimumMustListProductsInternal""
         (
           ""CustomerId""             integer NOT NULL ,
           ""ProductId""              integer NOT NULL ,
           ""SalesTeamId""            integer NOT NULL ,
           ""Seqno""                  integer NULL ,
           ""ValidFrom""              datetime NULL ,
           ""ValidTill""              datetime NULL ,
            PRIMARY KEY (""CustomerId"",""ProductId"",""SalesTeamId"")
         );";

		/// <summary>
		/// Returns 1 when the table exists and no row otherwise; callers compare the scalar with 1.
		/// </summary>
		private const string CheckIfTableInsertedMinimumMustListProductsExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='InsertedMinimumMustListProducts' ";

		private const string CheckIfTableMinimumMustListProductsExistsStatement = @"
         SELECT 1 
         FROM sqlite_master 
         WHERE type='table' 
           AND name='MinimumMustListProductsInternal' ";

		private const string DropInsertedMinimumMustListProductsStatement = @"
         drop table if exists InsertedMinimumMustListProducts";

		private const string DropMinimumMustListProductsStatement = @"
         drop table if exists MinimumMustListProductsInternal";

		private const string GetAllInsertedMinimumMustListProductsStatement = @"
         select InsertedMinimumMustListProducts.InsertDate,
                InsertedMinimumMustListProducts.CustomerId
           from InsertedMinimumMustListProducts";

		/// <summary>
		/// SQLite's date() with 'localtime' treats the parameter as UTC and stores only the local
		/// calendar day.
		/// </summary>
		private const string InsertInsertedDateMinimumMustListProductsStatement = @"
         insert into InsertedMinimumMustListProducts (
            CustomerId,
            InsertDate)
         values (
            @customerId,
            date(@currentDateTime,'localtime'))";

		private const string UpdateInsertedDateMinimumMustListProductsStatement = @"
         update InsertedMinimumMustListProducts set
            InsertDate = date(@currentDateTime,'localtime')
         where CustomerId = @customerId";

		private const string InsertMinimumMustListProductsStatement = @"
         insert into MinimumMustListProductsInternal (
            CustomerId,
            ProductId,
            SalesTeamId,
            ValidFrom,
            ValidTill,
            Seqno)
         select coalesce(CustomerST.CUS_ID, Cus2Hierarchy.CUS_ID) as CustomerId,
                Prod2Hierarchy.PRD_ID as ProductId,
                Hierarchy.ST_ID as SalesTeamId,
                min(Prod2Hierarchy.P2H_VALIDFROM) as ValidFrom,
                max(Prod2Hierarchy.P2H_VALIDTILL) as ValidTill,
                min(Prod2Hierarchy.P2H_SeqNo) as Seqno
         from HierarchyNode
             join Hierarchy 
               on     Hierarchy.HIE_ID = HierarchyNode.HIE_ID
                  and Hierarchy.HIE_INTTYPE = @hierarchyId
             left outer join Cus2Hierarchy
               on     HierarchyNode.HIE_ID = Cus2Hierarchy.HIE_ID
                  and HierarchyNode.HIN_ID = Cus2Hierarchy.HIN_ID
                  and (   Cus2Hierarchy.C2H_VALIDFROM is NULL
                       or date(Cus2Hierarchy.C2H_VALIDFROM) <= date(@currentDateTime)
                      )
                  and (   Cus2Hierarchy.C2H_VALIDTILL is NULL
                       or date(Cus2Hierarchy.C2H_VALIDTILL) >= date(@currentDateTime)
                      )
                  and (Cus2Hierarchy.CUS_ID = @customerId)
             left outer join CustomerST as CustomerHQST
               on HierarchyNode.HIN_CustomerHQ = CustomerHQST.CUS_ID    
              and CustomerHQST.ST_ID = Hierarchy.ST_ID
             left outer join CustomerST
               on    CustomerST.CUS_ID = @customerId
                 and CustomerST.CST_IDPath like CustomerHQST.CST_IDPath || '%'
                 and CustomerST.ST_ID = Hierarchy.ST_ID
            join Prod2Hierarchy
              on     HierarchyNode.HIE_ID = Prod2Hierarchy.HIE_ID
                 and HierarchyNode.HIN_ID = Prod2Hierarchy.HIN_ID
                 and (   Prod2Hierarchy.P2H_ValidFrom is NULL
                      or date(Prod2Hierarchy.P2H_ValidFrom) <= date(@currentDateTime)
                     )
                 and (   Prod2Hierarchy.P2H_ValidTill is NULL
                      or date(Prod2Hierarchy.P2H_ValidTill) >= date(@currentDateTime)
                     )
         where (   HierarchyNode.HIN_ValidFrom is NULL
                or date(HierarchyNode.HIN_ValidFrom) <= date(@currentDateTime)
               )
           and (   HierarchyNode.HIN_ValidTill is NULL
                or date(HierarchyNode.HIN_ValidTill) >= date(@currentDateTime)
               )
           and (   (HierarchyNode.HIN_CustomerHQ is not null and CustomerST.CUS_ID is not null)
                or (HierarchyNode.HIN_CustomerHQ is null and Cus2Hierarchy.CUS_ID is not null)
               )           
         group by CustomerId, ProductId, SalesTeamId;";

		private const string DeleteMinimumMustListProductsStatement = @"
         delete from MinimumMustListProductsInternal
         where CustomerId = @customerId";

		private const string DeleteAllInsertedMinimumMustListProductsStatement = @"
         delete from InsertedMinimumMustListProducts";

		private const string DeleteAllMinimumMustListProductsStatement = @"
         delete from MinimumMustListProductsInternal";

		/// <summary>
		/// A marker counts as old when its local day is before today's local day; for example, a
		/// marker from yesterday is removed and today's is kept.
		/// </summary>
		private const string DeleteAllOldInsertedMinimumMustListProductsStatement = @"
         delete from InsertedMinimumMustListProducts
          where date(InsertDate,'localtime') < date(@currentDateTime,'localtime') ";

		/// <summary>
		/// Removes the product rows of customers whose marker is from an earlier day. It reads the
		/// marker table, so it must run before the old markers are deleted.
		/// </summary>
		private const string DeleteAllOldMinimumMustListProductsStatement = @"
         delete from MinimumMustListProductsInternal
          where CustomerId in (select InsertedMinimumMustListProducts.CustomerId
                                 from InsertedMinimumMustListProducts
                                where date(InsertedMinimumMustListProducts.InsertDate,'localtime') < date(@currentDateTime,'localtime'))";

		/// <summary>
		/// Mirrors the marker table in memory and is read on first access;
		/// ClearMinimumMustListProducts and CreateMinimumMustListProductsTables swap in a new Lazy
		/// so the next access reloads it.
		/// </summary>
		private static Lazy<Dictionary<int , DateTime>> _minimumMustListCache = new Lazy<Dictionary<int , DateTime>>( SetMinimumMustListCache ); //the customer internal ids we inserted the minimum must list products for, with the date of the insert

		internal static void InsertMinimumMustListProducts(int customerInternalId , DateTime? dateTime = null) {
			// Only the day matters: a call at 14:30 and another at 09:00 on the same day both give
			// midnight of that day, so the second call returns at the check below.
			if (dateTime == null) dateTime = CurrentDateTime.Instance.Get().Date;
			else dateTime = ((DateTime)dateTime).Date;

			if ((_minimumMustListCache.Value.ContainsKey( customerInternalId ))
			  && (_minimumMustListCache.Value[customerInternalId].Date == dateTime )
			) {
				//we have already inserted it
				return;
			}

			//delete existing
			DatabaseContext.Current.Database.ExecuteNonQuery(
			   DeleteMinimumMustListProductsStatement
			 , false
			 , new DbIntParameter( "customerId" , customerInternalId )
			);

			//insert it
			DatabaseContext.Current.Database.ExecuteNonQuery(
			   InsertMinimumMustListProductsStatement
			 , false
			 , new DbDateParameter( "currentDateTime" , dateTime )
			 , new DbIntParameter( "hierarchyId" , Products.MinimumMustList.IntType )
			 , new DbIntParameter( "customerId" , customerInternalId )
			);

			// The marker table allows only one row per customer, so the dictionary decides between
			// inserting a new marker and updating the existing one. This relies on the dictionary
			// matching the table.
			if (!_minimumMustListCache.Value.ContainsKey( customerInternalId )) {
				DatabaseContext.Current.Database.ExecuteNonQuery(
					InsertInsertedDateMinimumMustListProductsStatement
					, false
					, new DbIntParameter( "customerId" , customerInternalId )
					, new DbDateTimeParameter( "currentDateTime" , dateTime ));

				// Stores the same day that was passed to the SQL, so the early-return check
				// matches on the next call for that day.
				_minimumMustListCache.Value.Add( customerInternalId , ((DateTime)dateTime).Date );
			}
			else {
				DatabaseContext.Current.Database.ExecuteNonQuery(
					UpdateInsertedDateMinimumMustListProductsStatement
					, false
					, new DbDateTimeParameter( "currentDateTime" , dateTime )
					, new DbIntParameter( "customerId" , customerInternalId ) );

				_minimumMustListCache.Value[customerInternalId] = ((DateTime)dateTime).Date;
			}
		}

		/// <summary>
		/// When onlyOldData is true, customers built today keep their rows and all others are
		/// removed; when it is false, every row is removed. Each delete first checks sqlite_master,
		/// so a table that does not exist is skipped.
		/// </summary>
		internal static void ClearMinimumMustListProducts(bool onlyOldData) {
			if (onlyOldData) {
				//we get if there is minimum must list table in the db
				if (DatabaseContext.Current.Database.ExecuteScalar<int>(
					CheckIfTableMinimumMustListProductsExistsStatement
				) == 1) {
					//the table exists, so we delete the old rows from it before InsertedMinimumMustListProducts is cleaned
					DatabaseContext.Current.Database.ExecuteNonQuery(
						DeleteAllOldMinimumMustListProductsStatement
						, false
						, new DbDateTimeParameter( "currentDateTime" , CurrentDateTime.Instance.Get() ) );
				}
				//we get if there is InsertedMinimumMustListProducts table in the db
				if (DatabaseContext.Current.Database.ExecuteScalar<int>(
					CheckIfTableInsertedMinimumMustListProductsExistsStatement
				) == 1) {
					DatabaseContext.Current.Database.ExecuteNonQuery(
						DeleteAllOldInsertedMinimumMustListProductsStatement
						, false
						, new DbDateTimeParameter( "currentDateTime" , CurrentDateTime.Instance.Get() ) );
				}
			}
			else {
				//we get if there is minimum must list table in the db
				if (DatabaseContext.Current.Database.ExecuteScalar<int>(
					CheckIfTableMinimumMustListProductsExistsStatement
				) == 1) {
					//the table exists
					DatabaseContext.Current.Database.ExecuteNonQuery( DeleteAllMinimumMustListProductsStatement );
				}
				//we get if there is InsertedMinimumMustListProducts table in the db
				if (DatabaseContext.Current.Database.ExecuteScalar<int>(
					CheckIfTableInsertedMinimumMustListProductsExistsStatement
				) == 1) {
					DatabaseContext.Current.Database.ExecuteNonQuery( DeleteAllInsertedMinimumMustListProductsStatement );
				}
			}

			// Forces a reload from the marker table. A stale dictionary would still report
			// customers as built today and skip rebuilding rows that were just deleted.
			_minimumMustListCache = new Lazy<Dictionary<int , DateTime>>( SetMinimumMustListCache );
		}

		/// <summary>
		/// Both statements use IF NOT EXISTS, so repeated calls keep the tables and the rows
		/// already in them.
		/// </summary>
		internal static void CreateMinimumMustListProductsTables() {
			DatabaseContext.Current.Database.ExecuteNonQuery( CreateInsertedMinimumMustListProductsStatement );
			DatabaseContext.Current.Database.ExecuteNonQuery( CreateMinimumMustListProductsStatement );

			// Reloads the dictionary from the marker table as it now stands.
			_minimumMustListCache = new Lazy<Dictionary<int , DateTime>>( SetMinimumMustListCache );
		}


		internal static void DropMinimumMustListProductsTables() {
			// IF EXISTS makes each drop do nothing when its table is missing.
			DatabaseContext.Current.Database.ExecuteNonQuery( DropInsertedMinimumMustListProductsStatement );
			DatabaseContext.Current.Database.ExecuteNonQuery( DropMinimumMustListProductsStatement );
		}

		/// <summary>
		/// Builds the customer-to-day dictionary from the marker table. CustomerId is that table's
		/// primary key, so no duplicate key reaches ToDictionary.
		/// </summary>
		private static Dictionary<int , DateTime> SetMinimumMustListCache() {
			using (DbDataReader minimumMustListProductsTable = DatabaseContext.Current.Database.ExecuteQuery(
				   GetAllInsertedMinimumMustListProductsStatement )) {
				return minimumMustListProductsTable.ToDictionary(
				   readerData => readerData.GetIntValue( "CustomerId" ).GetValueOrDefault()
				 , readerData => readerData.GetDateTimeValue( "InsertDate" ).GetValueOrDefault() );
			}
		}
	}
}
