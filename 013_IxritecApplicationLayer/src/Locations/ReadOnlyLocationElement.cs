/*
 * Read-only location element that loads and caches its products from the business-layer element on
 * demand. The count and the product list are cached separately, so asking for the count does not
 * fill the list, and filling the list does not set the count. Both read the same business-layer
 * Products collection through CustomTaskScheduler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Locations
{
	public class ReadOnlyLocationElement : LocationElement
	{
		private readonly Ixritec.BusinessLayer.Locations.LocationElement _readOnlyLocationElement;
		private List<ReadOnlyLocationProduct> _readOnlyLocationProducts;

		/// <summary>
		/// Null until the first GetProductsCountAsync call has completed.
		/// </summary>
		private int? _countProducts;

		internal ReadOnlyLocationElement(Ixritec.BusinessLayer.Locations.LocationElement locationElement)
			: base(locationElement)
		{
			_readOnlyLocationElement = locationElement;
		}

		public override bool IsReadOnly { get { return true; } }

		public override async Task<int> GetProductsCountAsync()
		{
			if (!_countProducts.HasValue)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var locationProducts = _readOnlyLocationElement.Products;
					locationProducts.LoadItems();
					_countProducts = locationProducts.Count;
				});
			}
			return _countProducts.Value;
		}

		public async Task<CollectionPresenter<ReadOnlyLocationProduct>> GetProductsAsync()
		{
			if (_readOnlyLocationProducts == null)
			{
				_readOnlyLocationProducts = await GetReadOnlyLocationProductsAsync();
			}
			// Every call wraps the same cached list in a new CollectionPresenter.
			return new CollectionPresenter<ReadOnlyLocationProduct>(_readOnlyLocationProducts);
		}

		private async Task<List<ReadOnlyLocationProduct>> GetReadOnlyLocationProductsAsync()
		{
			var readOnlyLocationProducts = new List<ReadOnlyLocationProduct>();

			// Runs the business-layer load through the scheduler and fills the captured list,
			// which is complete once the await returns.
			await CustomTaskScheduler.Schedule(() =>
			{
				var locationProducts = _readOnlyLocationElement.Products;
				locationProducts.LoadItems();

				foreach (var locationProduct in locationProducts)
				{
					readOnlyLocationProducts.Add(new ReadOnlyLocationProduct(locationProduct));
				}
			});

			return readOnlyLocationProducts;
		}
	}
}
