/*
 * Reads the OrderRow rows of one final compensation whose ORDR_IntType is the Compensation item
 * type, ordered by ORDR_SeqNo. Each row key becomes a ReadOnlyCompensationItem bound to the same
 * FinalCompensation object, found either by ORDR_ID or by position.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.Documents.Compensations
{
	public class ReadOnlyCompensationItemCollection
		: BusinessObjectCollection<int, ReadOnlyCompensationItem>
	{
		/// <summary>
		/// Both fragments start with "and" and are concatenated in the constructor, so a row must
		/// pass both conditions.
		/// </summary>
		private const string OnlyCompensationRowStatement = 
			@"
         and OrderRow.ORD_TID = @ordTid";

		private const string OnlyCompensationRowTypeStatement = 
			@"
         and OrderRow.ORDR_IntType = @compensation";
	
		private readonly FinalCompensation _finalCompensation;

		/// <summary>
		/// The item type is passed as its int value, so only rows whose ORDR_IntType equals that
		/// value are kept.
		/// </summary>
		internal ReadOnlyCompensationItemCollection( FinalCompensation finalCompensation )
			: base( "ORDR_ID",
				"OrderRow",
				OnlyCompensationRowStatement + OnlyCompensationRowTypeStatement,
				new DbIntParameter( "ordTid", finalCompensation.CompensationInternalId ),
				new DbIntParameter( "compensation", (int) CompensationItemType.Compensation ) )
		{
			// Rows are sorted by ascending ORDR_SeqNo, so index 0 is the row with the lowest
			// sequence number.
			SetItemsOrder( new SortingDescription( "ORDR_SeqNo", SortingDirection.Ascending ) );
			_finalCompensation = finalCompensation;
		}

		public ReadOnlyCompensationItem GetCompensationItem( int compensationItemInternalId )
		{
			return GetObjectByInternalId( compensationItemInternalId );
		}

		public ReadOnlyCompensationItem GetCompensationItemAtIndex( int index )
		{
			return GetObjectAtIndex( index );
		}

		protected override ReadOnlyCompensationItem Load( int primaryKey )
		{
			return new ReadOnlyCompensationItem( _finalCompensation, primaryKey );
		}
	}
}
