/*
 * Tracks a group rebate between checks by holding the previous rebate and the one set since the
 * last Reset.
 */
namespace Ixritec.BusinessLayer.BookingSheets.Order
{
	internal class BookingSheetGroupRebateChangedObject
	{
		private decimal? _oldRebate;
		private decimal? _newRebate;

		internal BookingSheetGroupRebateChangedObject(decimal rebate)
		{
			_newRebate = rebate;
		}

		/// <summary>
		/// With no rebate on either side it reports a change. Otherwise it compares the two, so an
		/// old 5 and a new 5 give false, and an old null and a new 5 give true.
		/// </summary>
		internal bool HasRebateChanged
		{
			get
			{
				if (_oldRebate.HasValue || _newRebate.HasValue)
				{
					return _oldRebate != _newRebate;
				}
				return true;
			}
		}

		internal bool WasChecked
		{
			get
			{
				return _newRebate.HasValue;
			}
		}

		internal void SetNewRebate(decimal newRebate)
		{
			_newRebate = newRebate;
		}

		/// <summary>
		/// Moves the new rebate to the old one and clears the new one, so WasChecked stays false
		/// until SetNewRebate is called.
		/// </summary>
		internal void Reset()
		{
			_oldRebate = _newRebate;
			_newRebate = null;
		}
	}
}
