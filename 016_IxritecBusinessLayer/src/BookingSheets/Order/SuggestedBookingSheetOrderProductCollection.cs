/*
 * Loads the products of one suggested booking sheet order group once and exposes a filtered view
 * of them. InitProductGroup builds the full list the first time it runs, from a definition-side
 * product collection limited to products with a correct budget for the order's customer, user and
 * sales team, and wraps each as an order product. Each LoadItems call rebuilds the view from that
 * cached list and sets IsLoaded. Count and the lookup methods throw InvalidOperationException
 * until a LoadItems call has run, and enumeration walks the current view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
	public class SuggestedBookingSheetOrderProductCollection :
		IEnumerable<SuggestedBookingSheetOrderProduct>
	{
		#region Private fields.

		private readonly SuggestedBookingSheetOrderProductGroup _suggestedBookingSheetOrderProductGroup;
		private readonly SuggestedBookingSheetOrder _suggestedBookingSheetOrder;
		/// <summary>
		/// Stays null until InitProductGroup first runs and is never rebuilt afterwards, so later
		/// loads reuse the same product objects.
		/// </summary>
		private List<SuggestedBookingSheetOrderProduct> _allProducts;
		/// <summary>
		/// Starts empty, so enumerating before any load yields nothing.
		/// </summary>
		private List<SuggestedBookingSheetOrderProduct> _products;

		#endregion


		#region Constructors.

		internal SuggestedBookingSheetOrderProductCollection
			(SuggestedBookingSheetOrderProductGroup suggestedBookingSheetOrderProductGroup,
				SuggestedBookingSheetOrder suggestedBookingSheetOrder)
		{
			_suggestedBookingSheetOrderProductGroup = suggestedBookingSheetOrderProductGroup;
			_suggestedBookingSheetOrder = suggestedBookingSheetOrder;
			_products = new List<SuggestedBookingSheetOrderProduct>();
		}

		#endregion


		#region Internal/Private properties.

		internal bool IsLoaded { get; private set; }

		/// <summary>
		/// A product counts as filled when the relevant quantity has a value and a unit is set.
		/// Each Not-filled property is the exact complement of its matching Filled one, and every
		/// call returns a new list.
		/// </summary>
		internal List<SuggestedBookingSheetOrderProduct> FilledConfirmedProducts =>
			_allProducts
				.Where(x => x.ConfirmedQty.HasValue && x.Unit != null)
				.ToList();

		internal List<SuggestedBookingSheetOrderProduct> NotFilledConfirmedProducts =>
			_allProducts
				.Where(x => !x.ConfirmedQty.HasValue || x.Unit == null)
				.ToList();

		internal List<SuggestedBookingSheetOrderProduct> FilledSuggestedProducts =>
			_allProducts
				.Where(x => x.SuggestedQty.HasValue && x.Unit != null)
				.ToList();

		internal List<SuggestedBookingSheetOrderProduct> NotFilledSuggestedProducts =>
			_allProducts
				.Where(x => !x.SuggestedQty.HasValue || x.Unit == null)
				.ToList();

		internal List<SuggestedBookingSheetOrderProduct> FilledProducts =>
			_allProducts
				.Where(x => (x.ConfirmedQty.HasValue || x.SuggestedQty.HasValue) && x.Unit != null)
				.ToList();

		internal List<SuggestedBookingSheetOrderProduct> AllProducts =>
			_allProducts.ToList();
		#endregion


		#region Public methods.

		public IEnumerable<int> LoadItems()
		{
			InitProductGroup();
			// A copy is taken, so the view is a separate list from the cached full list.
			_products = _allProducts.ToList();
			IsLoaded = true;
			return _products.Select(x => x.Product.ProductInternalId);
		}

		public IEnumerable<int> LoadItems(BookingSheetOrderProductCollectionFilterBuilder filterBuilder)
		{
			InitProductGroup();

			// When both flags are set, the filled branch wins and the non-filled flag is ignored.
			if (filterBuilder.FilledBookingSheetOrderProductsOnly)
			{
				// With no kind given, either quantity counts. A value matching neither case leaves
				// the previous view unchanged.
				if (filterBuilder.FilteredProductsOnly != null)
					switch (filterBuilder.FilteredProductsOnly)
					{
						case FilteredBookingSheetOrderProductsOnly.Suggested:
						{
							_products = _allProducts
								.Where(x => x.SuggestedQty.HasValue && x.Unit != null)
								.ToList();
						}
							break;
						case FilteredBookingSheetOrderProductsOnly.Confirmed:
						{
							_products = _allProducts
								.Where(x => x.ConfirmedQty.HasValue && x.Unit != null)
								.ToList();
						}
							break;
					}
				else
					_products = _allProducts
						.Where(x => (x.ConfirmedQty.HasValue || x.SuggestedQty.HasValue) && x.Unit != null)
						.ToList();
			}
			else if (filterBuilder.NonFilledBookingSheetOrderProductsOnly)
			{
				if (filterBuilder.FilteredProductsOnly != null)
					switch (filterBuilder.FilteredProductsOnly)
					{
						case FilteredBookingSheetOrderProductsOnly.Suggested:
						{
							_products = _allProducts
								.Where(x => !x.SuggestedQty.HasValue || x.Unit == null)
								.ToList();
						}
							break;
						case FilteredBookingSheetOrderProductsOnly.Confirmed:
						{
							_products = _allProducts
								.Where(x => !x.ConfirmedQty.HasValue || x.Unit == null)
								.ToList();
						}
							break;
					}
				else
					_products = _allProducts
						.Where(x => (!x.ConfirmedQty.HasValue && !x.SuggestedQty.HasValue) || x.Unit == null)
						.ToList();
			}
			else
			{
				// Unlike the parameterless overload, the view here is the cached list itself, not
				// a copy.
				_products = _allProducts;
			}

			IsLoaded = true;
			// The IDs are produced lazily from the view as it stands when the result is
			// enumerated.
			return _products.Select(x => x.Product.ProductInternalId);
		}

		public int Count()
		{
			if (!IsLoaded)
				throw new InvalidOperationException();

			return _products.Count;
		}

		public SuggestedBookingSheetOrderProduct GetSuggestedBookingSheetOrderProduct(int productInternalId)
		{
			if (!IsLoaded)
				throw new InvalidOperationException();

			// Products with no Product are skipped, and null is returned when nothing matches.
			return _products.FirstOrDefault(x => x.Product != null && x.Product.ProductInternalId == productInternalId);
		}

		public SuggestedBookingSheetOrderProduct GetSuggestedBookingSheetOrderProductAtIndex(int index)
		{
			if (!IsLoaded)
				throw new InvalidOperationException();

			// An index outside the view throws ArgumentOutOfRangeException from the list.
			return _products[index];
		}

		#endregion


		#region Other IEnumerator implementations.

		public IEnumerator<SuggestedBookingSheetOrderProduct> GetEnumerator()
		{
			return _products.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion


		#region Private methods.

		private void InitProductGroup()
		{
			if (_allProducts == null)
			{
				var suggestedBookingSheetProductCollection =
					new BookingSheets.Definition.SuggestedBookingSheetProductCollection(_suggestedBookingSheetOrderProductGroup);
				// The budget restriction has to be set before LoadItems so that it shapes the
				// returned keys.
				suggestedBookingSheetProductCollection.SetOnlyProductsWithCorrectBudget(
					_suggestedBookingSheetOrder.Customer, _suggestedBookingSheetOrder.User,
					_suggestedBookingSheetOrder.BookingSheetDefinition.SalesTeam);
				_allProducts = suggestedBookingSheetProductCollection.LoadItems()
					.Select(pk => new SuggestedBookingSheetOrderProduct(_suggestedBookingSheetOrderProductGroup,
						_suggestedBookingSheetOrder, pk))
					.ToList();
			}
		}

		#endregion
	}
}
