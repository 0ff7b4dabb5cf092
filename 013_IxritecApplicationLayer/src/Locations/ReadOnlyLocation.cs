/*
 * Read-only location wrapper that loads its POS materials, elements and products from the
 * business-layer location on demand and caches them. Each count and each list is fetched through
 * CustomTaskScheduler and kept in a nullable or null-checked field. Later calls return the cached
 * value, and the list getters wrap the cached list in a new CollectionPresenter each time.
 * Products are gathered by walking every element and loading its product collection. Nothing in
 * this class clears the caches, so later changes to the business-layer location do not show up
 * after the first call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Locations.Questions;
using Ixritec.BusinessLayer.Locations;

namespace Ixritec.ApplicationLayer.Locations
{
	public class ReadOnlyLocation : Location
	{
		private readonly Ixritec.BusinessLayer.Locations.Location _location;
		private List<ReadOnlyLocationElement> _readOnlyLocationElements;
		private List<ReadOnlyLocationProduct> _readOnlyLocationProducts;
		private List<LocationPOSMaterial> _readOnlyLocationPOSMaterials;

		/// <summary>
		/// Null means not yet counted; each is filled on its first request.
		/// </summary>
		private int? _countProducts;
		private int? _countElements;
		private int? _countPOSMaterials;

		internal ReadOnlyLocation(Ixritec.BusinessLayer.Locations.Location location)
		: base(location)
		{
			_location = location;
		}

		public override bool IsReadOnly { get { return true; } }

		public override async Task<int> GetPOSMaterialsCountAsync()
		{
			if (!_countPOSMaterials.HasValue)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var posMaterials = _location.POSMaterials;
					posMaterials.LoadItems();
					_countPOSMaterials = posMaterials.Count;
				});
			}
			// The value is set inside the awaited lambda, so it is present here once the scheduled
			// work completes.
			return _countPOSMaterials.Value;
		}

		public override async Task<int> GetElementsCountAsync()
		{
			if (!_countElements.HasValue)
			{
				await CustomTaskScheduler.Schedule(() =>
				{
					var locationElements = _location.Elements;
					locationElements.LoadItems();
					_countElements = locationElements.Count;
				});
			}
			return _countElements.Value;
		}

		public override async Task<int> GetProductsCountAsync()
		{
			if (!_countProducts.HasValue)
			{
				// Starting at 0 matters: adding to a null int? leaves it null, so without this the
				// sum would never accumulate.
				_countProducts = 0;
				await CustomTaskScheduler.Schedule(() =>
				{
					var locationElements = _location.Elements;
					locationElements.LoadItems();
					// Sums across elements: elements with 2 and 3 products give a count of 5.
					foreach (var locationElement in locationElements)
					{
						var locationProducts = locationElement.Products;
						locationProducts.LoadItems();
						_countProducts += locationProducts.Count;
					}
				});
			}
			return _countProducts.Value;
		}

		public override async Task<CollectionPresenter<LocationPOSMaterial>> GetPOSMaterialsAsync()
		{
			if (_readOnlyLocationPOSMaterials == null)
			{
				_readOnlyLocationPOSMaterials = await GetReadOnlyPOSMaterialsAsync();
			}
			// Each call returns a new presenter, but all of them share the one cached list.
			return new CollectionPresenter<LocationPOSMaterial>(_readOnlyLocationPOSMaterials);
		}

		public async Task<CollectionPresenter<ReadOnlyLocationElement>> GetElementsAsync()
		{
			if (_readOnlyLocationElements == null)
			{
				_readOnlyLocationElements = await GetReadOnlyElementsAsync();
			}
			return new CollectionPresenter<ReadOnlyLocationElement>(_readOnlyLocationElements);
		}

		/// <summary>
		/// Flattens the products of all elements into one list, in element order.
		/// </summary>
		public async Task<CollectionPresenter<ReadOnlyLocationProduct>> GetProductsAsync()
		{
			if (_readOnlyLocationProducts == null)
			{
				_readOnlyLocationProducts = await GetReadOnlyProductsAsync();
			}
			return new CollectionPresenter<ReadOnlyLocationProduct>(_readOnlyLocationProducts);
		}

		/// <summary>
		/// Builds a fresh list each time it is called; only the public getters cache the result.
		/// </summary>
		private async Task<List<LocationPOSMaterial>> GetReadOnlyPOSMaterialsAsync()
		{
			var readOnlyLocationPOSMaterials = new List<LocationPOSMaterial>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var locationPOSMaterials = _location.POSMaterials;
				locationPOSMaterials.LoadItems();

				foreach (var locationPOSMaterial in locationPOSMaterials)
				{
					readOnlyLocationPOSMaterials.Add(new LocationPOSMaterial(locationPOSMaterial));
				}
			});

			return readOnlyLocationPOSMaterials;
		}

		private async Task<List<ReadOnlyLocationElement>> GetReadOnlyElementsAsync()
		{
			var readOnlyLocationElements = new List<ReadOnlyLocationElement>();

			await CustomTaskScheduler.Schedule(() =>
			{
				var locationElements = _location.Elements;
				locationElements.LoadItems();

				foreach (var locationElement in locationElements)
				{
					readOnlyLocationElements.Add(new ReadOnlyLocationElement(locationElement));
				}
			});

			return readOnlyLocationElements;
		}

		private async Task<List<ReadOnlyLocationProduct>> GetReadOnlyProductsAsync()
		{
			var readOnlyLocationProducts = new List<ReadOnlyLocationProduct>();

			// Loads the elements first and then each element's products, the same traversal
			// GetProductsCountAsync uses.
			await CustomTaskScheduler.Schedule(() =>
			{
				var locationElements = _location.Elements;
				locationElements.LoadItems();

				foreach (var locationElement in locationElements)
				{
					var locationProducts = locationElement.Products;
					locationProducts.LoadItems();

					foreach (var locationProduct in locationProducts)
					{
						readOnlyLocationProducts.Add(new ReadOnlyLocationProduct(locationProduct));
					}
				}
			});

			return readOnlyLocationProducts;
		}
	}
}
