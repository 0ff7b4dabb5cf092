/*
 * Reads the OrderBatch rows that belong to one compensation row, keyed by OB_ID, and turns each
 * key into a ReadOnlyCompensationItemBatch on demand; the compensation and row ids given to the
 * constructor both filter the query and are handed to every batch built by Load.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
	public class ReadOnlyCompensationItemBatchCollection
		: BusinessObjectCollection<int, ReadOnlyCompensationItemBatch>
	{
		/// <summary>
		/// The fragment begins with "and", so it only works after an existing where condition; it
		/// keeps batches whose ORD_TID and ORDR_ID both match.
		/// </summary>
		private const string OnlyCompensatedRowBatchesStatement = 
			@"
         and OrderBatch.ORD_TID = @ordTid
           and OrderBatch.ORDR_ID = @ordrId";

		private readonly int _compensationId;
		private readonly int _conpensationRowId;

		/// <summary>
		/// Each id is used twice: once as a query parameter and once as a field, so Load can build
		/// batches bound to the same compensation and row.
		/// </summary>
		internal ReadOnlyCompensationItemBatchCollection( int compensationId, int conpensationRowId )
			: base( "OB_ID",
				"OrderBatch",
				OnlyCompensatedRowBatchesStatement,
				new DbIntParameter( "ordTid", compensationId ),
				new DbIntParameter( "ordrId", conpensationRowId ) )
		{
			_compensationId = compensationId;
			_conpensationRowId = conpensationRowId;
		}

		public ReadOnlyCompensationItemBatch GetReadOnlyCompensationItemBatch( int readOnlyCompensationItemBatchPrimaryKey )
		{
			return GetObjectByInternalId( readOnlyCompensationItemBatchPrimaryKey );
		}

		public ReadOnlyCompensationItemBatch GetReadOnlyCompensationItemBatchAtIndex( int index )
		{
			return GetObjectAtIndex( index );
		}

		/// <summary>
		/// Only the OB_ID key varies per call; the two ids come from the constructor.
		/// </summary>
		protected override ReadOnlyCompensationItemBatch Load( int primaryKey )
		{
			return new ReadOnlyCompensationItemBatch( _compensationId, _conpensationRowId, primaryKey );
		}
	}
}
