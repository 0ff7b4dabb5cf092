/*
 * Builds a list of assortment categories from one of three source collections, chosen by the
 * configured assortment mode. The constructor creates only the source collection for the current
 * mode. LoadItems then loads that collection, wraps each item together with the banner and the
 * customer data, and marks the collection as loaded. Count and enumeration read the resulting
 * list, so LoadItems has to run before them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixritec.BusinessLayer.Products;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Infrastructure;

namespace Ixritec.BusinessLayer.Customers.Assortment
{
	public class AssortmentCategoryCollection : IEnumerable<AssortmentCategory>
	{
		readonly BusinessObjectCollection<int, ProductCategory> _productCategories;

		readonly BusinessObjectCollection<int, ProductBrand> _productBrands;

		readonly BusinessObjectCollection<int, AssortmentProductCategory> _assortmentProductCategories;

		readonly CustomerSTData _customerStData;

		readonly AssortmentBanner _assortmentBanner;

		List<AssortmentCategory> _assortmentCategories;

		/// <summary>
		/// Set only by LoadItems; Count checks it before reading the list.
		/// </summary>
		internal bool IsLoaded { get; private set; }

		internal AssortmentCategoryCollection(AssortmentBanner assortmentBanner, CustomerSTData customerStData)
		{
			_assortmentBanner = assortmentBanner;
			_customerStData = customerStData;

			// Only the field for the current mode is assigned, and the other two stay null.
			switch (Configuration.AssortmentMode)
			{
				case AssortmentMode.ProductHierarchy:
					_productCategories = new ProductCategoryCollection(false, true);
					break;

				case AssortmentMode.BrandHierarchy:
					_productBrands = new ProductBrandCollection(false, true);
					break;

				case AssortmentMode.AssortmentProductHierarchy:
					_assortmentProductCategories = new AssortmentProductCategoryCollection(_customerStData.SalesTeam, false, true);
					break;
			}
		}

		public IEnumerable<int> LoadItems()
		{
			// A fresh list on each call, so calling LoadItems again rebuilds the contents rather
			// than appending to them.
			_assortmentCategories = new List<AssortmentCategory>();

			switch (Configuration.AssortmentMode)
			{
				case AssortmentMode.ProductHierarchy:
					_productCategories.LoadItems();
					_assortmentCategories.AddRange(_productCategories.Select(x => new AssortmentCategory(_assortmentBanner, x, _customerStData)));
					break;

				case AssortmentMode.BrandHierarchy:
					_productBrands.LoadItems();
					_assortmentCategories.AddRange(_productBrands.Select(x => new AssortmentCategory(_assortmentBanner, x, _customerStData)));
					break;

				case AssortmentMode.AssortmentProductHierarchy:
					_assortmentProductCategories.LoadItems();
					_assortmentCategories.AddRange(_assortmentProductCategories.Select(x => new AssortmentCategory(_assortmentBanner, x, _customerStData)));
					break;
			}

			// Set even when the mode matches none of the cases, which leaves the list empty.
			IsLoaded = true;

			// This is a deferred Select, so the ids are read from the list when the caller
			// enumerates them.
			return _assortmentCategories.Select(x => x.AssortmentCategoryInternalId);
		}

		public int Count()
		{
			if (!IsLoaded)
			{
				throw new InvalidOperationException();
			}

			return _assortmentCategories.Count;
		}

		public IEnumerator<AssortmentCategory> GetEnumerator()
		{
			return _assortmentCategories.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
