/*
 * Read-only view of one batch of a compensation item, built from either a read-only or an editable
 * business-layer batch. Each property reads the read-only batch when it is set, and otherwise
 * reads the editable one.
 */
#region

using System;
using Bl = Ixritec.BusinessLayer;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
	public class ReadOnlyCompensationItemBatch
	{
		/// <summary>
		/// Each constructor assigns only one of these, and the other stays null. The properties
		/// choose between them by testing the read-only field.
		/// </summary>
		private readonly Bl.Documents.Compensations.EditableCompensationItemBatch _editableCompensationItemBatch;
		private readonly Bl.Documents.Compensations.ReadOnlyCompensationItemBatch _readOnlyCompensationItemBatch;

		internal ReadOnlyCompensationItemBatch(Bl.Documents.Compensations.ReadOnlyCompensationItemBatch readOnlyCompensationItemBatch)
		{
			_readOnlyCompensationItemBatch = readOnlyCompensationItemBatch;
		}

		internal ReadOnlyCompensationItemBatch(Bl.Documents.Compensations.EditableCompensationItemBatch editableCompensationItemBatch)
		{
			_editableCompensationItemBatch = editableCompensationItemBatch;
		}

		public string BatchNumber
		{
			get { return _readOnlyCompensationItemBatch != null ? _readOnlyCompensationItemBatch.BatchNumber : _editableCompensationItemBatch.BatchNumber; }
		}

		public decimal Quantity
		{
			get { return _readOnlyCompensationItemBatch != null ? _readOnlyCompensationItemBatch.Quantity : _editableCompensationItemBatch.Quantity; }
		}

		public DateTime? BestBeforeDate
		{
			// Passed through unchanged from whichever batch is wrapped, including a null date.
			get { return _readOnlyCompensationItemBatch != null ? _readOnlyCompensationItemBatch.BestBeforeDate : _editableCompensationItemBatch.BestBeforeDate; }
		}
	}
}
