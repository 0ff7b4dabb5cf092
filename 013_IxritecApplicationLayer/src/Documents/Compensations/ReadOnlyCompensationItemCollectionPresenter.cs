/*
 * Collection presenter of compensation items that also carries two totals, one with VAT and one
 * without. The caller supplies both at construction, and they are stored as given, not computed
 * from the items.
 */
#region

using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core.Presenters;

#endregion

namespace Ixritec.ApplicationLayer.Documents.Compensations
{
	public class ReadOnlyCompensationItemCollectionPresenter : CollectionPresenter<ReadOnlyCompensationItem>
	{
		private readonly decimal _sumTotalValue;
		private readonly decimal _sumTotalValueWithoutVAT;

		internal ReadOnlyCompensationItemCollectionPresenter(List<ReadOnlyCompensationItem> sourceCollection, decimal sumTotalValue, decimal sumTotalValueWithoutVAT) :
			base(sourceCollection)
		{
			_sumTotalValue = sumTotalValue;
			_sumTotalValueWithoutVAT = sumTotalValueWithoutVAT;
		}

		public decimal SumTotalValue
		{
			get { return _sumTotalValue; }
		}

		public decimal SumTotalValueWithoutVAT
		{
			get { return _sumTotalValueWithoutVAT; }
		}
	}
}
