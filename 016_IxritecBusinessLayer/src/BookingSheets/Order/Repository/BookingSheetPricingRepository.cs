/*
 * Prices the products of a booking sheet order and keeps the order's confirmed and suggested
 * totals equal to the sum of its products' values. InitializePricing clears the order totals,
 * loads every product group and product, and gives each product a display unit and a base price.
 * It then passes each product through the recalculation methods with no previous value, so the
 * totals are rebuilt from zero. Those recalculation methods can also be called on their own after
 * a single product changes; the caller passes the product's earlier value so only the difference
 * reaches the order total. Base price settings are read once from the order's configuration
 * repository and cached for the life of the instance.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Products;
using DbC = Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order.Repository
{
    /// <summary>
    /// Works on the one order given to the constructor; every total it changes is stored on that
    /// order, and the only state kept here is the cached settings.
    /// </summary>
    internal class BookingSheetPricingRepository
    {
        /// <summary>
        /// The order whose products are priced and whose ConfirmedValue and SuggestedValue totals
        /// are kept as running sums.
        /// </summary>
        private readonly EditableBookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Base price settings, read on the first call to GetBasePriceDisplayUnit or GetBasePrice
        /// and reused by both afterwards; null until then.
        /// </summary>
        private InitialSetOfBasePricesParameters? _initialSetOfBasePricesParameters;

        internal BookingSheetPricingRepository(EditableBookingSheetOrder bookingSheetOrder)
        {
            _bookingSheetOrder = bookingSheetOrder;
        }

        /// <summary>
        /// Sets the product's confirmed value to base price times confirmed quantity times the
        /// unit's conversion quantity, rounded to four decimals, and moves the order's
        /// ConfirmedValue by the difference. Pass the product's value from before the change as
        /// oldConfirmedValue, or null when it was never counted in the total. Example: with an
        /// order total of 100, an old value of 20, a base price of 2.5, a quantity of 4 and a unit
        /// quantity of 6, the new value is 60 and the order total becomes 100 - 20 + 60 = 140.
        /// </summary>
        internal void RecalculateConfirmedValue(BookingSheetOrderProduct bookingSheetOrderProduct, decimal? oldConfirmedValue)
        {
            // Only the first non-null cast, in the order checked below, supplies the quantities. A
            // product of none of these types keeps both quantities null and so gets a null value.
            var suggestedBookingSheetOrderProduct = bookingSheetOrderProduct as SuggestedBookingSheetOrderProduct;
            var confirmedSuggestedBookingSheetOrderProduct = bookingSheetOrderProduct as ConfirmedSuggestedBookingSheetOrderProduct;
            var officialBookingSheetOrderProduct = bookingSheetOrderProduct as OfficialBookingSheetOrderProduct;

            var basePrice = bookingSheetOrderProduct.BasePrice;
            decimal? confirmedQty = null;
            decimal? convertionQty = null;

            if (suggestedBookingSheetOrderProduct != null)
            {
                confirmedQty = suggestedBookingSheetOrderProduct.ConfirmedQty;
                convertionQty = suggestedBookingSheetOrderProduct.Unit == null ? (decimal?)null : Convert.ToDecimal(suggestedBookingSheetOrderProduct.Unit.Qty);
            }
            else if (confirmedSuggestedBookingSheetOrderProduct != null)
            {
                confirmedQty = confirmedSuggestedBookingSheetOrderProduct.ConfirmedQty;
                convertionQty = confirmedSuggestedBookingSheetOrderProduct.Unit == null ? (decimal?)null : Convert.ToDecimal(confirmedSuggestedBookingSheetOrderProduct.Unit.Qty);
            }
            else if (officialBookingSheetOrderProduct != null)
            {
                confirmedQty = officialBookingSheetOrderProduct.ConfirmedQty;
                convertionQty = officialBookingSheetOrderProduct.Unit == null ? (decimal?)null : Convert.ToDecimal(officialBookingSheetOrderProduct.Unit.Qty);
            }

            // The old value is removed before the new one is computed. A null order total counts
            // as zero, so the total can be negative here until the new value is added.
            if (oldConfirmedValue.HasValue)
            {
                _bookingSheetOrder.ConfirmedValue = _bookingSheetOrder.ConfirmedValue.GetValueOrDefault(Decimal.Zero) - oldConfirmedValue.Value;
            }

            // Any missing input yields null rather than zero. Math.Round with a digit count rounds
            // midpoints to even.
            bookingSheetOrderProduct.ConfirmedValue = basePrice == null || !confirmedQty.HasValue || !convertionQty.HasValue ? (decimal?)null : Math.Round((basePrice.Value * confirmedQty.Value) * convertionQty.Value, 4);

            // A null result adds nothing, so after the subtraction above the product simply drops
            // out of the order total.
            if (bookingSheetOrderProduct.ConfirmedValue.HasValue)
            {
                _bookingSheetOrder.ConfirmedValue = _bookingSheetOrder.ConfirmedValue.GetValueOrDefault(Decimal.Zero) + bookingSheetOrderProduct.ConfirmedValue.Value;
            }
        }

        /// <summary>
        /// Uses the same running-total scheme as RecalculateConfirmedValue, applied to the
        /// suggested quantity and the order's SuggestedValue.
        /// </summary>
        internal void RecalculateSuggestedValue(BookingSheetOrderProduct bookingSheetOrderProduct, decimal? oldSuggestedValue)
        {
            // Official products are not checked here, so for them and for any other type the
            // suggested value becomes null.
            var suggestedBookingSheetOrderProduct = bookingSheetOrderProduct as SuggestedBookingSheetOrderProduct;
            var confirmedSuggestedBookingSheetOrderProduct = bookingSheetOrderProduct as ConfirmedSuggestedBookingSheetOrderProduct;

            var basePrice = bookingSheetOrderProduct.BasePrice;
            decimal? suggestedQty = null;
            decimal? convertionQty = null;

            if (suggestedBookingSheetOrderProduct != null)
            {
                suggestedQty = suggestedBookingSheetOrderProduct.SuggestedQty;
                convertionQty = suggestedBookingSheetOrderProduct.Unit == null ? (decimal?)null : Convert.ToDecimal(suggestedBookingSheetOrderProduct.Unit.Qty);
            }
            else if (confirmedSuggestedBookingSheetOrderProduct != null)
            {
                suggestedQty = confirmedSuggestedBookingSheetOrderProduct.SuggestedQty;
                convertionQty = confirmedSuggestedBookingSheetOrderProduct.Unit == null ? (decimal?)null : Convert.ToDecimal(confirmedSuggestedBookingSheetOrderProduct.Unit.Qty);
            }

            if (oldSuggestedValue.HasValue)
            {
                _bookingSheetOrder.SuggestedValue = _bookingSheetOrder.SuggestedValue.GetValueOrDefault(Decimal.Zero) - oldSuggestedValue.Value;
            }

            bookingSheetOrderProduct.SuggestedValue = basePrice == null || !suggestedQty.HasValue || !convertionQty.HasValue ? (decimal?)null : Math.Round((basePrice.Value * suggestedQty.Value) * convertionQty.Value, 4);

            if (bookingSheetOrderProduct.SuggestedValue.HasValue)
            {
                _bookingSheetOrder.SuggestedValue = _bookingSheetOrder.SuggestedValue.GetValueOrDefault(Decimal.Zero) + bookingSheetOrderProduct.SuggestedValue.Value;
            }
        }

        /// <summary>
        /// Rebuilds all pricing for the order from its product data. Totals are set to null first
        /// because every product is then recalculated with a null old value, so the first product
        /// adds to zero. Order types without a case below are left untouched.
        /// </summary>
        internal void InitializePricing()
        {
            switch (_bookingSheetOrder.Type)
            {
                case BookingSheetType.Official:
                    var officialBookingSheetOrder = (OfficialBookingSheetOrder)_bookingSheetOrder;
                    officialBookingSheetOrder.ConfirmedValue = null;

                    // Groups, and then each group's products, are loaded only if they are not
                    // loaded yet, before they are walked.
                    if (!officialBookingSheetOrder.ProductGroups.IsLoaded)
                    {
                        officialBookingSheetOrder.ProductGroups.LoadItems();
                    }

                    foreach (var officialBookingSheetOrderProductGroup in officialBookingSheetOrder.ProductGroups.AllProductGroups)
                    {
                        if (!officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts.IsLoaded)
                        {
                            officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts.LoadItems();
                        }

                        foreach (var officialBookingSheetOrderProduct in officialBookingSheetOrderProductGroup.OfficialBookingSheetOrderProducts.AllProducts)
                        {
                            officialBookingSheetOrderProduct.BasePriceDisplayUnit = GetBasePriceDisplayUnit();
                            officialBookingSheetOrderProduct.BasePrice = GetBasePrice(officialBookingSheetOrderProduct.Product);
                            RecalculateConfirmedValue(officialBookingSheetOrderProduct, null);
                        }
                    }
                    break;

                case BookingSheetType.Suggested:
                    var suggestedBookingSheetOrder = (SuggestedBookingSheetOrder)_bookingSheetOrder;
                    suggestedBookingSheetOrder.ConfirmedValue = null;
                    suggestedBookingSheetOrder.SuggestedValue = null;

                    if (!suggestedBookingSheetOrder.ProductGroups.IsLoaded)
                    {
                        suggestedBookingSheetOrder.ProductGroups.LoadItems();
                    }

                    foreach (var suggestedBookingSheetOrderProductGroup in suggestedBookingSheetOrder.ProductGroups.AllProductGroups)
                    {
                        if (!suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
                        {
                            suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.LoadItems();
                        }

                        foreach (var suggestedBookingSheetOrderProduct in suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.AllProducts)
                        {
                            suggestedBookingSheetOrderProduct.BasePriceDisplayUnit = GetBasePriceDisplayUnit();
                            suggestedBookingSheetOrderProduct.BasePrice = GetBasePrice(suggestedBookingSheetOrderProduct.Product);
                            // Suggested sheets carry both a confirmed and a suggested quantity, so
                            // both totals are rebuilt.
                            RecalculateConfirmedValue(suggestedBookingSheetOrderProduct, null);
                            RecalculateSuggestedValue(suggestedBookingSheetOrderProduct, null);
                        }
                    }
                    break;

                // Both types use a ConfirmedSuggested group collection and differ only in the
                // order class, so the cast is chosen by type and the rest of the loop is shared.
                case BookingSheetType.FinalSuggested:
                case BookingSheetType.ConfirmedSuggested:
                    ConfirmedSuggestedBookingSheetOrderProductGroupCollection confirmedSuggestedBookingSheetOrderProductGroupCollection;
                    if (_bookingSheetOrder.Type.Equals(BookingSheetType.ConfirmedSuggested))
                    {
                        var confirmedSuggestedBookingSheetOrder = (ConfirmedSuggestedBookingSheetOrder)_bookingSheetOrder;
                        confirmedSuggestedBookingSheetOrder.ConfirmedValue = null;
                        confirmedSuggestedBookingSheetOrder.SuggestedValue = null;
                        confirmedSuggestedBookingSheetOrderProductGroupCollection = confirmedSuggestedBookingSheetOrder.ProductGroups;
                    }
                    else
                    {
                        var confirmedSuggestedBookingSheetOrder = (FinalSuggestedBookingSheetOrder)_bookingSheetOrder;
                        confirmedSuggestedBookingSheetOrder.ConfirmedValue = null;
                        confirmedSuggestedBookingSheetOrder.SuggestedValue = null;
                        confirmedSuggestedBookingSheetOrderProductGroupCollection = confirmedSuggestedBookingSheetOrder.ProductGroups;
                    }

                    if (!confirmedSuggestedBookingSheetOrderProductGroupCollection.IsLoaded)
                    {
                        confirmedSuggestedBookingSheetOrderProductGroupCollection.LoadItems();
                    }

                    foreach (var confirmedSuggestedBookingSheetOrderProductGroup in confirmedSuggestedBookingSheetOrderProductGroupCollection.AllProductGroups)
                    {
                        if (!confirmedSuggestedBookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                        {
                            confirmedSuggestedBookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.LoadItems();
                        }

                        foreach (var confirmedSuggestedBookingSheetOrderProduct in confirmedSuggestedBookingSheetOrderProductGroup.ConfirmedSuggestedBookingSheetOrderProducts.AllProducts)
                        {
                            confirmedSuggestedBookingSheetOrderProduct.BasePriceDisplayUnit = GetBasePriceDisplayUnit();
                            // On a ConfirmedSuggested order, a product keeps any base price it
                            // already has and is priced only when that price is null. On a
                            // FinalSuggested order, the base price is always fetched again.
                            if (!_bookingSheetOrder.Type.Equals(BookingSheetType.ConfirmedSuggested) || confirmedSuggestedBookingSheetOrderProduct.BasePrice == null)
                            {
                                confirmedSuggestedBookingSheetOrderProduct.BasePrice = GetBasePrice(confirmedSuggestedBookingSheetOrderProduct.Product);
                            }
                            RecalculateConfirmedValue(confirmedSuggestedBookingSheetOrderProduct, null);
                            RecalculateSuggestedValue(confirmedSuggestedBookingSheetOrderProduct, null);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Maps the configured DisplayIn text to a display unit. Empty, null or unrecognised text
        /// leaves the Atomic default. The result depends only on the cached settings, so it is the
        /// same for every product of the order.
        /// </summary>
        private BookingSheetBasePriceDisplayUnit GetBasePriceDisplayUnit()
        {
            var result = BookingSheetBasePriceDisplayUnit.Atomic;

            var bookingSheetConfigurationRepository = _bookingSheetOrder.BookingSheetDefinition.BookingSheetConfigurationRepository;
            // This lazy read is shared with GetBasePrice; whichever method runs first loads the
            // settings.
            if (!_initialSetOfBasePricesParameters.HasValue)
            {
                _initialSetOfBasePricesParameters = bookingSheetConfigurationRepository.GetInitialSetOfBasePrices();
            }
            if (!String.IsNullOrEmpty(_initialSetOfBasePricesParameters.Value.DisplayIn))
            {
                switch (_initialSetOfBasePricesParameters.Value.DisplayIn)
                {
                    case "AtomicUnit":
                        result = BookingSheetBasePriceDisplayUnit.Atomic;
                        break;
                    case "DefaultUnit":
                        result = BookingSheetBasePriceDisplayUnit.Default;
                        break;
                    case "MinimumUnit":
                        result = BookingSheetBasePriceDisplayUnit.Minimum;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses the product's base price according to the configured Type. BuiltInBasePrice or
        /// an unrecognised type gives the product's own Price, and so does a custom setup with a
        /// missing setting, row or field value.
        /// </summary>
        private decimal GetBasePrice(Ixritec.BusinessLayer.Products.Product product)
        {
            var result = product.Price;

            var bookingSheetConfigurationRepository = _bookingSheetOrder.BookingSheetDefinition.BookingSheetConfigurationRepository;
            if (!_initialSetOfBasePricesParameters.HasValue)
            {
                _initialSetOfBasePricesParameters = bookingSheetConfigurationRepository.GetInitialSetOfBasePrices();
            }
            switch (_initialSetOfBasePricesParameters.Value.Type)
            {
                case "BuiltInBasePrice":
                    result = product.Price;
                    break;
                case "CustomBasePrice":
                    // CustomBasePrice runs a configured SQL statement for this order and product,
                    // then reads the price from a named field of the resulting row.
                    var xmlConfigurationSqlParameters = bookingSheetConfigurationRepository.GetCustomInitialSetOfBasePrices(_initialSetOfBasePricesParameters.Value.Id);
                    if (xmlConfigurationSqlParameters != null)
                    {
                        // The row is disposed when the block ends; a null row leaves the product
                        // price in place.
                        using (DbC.DbDataReaderRow customSqlStatementResultDbDataReaderRow = bookingSheetConfigurationRepository.GetResultCustomSqlStatement(xmlConfigurationSqlParameters.Value.SqlStatement, _bookingSheetOrder, product.ProductInternalId, null))
                        {
                            if (customSqlStatementResultDbDataReaderRow != null)
                            {
                                var resultFieldValue = customSqlStatementResultDbDataReaderRow.GetDecimalValue(xmlConfigurationSqlParameters.Value.SqlField);
                                // A null field value keeps the product price as the fallback.
                                if (resultFieldValue.HasValue)
                                {
                                    result = resultFieldValue.Value;
                                }
                            }
                        }
                    }
                    else
                    {
                        result = product.Price;
                    }
                    break;
            }

            return result;
        }
    }
}
