/*
 * Computes statistics over a fixed list of final orders handed in at construction: value sums and
 * counts, rankings by order type and by product category, per-day breakdowns, a type-by-category
 * cross table and the top orders by value. The ranking methods follow one pattern: aggregate into
 * dictionaries inside work awaited through CustomTaskScheduler.Schedule, sort descending, and
 * where there are more entries than requested keep the first N-1 and merge the rest into one
 * trailing remainder entry. For order types, UpdatePercentage then adjusts the last entry so the
 * integer percentages add up to 100. Only the full-text search paths query StatisticsRepository
 * again, using the user, restriction and filter settings kept from construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents;
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using Ixritec.ApplicationLayer.Statistics.Filters;
using Ixritec.ApplicationLayer.Users;
using Ixritec.BusinessLayer.Documents.Orders;
using FinalOrder = Ixritec.ApplicationLayer.Documents.Orders.FinalOrder;
using ProductCategory = Ixritec.ApplicationLayer.Products.ProductCategory;
using ReadOnlyOrderItem = Ixritec.BusinessLayer.Documents.Orders.ReadOnlyOrderItem;

namespace Ixritec.ApplicationLayer.Statistics
{
    /// <summary>
    ///     Statistics for loaded order data that user particulary cannot view.
    ///     <para />
    ///     Restrictions are applied on loading and are not changable: see <see cref="StatisticsRepository" />.
    /// </summary>
    public class OrderDataStatisticsPresenter
    {
        /// <summary>
        /// Dictionary key used in the type-by-category statistics for orders whose Type is null;
        /// GetOrderTypeCategoryData turns this key back into a null order type.
        /// </summary>
        private const int EmptyTypeId = -1;

        private readonly User _user;
        /// <summary>
        /// The in-memory orders that every statistic except the full-text search paths is computed
        /// from; the list passed to the constructor is stored as is.
        /// </summary>
        private readonly List<FinalOrder> _historicalOrders;
        private readonly bool _isAnyFilterActive;

        /// <summary>
        /// Together with _user and _statisticsFilterSettings, used only to repeat the repository
        /// query in the full-text search methods.
        /// </summary>
        private readonly StatisticsDataRestrictions.StatisticsDataRestriction _statisticsRestriction;
        private readonly StatisticsFilterSettings _statisticsFilterSettings;
        private readonly StatisticsRepository _statisticRepository;

        internal OrderDataStatisticsPresenter(
            User user,
            List<FinalOrder> historicalOrders,
            bool isAnyFilterActive,
            StatisticsDataRestrictions.StatisticsDataRestriction statisticsRestriction,
            StatisticsFilterSettings statisticsFilterSettings)
        {
            _user = user;
            _historicalOrders = historicalOrders;
            _isAnyFilterActive = isAnyFilterActive;
            _statisticsRestriction = statisticsRestriction;
            _statisticsFilterSettings = statisticsFilterSettings;
            // Each presenter creates its own repository, which is used only by
            // GetOrderDaysStatisticsAsync with a search text and by
            // GetFinalOrdersListPresenterAsync.
            _statisticRepository = new StatisticsRepository();
        }

        /// <summary>
        ///     Informuje, czy viewmodel filtrów, na podstawie, którego powstał obiekt ma jakieś aktywne filtry.
        /// </summary>
        public bool IsAnyFilterActive => _isAnyFilterActive;

        /// <summary>
        ///     Suma wartości wszystkich zamówień.
        /// </summary>
        public decimal SumOrdersTotalValue
        {
            // Sum over an empty list gives zero, so all three sums are 0 when there are no orders.
            get { return _historicalOrders.Sum(x => x.TotalValue); }
        }

        /// <summary>
        ///     Suma wartości wszystkich zamówień bez VAT.
        /// </summary>
        public decimal SumOrdersTotalValueWithoutVAT
        {
            get { return _historicalOrders.Sum(x => x.TotalValueWithoutVAT); }
        }

        /// <summary>
        ///     Suma wartości wszystkich zamówień niezależnie od rabatów, bez VAT.
        /// </summary>
        public decimal SumOrdersTotalValueWithoutDiscountsAndVAT
        {
            get { return _historicalOrders.Sum(x => x.TotalValueWithoutDiscountsAndVAT); }
        }

        /// <summary>
        ///     Ilość zamówień.
        /// </summary>
        public int NumberOfOrders
        {
            get { return _historicalOrders.Count; }
        }

        /// <summary>
        ///     Zwraca statystyki rodzaju zamówień.
        /// </summary>
        public async Task<CollectionPresenter<OrderTypeStatistics>> GetOrderTypesStatisticsAsync(int numberOfStatistics)
        {
            // The whole-period total is read once and passed into every OrderTypeStatistics
            // created for this call as its reference total.
            var sumOrdersTotalValueWithoutVAT = SumOrdersTotalValueWithoutVAT;
            var orderedTypes =
                await GetOrderTypeStatisticsOrderByValueWithoutVatAsync(sumOrdersTotalValueWithoutVAT, _historicalOrders);
            return CreateCorrectNumberOfOrderTypeStatistics(numberOfStatistics, orderedTypes, sumOrdersTotalValueWithoutVAT);
        }

        /// <summary>
        ///     Zwraca statystyki rodzaju zamówień pogrupowane na dni
        /// </summary>
        public async Task<CollectionPresenter<DayStatisticsData<OrderTypeStatistics>>> GetOrderTypeDaysStatisticsAsync(
            int numberOfStatistics)
        {
            // The overall ranking fixes which types get their own entry on each day, so every day
            // lists the same types in the same order.
            var availableOrderTypeStatisticsList = await GetOrderTypesStatisticsAsync(numberOfStatistics);
            // Each day's entries are measured against the whole-period total, not against that
            // day's total.
            var sumOrdersTotalValueWithoutVAT = SumOrdersTotalValueWithoutVAT;
            var daysStatistics = new List<DayStatisticsData<OrderTypeStatistics>>();
            // Groups by calendar date of CreatedDate in ascending order; days without orders
            // produce no entry.
            var groups = _historicalOrders.GroupBy(x => x.CreatedDate.Date).OrderBy(x => x.Key);
            foreach (var finalOrders in groups)
            {
                var orderedTypes =
                    await GetOrderTypeStatisticsOrderByValueWithoutVatAsync(sumOrdersTotalValueWithoutVAT, finalOrders);
                // Calls the overload that takes the overall ranking, so each day's entries are
                // aligned with it rather than truncated by count.
                var corrected = CreateCorrectNumberOfOrderTypeStatistics(availableOrderTypeStatisticsList, orderedTypes,
                    sumOrdersTotalValueWithoutVAT);
                daysStatistics.Add(new DayStatisticsData<OrderTypeStatistics>(finalOrders.Key, corrected.ToList()));
            }
            return new CollectionPresenter<DayStatisticsData<OrderTypeStatistics>>(daysStatistics);
        }

        /// <summary>
        ///     Zwraca statystyki kategorii produktów dla zamówień.
        /// </summary>
        public async Task<CollectionPresenter<OrderProductCategoryStatistics>> GetOrderProductCategoriesStatisticsAsync(
            int numberOfStatistics)
        {
            var orderedProductCategoriesStatisitcs = await GetOrderProductCategoryStatisticsOrderByValueWithoutVatAsync();
            // With no more categories than requested, all are returned and no remainder entry is
            // added; otherwise the result has exactly numberOfStatistics entries.
            if (orderedProductCategoriesStatisitcs.Count <= numberOfStatistics)
                return new CollectionPresenter<OrderProductCategoryStatistics>(orderedProductCategoriesStatisitcs);
            var remainingProductCategoriesStats = new OrderProductCategoryStatistics();
            var justNecessaryStatistics = new List<OrderProductCategoryStatistics>();
            for (var i = 0; i < orderedProductCategoriesStatisitcs.Count; i++)
            {
                // Indices 0 to N-2 stay as single entries and the rest go into the remainder; for
                // example 7 categories with N = 5 keep indices 0 to 3 and merge indices 4 to 6.
                // With N = 0 and any categories, every category is merged into the single
                // remainder entry.
                if (i < (numberOfStatistics - 1))
                {
                    justNecessaryStatistics.Add(orderedProductCategoriesStatisitcs[i]);
                }
                else
                {
                    remainingProductCategoriesStats.Value += orderedProductCategoriesStatisitcs[i].Value;
                    remainingProductCategoriesStats.CategoriesCount++;
                }
            }
            justNecessaryStatistics.Add(remainingProductCategoriesStats);
            return new CollectionPresenter<OrderProductCategoryStatistics>(justNecessaryStatistics);
        }

        /// <summary>
        /// Sums ValueWithoutVAT of order items per product category over all orders, keyed by
        /// ProductCategoryInternalId, and returns the categories sorted by that sum, highest first.
        /// </summary>
        private async Task<List<OrderProductCategoryStatistics>> GetOrderProductCategoryStatisticsOrderByValueWithoutVatAsync()
        {
            var dict = new Dictionary<int, OrderProductCategoryStatistics>();
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var historicalOrder in _historicalOrders)
                {
                    var blOrderItems = historicalOrder.BlFinalOrder.OrderItems;
                    // Uses the LoadItems overload without a filter, unlike
                    // FillDataForOrderTypeCategoryStatistic, which reloads the same collection
                    // once per category with a filter.
                    blOrderItems.LoadItems();
                    foreach (var orderItem in blOrderItems)
                    {
                        // Items with zero or negative quantity are skipped, and so are items
                        // without a product, because the category is read from the product.
                        if (orderItem.Quantity > decimal.Zero && orderItem.Product != null)
                        {
                            var productCategory = orderItem.Product.GetProductCategory();
                            if (!dict.ContainsKey(productCategory.ProductCategoryInternalId))
                            {
                                dict.Add(productCategory.ProductCategoryInternalId,
                                    new OrderProductCategoryStatistics(new ProductCategory(productCategory)));
                            }
                            dict[productCategory.ProductCategoryInternalId].Value += orderItem.ValueWithoutVAT;
                        }
                    }
                }
            });

            // dict is read only after the scheduled work has been awaited, when the loop over all
            // orders has finished.
            return dict.Values.OrderByDescending(x => x.Value).ToList();
        }

        /// <summary>
        ///     Zwraca statystyki rodzaju zamówień.
        /// </summary>
        private async Task<List<OrderTypeStatistics>> GetOrderTypeStatisticsOrderByValueWithoutVatAsync(
            decimal sumOrdersTotalValueWithoutVAT, IEnumerable<FinalOrder> historicalOrders)
        {
            // Orders without a type are kept out of the dictionary and summed in noType, which is
            // created on first use, so it stays null when every order has a type.
            var dict = new Dictionary<int?, OrderTypeStatistics>();
            OrderTypeStatistics noType = null;
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var finalOrder in historicalOrders)
                {
                    var currentType = finalOrder.BlFinalOrder.Type;
                    if (currentType == null)
                    {
                        if (noType == null)
                        {
                            // The typeless entry is built with a null codelist item and the same
                            // reference total as the typed entries.
                            noType = new OrderTypeStatistics(null, sumOrdersTotalValueWithoutVAT);
                        }
                        noType.SumOrdersTotalValueWithoutVAT += finalOrder.TotalValueWithoutVAT;
                        noType.NumberOfOrders++;
                    }
                    else
                    {
                        if (!dict.ContainsKey(currentType.CodelistItemInternalId))
                        {
                            dict.Add(currentType.CodelistItemInternalId,
                                new OrderTypeStatistics(new CodelistItem(currentType), sumOrdersTotalValueWithoutVAT));
                        }
                        dict[currentType.CodelistItemInternalId].SumOrdersTotalValueWithoutVAT +=
                            finalOrder.TotalValueWithoutVAT;
                        dict[currentType.CodelistItemInternalId].NumberOfOrders++;
                    }
                }
            });
            // noType is appended after the typed entries; OrderByDescending is stable, so on equal
            // sums it stays behind them.
            var list = dict.Values.ToList();
            if (noType != null)
            {
                list.Add(noType);
            }
            return list.OrderByDescending(x => x.SumOrdersTotalValueWithoutVAT).ToList();
        }

        /// <summary>
        /// Keeps the first numberOfStatistics-1 entries of the sorted list and merges the rest into
        /// one remainder entry, then corrects the percentages. For example 6 types with N = 4 give
        /// 3 single entries plus a remainder holding the sums and order counts of the other 3.
        /// </summary>
        private CollectionPresenter<OrderTypeStatistics> CreateCorrectNumberOfOrderTypeStatistics(int numberOfStatistics,
            List<OrderTypeStatistics> orderTypeStatisticsOrderByValueWithoutVat, decimal sumOrdersTotalValueWithoutVAT)
        {
            CollectionPresenter<OrderTypeStatistics> orderTypesStatistics;
            if (orderTypeStatisticsOrderByValueWithoutVat.Count <= numberOfStatistics)
            {
                orderTypesStatistics = new CollectionPresenter<OrderTypeStatistics>(orderTypeStatisticsOrderByValueWithoutVat);
            }
            else
            {
                // The remainder is built with the constructor that takes only the reference total,
                // so it has no OrderType.
                var remainingOrderTypeStats = new OrderTypeStatistics(sumOrdersTotalValueWithoutVAT);
                var justNecessaryStatistics = new List<OrderTypeStatistics>();
                for (var i = 0; i < orderTypeStatisticsOrderByValueWithoutVat.Count; i++)
                {
                    if (i < (numberOfStatistics - 1))
                    {
                        justNecessaryStatistics.Add(orderTypeStatisticsOrderByValueWithoutVat[i]);
                    }
                    else
                    {
                        remainingOrderTypeStats.SumOrdersTotalValueWithoutVAT +=
                            orderTypeStatisticsOrderByValueWithoutVat[i].SumOrdersTotalValueWithoutVAT;
                        remainingOrderTypeStats.NumberOfOrders += orderTypeStatisticsOrderByValueWithoutVat[i].NumberOfOrders;
                    }
                }
                justNecessaryStatistics.Add(remainingOrderTypeStats);
                orderTypesStatistics = new CollectionPresenter<OrderTypeStatistics>(justNecessaryStatistics);
            }
            UpdatePercentage(orderTypesStatistics);
            return orderTypesStatistics;
        }

        /// <summary>
        /// Rebuilds one day's type list in the order of the overall ranking: each overall entry
        /// takes the day entry with the same type, types absent that day are skipped, and all day
        /// entries not picked are merged into a new remainder appended at the end. For example
        /// overall [A, B, remainder] and a day with B, C and D give [B, remainder(C + D)]. Returns
        /// null when no overall ranking is given.
        /// </summary>
        private CollectionPresenter<OrderTypeStatistics> CreateCorrectNumberOfOrderTypeStatistics(
            CollectionPresenter<OrderTypeStatistics> availableOrderTypeStatisticsList,
            IEnumerable<OrderTypeStatistics> orderTypeStatisticsOrderByValueWithoutVat, decimal sumOrdersTotalValueWithoutVAT)
        {
            CollectionPresenter<OrderTypeStatistics> orderTypesStatistics = null;
            var leftOrderTypes = orderTypeStatisticsOrderByValueWithoutVat.ToList();
            if (availableOrderTypeStatisticsList != null)
            {
                var remainingOrderTypeStats = new OrderTypeStatistics(sumOrdersTotalValueWithoutVAT);
                var justNecessaryStatistics = new List<OrderTypeStatistics>();
                // The overall list's own remainder entry has no OrderType, and for it the Type
                // check below decides whether it matches a day entry.
                foreach (var statistic in availableOrderTypeStatisticsList)
                {
                    if (statistic.OrderType != null)
                    {
                        var selected =
                            leftOrderTypes.FirstOrDefault(
                                x => x.OrderType != null && x.OrderType.Value == statistic.OrderType.Value);
                        if (selected != null)
                        {
                            justNecessaryStatistics.Add(selected);
                            leftOrderTypes.Remove(selected);
                        }
                    }
                    else if (statistic.OrderType == null && statistic.Type == TypeOfOrderTypeStatistics.OrderType)
                    {
                        var selected =
                            leftOrderTypes.FirstOrDefault(
                                x => x.OrderType == null && x.Type == TypeOfOrderTypeStatistics.OrderType);
                        if (selected != null)
                        {
                            justNecessaryStatistics.Add(selected);
                            leftOrderTypes.Remove(selected);
                        }
                    }
                }
                if (leftOrderTypes.Count > 0)
                {
                    foreach (var left in leftOrderTypes)
                    {
                        remainingOrderTypeStats.SumOrdersTotalValueWithoutVAT += left.SumOrdersTotalValueWithoutVAT;
                        remainingOrderTypeStats.NumberOfOrders += left.NumberOfOrders;
                    }
                }
                // The remainder is appended even when nothing is left over, so every day has a
                // trailing remainder entry, possibly with zero sum and zero orders.
                justNecessaryStatistics.Add(remainingOrderTypeStats);
                orderTypesStatistics = new CollectionPresenter<OrderTypeStatistics>(justNecessaryStatistics);
                // Percentages are corrected only when the day's entries add up to the whole-period
                // total, for example when all orders fall on a single day.
                if (justNecessaryStatistics.Sum(x => x.SumOrdersTotalValueWithoutVAT) == sumOrdersTotalValueWithoutVAT)
                {
                    UpdatePercentage(orderTypesStatistics);
                }
            }
            return orderTypesStatistics;
        }

        /// <summary>
        /// Adds up the integer percentages of every entry except the last and sets the last one to
        /// 100 minus that sum, so the shown percentages total exactly 100; for example 33, 33 and
        /// 33 become 33, 33 and 34. An empty collection is left unchanged, and a single entry is
        /// set to 100.
        /// </summary>
        private void UpdatePercentage(CollectionPresenter<OrderTypeStatistics> orderTypesStatistics)
        {
            var percentageSum = 0;
            var counter = 0;
            foreach (var item in orderTypesStatistics)
            {
                counter++;
                if (counter != orderTypesStatistics.Count)
                {
                    percentageSum += item.PercentageSumOrdersTotalValueWithoutVAT;
                }
                else
                {
                    // The last entry is the remainder when the list was truncated; otherwise it is
                    // the entry with the smallest sum.
                    item.PercentageSumOrdersTotalValueWithoutVAT = 100 - percentageSum;
                }
            }
        }

        /// <summary>
        ///     Zwraca statystyki rodzaju zamówień i ich kategorii wartości.
        /// </summary>
        public async Task<OrderTypeCategoryStatisticsData> GetSalesValueByCategoryStatisticsAsync(int numberOfStatistics)
        {
            // orderTypes maps type id to its codelist item and total; productCategories maps
            // category id to the category; categoriesValue holds each category's total over all
            // types; typesCategoriesValue holds the per-type, per-category totals. Here the value
            // of an item is ValueWithoutDiscountsAndVAT.
            var orderTypes = new Dictionary<int, Pair<CodelistItem, decimal>>();
            var productCategories = new Dictionary<int, ProductCategory>();
            var categoriesValue = new Dictionary<int, decimal>();
            var typesCategoriesValue = new Dictionary<int, Dictionary<int, decimal>>();
            await FillDataForOrderTypeCategoryStatistic(typesCategoriesValue, orderTypes, productCategories,
                categoriesValue, orderItem => orderItem.ValueWithoutDiscountsAndVAT);
            var orderedCategories =
                categoriesValue.OrderByDescending(x => x.Value).ThenBy(x => x.Key).ToList();
            var orderedTypes = orderTypes.OrderByDescending(x => x.Value.Item2).ThenBy(x => x.Key).ToList();
            HashSet<int> categoriesIds;
            // categoriesIds receives the ids of the categories kept as single entries, and
            // GetOrderTypeCategoryData uses it to decide which categories get their own column in
            // each type row.
            var orderedCategoriesWithLast = GetCategoryStatistics(numberOfStatistics, orderedCategories, productCategories,
                out categoriesIds);
            // The same numberOfStatistics limits both the number of category columns and the
            // number of type rows.
            var data = GetOrderTypeCategoryData(orderedTypes, orderTypes, typesCategoriesValue, categoriesIds, productCategories,
                numberOfStatistics);
            return new OrderTypeCategoryStatisticsData(data, orderedCategoriesWithLast);
        }

        /// <summary>
        ///     Zwraca statystyki rodzaju zamówień i ich kategorii wagi itemów.
        /// </summary>
        public async Task<OrderTypeCategoryStatisticsData> GetItemWeightByCategoryStatisticsAsync(int numberOfStatistics)
        {
            var orderTypes = new Dictionary<int, Pair<CodelistItem, decimal>>();
            var productCategories = new Dictionary<int, ProductCategory>();
            var categoriesValue = new Dictionary<int, decimal>();
            var typesCategoriesValue = new Dictionary<int, Dictionary<int, decimal>>();
            await FillDataForOrderTypeCategoryStatistic(typesCategoriesValue, orderTypes, productCategories,
                categoriesValue, orderItem => orderItem.Weight * orderItem.Quantity);
            var orderedCategories =
                categoriesValue.OrderByDescending(x => x.Value).ThenBy(x => x.Key).ToList();
            var orderedTypes = orderTypes.OrderByDescending(x => x.Value.Item2).ThenBy(x => x.Key).ToList();
            HashSet<int> categoriesIds;
            var orderedCategoriesWithLast = GetCategoryStatistics(numberOfStatistics, orderedCategories, productCategories,
                out categoriesIds);
            var data = GetOrderTypeCategoryData(orderedTypes, orderTypes, typesCategoriesValue, categoriesIds, productCategories,
                numberOfStatistics);
            return new OrderTypeCategoryStatisticsData(data, orderedCategoriesWithLast);
        }

        /// <summary>
        /// Fills the four dictionaries from all orders using getValueFunc as the measure of an
        /// item. For each order it walks the order's item categories, reloads the order's items
        /// filtered to one category at a time, and adds up their values. Only items reached through
        /// one of the order's item categories are counted.
        /// </summary>
        private async Task FillDataForOrderTypeCategoryStatistic(
            Dictionary<int, Dictionary<int, decimal>> typesCategoriesValue,
            Dictionary<int, Pair<CodelistItem, decimal>> orderTypes,
            Dictionary<int, ProductCategory> productCategories,
            Dictionary<int, decimal> categoriesValue, Func<ReadOnlyOrderItem, decimal> getValueFunc)
        {
            await CustomTaskScheduler.Schedule(() =>
            {
                foreach (var historicalOrder in _historicalOrders)
                {
                    // Orders without a type are collected under EmptyTypeId.
                    var orderTypeId = historicalOrder.BlFinalOrder.Type != null
                        ? historicalOrder.BlFinalOrder.Type.CodelistItemInternalId
                        : EmptyTypeId;
                    if (!typesCategoriesValue.ContainsKey(orderTypeId))
                    {
                        typesCategoriesValue.Add(orderTypeId, new Dictionary<int, decimal>());
                    }
                    if (!orderTypes.ContainsKey(orderTypeId))
                    {
                        orderTypes.Add(orderTypeId,
                            new Pair<CodelistItem, decimal>(
                                historicalOrder.BlFinalOrder.Type != null
                                    ? new CodelistItem(historicalOrder.BlFinalOrder.Type)
                                    : null, decimal.Zero));
                    }
                    // The categories are loaded before they are enumerated; the items collection
                    // is loaded later, once per category, with a filter.
                    var blOrderItemCategories = historicalOrder.BlFinalOrder.OrderItemsCategories;
                    blOrderItemCategories.LoadItems();
                    var blOrderItems = historicalOrder.BlFinalOrder.OrderItems;
                    decimal orderTypeSum = 0;
                    foreach (var itemCategory in blOrderItemCategories)
                    {
                        // A category is registered here even if none of its items has a positive
                        // value; only categoriesValue decides whether it is ranked.
                        if (!productCategories.ContainsKey(itemCategory.ProductCategoryInternalId))
                        {
                            productCategories.Add(itemCategory.ProductCategoryInternalId,
                                new ProductCategory(itemCategory));
                        }
                        // A new filter is built for each category, so each LoadItems call below
                        // limits the inner loop to that category's items.
                        var orderItemFilter = new ReadOnlyOrderItemCollectionFilterBuilder();
                        orderItemFilter.FilterOrderItemsWhereProductsCategoryIs(itemCategory);
                        blOrderItems.LoadItems(orderItemFilter);

                        foreach (var orderItem in blOrderItems)
                        {
                            var itemSellValue = getValueFunc.Invoke(orderItem);
                            // orderTypeSum includes zero and negative item values, while only
                            // positive values are added to the category dictionaries below.
                            orderTypeSum += itemSellValue;
                            if (itemSellValue > decimal.Zero)
                            {
                                if (!categoriesValue.ContainsKey(itemCategory.ProductCategoryInternalId))
                                {
                                    categoriesValue.Add(itemCategory.ProductCategoryInternalId,
                                        itemSellValue);
                                }
                                else
                                {
                                    categoriesValue[itemCategory.ProductCategoryInternalId] += itemSellValue;
                                }

                                if (!typesCategoriesValue[orderTypeId].ContainsKey(itemCategory.ProductCategoryInternalId))
                                {
                                    typesCategoriesValue[orderTypeId].Add(itemCategory.ProductCategoryInternalId,
                                        itemSellValue);
                                }
                                else
                                {
                                    typesCategoriesValue[orderTypeId][itemCategory.ProductCategoryInternalId] += itemSellValue;
                                }
                            }
                        }
                    }

                    // A type whose category map is still empty is dropped, which is why
                    // GetOrderTypeCategoryData checks ContainsKey before reading it.
                    if (typesCategoriesValue[orderTypeId].Count == 0)
                    {
                        typesCategoriesValue.Remove(orderTypeId);
                    }

                    orderTypes[orderTypeId].Item2 += orderTypeSum;
                    // A type whose running total is exactly zero is removed and gets no row; a
                    // later order of the same type adds it again starting from zero.
                    if (orderTypes[orderTypeId].Item2 == decimal.Zero)
                    {
                        orderTypes.Remove(orderTypeId);
                    }
                }
            });
        }

        /// <summary>
        /// Turns the ranked category totals into entries, counting from 1. When there are more
        /// categories than numberOfStatistics, positions 1 to N-1 become single entries with their
        /// ids added to categoriesIds, position N starts a merged entry and every later category is
        /// added to it. For example 7 categories with N = 3 give 2 single entries and one merged
        /// entry holding 5 categories.
        /// </summary>
        private static List<OrderProductCategoryStatistics> GetCategoryStatistics(int numberOfStatistics,
            List<KeyValuePair<int, decimal>> orderedCategories,
            Dictionary<int, ProductCategory> productCategories, out HashSet<int> categoriesIds)
        {
            var orderedCategoriesWithLast = new List<OrderProductCategoryStatistics>();
            categoriesIds = new HashSet<int>();
            var counter = 1;
            OrderProductCategoryStatistics lastCategoryStats = null;
            foreach (var category in orderedCategories)
            {
                // With no more categories than requested, or with numberOfStatistics of 0 or less,
                // this branch never runs and every category becomes a single entry.
                if (orderedCategories.Count > numberOfStatistics && counter == numberOfStatistics)
                {
                    lastCategoryStats = new OrderProductCategoryStatistics();
                    // CategoriesCount starts at 1 from the constructor, which counts the first
                    // category merged here; the later branch adds one for each further category.
                    lastCategoryStats.Value = category.Value;
                    orderedCategoriesWithLast.Add(lastCategoryStats);
                }
                else if (lastCategoryStats != null)
                {
                    lastCategoryStats.Value += category.Value;
                    lastCategoryStats.CategoriesCount++;
                }
                else
                {
                    var productCategory = new OrderProductCategoryStatistics(productCategories[category.Key]);
                    categoriesIds.Add(category.Key);
                    productCategory.Value = category.Value;
                    orderedCategoriesWithLast.Add(productCategory);
                }
                counter++;
            }
            return orderedCategoriesWithLast;
        }

        /// <summary>
        /// Builds one row per order type in ranked order. Each row lists the values of the kept
        /// categories, ordered by their position in the list taken from categoriesIds, plus one
        /// merged entry for all other categories of that type. When there are more types than
        /// numberOfTypes, types from position numberOfTypes onwards get no row of their own and are
        /// summed into one final row with no type.
        /// </summary>
        private List<OrderTypeStatisticsData<OrderProductCategoryStatistics>> GetOrderTypeCategoryData(
            List<KeyValuePair<int, Pair<CodelistItem, decimal>>> orderedTypes,
            Dictionary<int, Pair<CodelistItem, decimal>> orderTypes,
            Dictionary<int, Dictionary<int, decimal>> typesCategoriesValue, HashSet<int> categoriesIds,
            Dictionary<int, ProductCategory> productCategories, int numberOfTypes)
        {
            var data = new List<OrderTypeStatisticsData<OrderProductCategoryStatistics>>();
            var counter = 1;
            OrderProductCategoryStatistics lastModel = null;
            Dictionary<int, Pair<int, OrderProductCategoryStatistics>> orderedStatistics = null;
            var lastModels = new HashSet<int>();
            // The index of a category in this list is stored with its statistics and used to order
            // the category columns of each row.
            var orderedCategories = categoriesIds.ToList();
            foreach (var type in orderedTypes)
            {
                // For example 5 types with numberOfTypes = 3 give own rows to types 1 and 2, while
                // types 3, 4 and 5 are merged.
                var isUnnecessary = counter >= numberOfTypes && orderedTypes.Count > numberOfTypes;
                // The accumulators are reset for each type up to position numberOfTypes; after
                // that they are kept, so types from position numberOfTypes onwards add into the
                // same accumulators.
                if (counter <= numberOfTypes || orderedStatistics == null)
                {
                    orderedStatistics = new Dictionary<int, Pair<int, OrderProductCategoryStatistics>>();
                    lastModels = new HashSet<int>();
                    lastModel = null;
                }
                var orderType = type.Key == EmptyTypeId ? null : orderTypes[type.Key].Item1;
                // Types without any positive category value have no entry in typesCategoriesValue
                // and contribute no categories.
                foreach (var categoryValue in typesCategoriesValue.ContainsKey(type.Key) ? typesCategoriesValue[type.Key] : new Dictionary<int, decimal>())
                {
                    // In a merged row the same category can come from several types, so existing
                    // entries are added to instead of being replaced.
                    if (categoriesIds.Contains(categoryValue.Key))
                    {
                        if (!orderedStatistics.ContainsKey(categoryValue.Key))
                        {
                            var productCategoryStats = new OrderProductCategoryStatistics(
                                productCategories[categoryValue.Key]);
                            productCategoryStats.Value = categoryValue.Value;
                            orderedStatistics.Add(categoryValue.Key,
                                new Pair<int, OrderProductCategoryStatistics>(orderedCategories.IndexOf(categoryValue.Key),
                                    productCategoryStats));
                        }
                        else
                        {
                            orderedStatistics[categoryValue.Key].Item2.Value += categoryValue.Value;
                        }
                    }
                    else
                    {
                        // lastModels gathers the distinct ids of the merged categories, and its
                        // size becomes the merged entry's CategoriesCount.
                        if (lastModel == null)
                        {
                            lastModel = new OrderProductCategoryStatistics();
                            lastModel.Value = categoryValue.Value;
                            AddIf(categoryValue.Key, lastModels);
                        }
                        else
                        {
                            lastModel.Value += categoryValue.Value;
                            AddIf(categoryValue.Key, lastModels);
                        }
                    }
                }
                // Only types before the merge point are emitted here; the merged types are emitted
                // once after the loop.
                if (!isUnnecessary)
                {
                    var bottomCategories = orderedStatistics.OrderBy(x => x.Value.Item1).Select(x => x.Value.Item2).ToList();
                    if (lastModel != null)
                    {
                        bottomCategories.Add(lastModel);
                        lastModel.CategoriesCount = lastModels.Count;
                    }
                    var orderTypeData = new OrderTypeStatisticsData<OrderProductCategoryStatistics>(orderType,
                        bottomCategories);
                    data.Add(orderTypeData);
                }
                counter++;
            }
            // The merged row is added only when there are more types than numberOfTypes.
            if (orderedTypes.Count > numberOfTypes && orderedStatistics != null)
            {
                var bottomCategories = orderedStatistics.OrderBy(x => x.Value.Item1).Select(x => x.Value.Item2).ToList();
                if (lastModel != null)
                {
                    bottomCategories.Add(lastModel);
                    lastModel.CategoriesCount = lastModels.Count;
                }
                var orderTypeData = new OrderTypeStatisticsData<OrderProductCategoryStatistics>(bottomCategories);
                // Counts the merged types; with 5 types and numberOfTypes = 3 this gives 5 - 2 =
                // 3.
                orderTypeData.TypesCount = orderedTypes.Count - (numberOfTypes - 1);
                data.Add(orderTypeData);
            }
            return data;
        }

        /// <summary>
        /// Adds item only when it is not already in the set, so lastModels counts each merged
        /// category once.
        /// </summary>
        private void AddIf(int item, HashSet<int> hashSet)
        {
            if (!hashSet.Contains(item))
            {
                hashSet.Add(item);
            }
        }

        /// <summary>
        /// Sorts by value without VAT from highest to lowest, with equal values ordered by the
        /// higher FinalOrderInternalId first, and returns the first numbersOfOrder orders. Asking
        /// for more than exist returns all of them; zero or a negative count returns an empty
        /// collection.
        /// </summary>
        public CollectionPresenter<FinalOrder> GetTopOrdersByValue(int numbersOfOrder)
        {
            var orders = new List<FinalOrder>();
            var sorted =
                _historicalOrders.OrderByDescending(x => x.TotalValueWithoutVAT).ThenByDescending(y => y.FinalOrderInternalId).ToList();
            var max = Math.Min(numbersOfOrder, sorted.Count);
            for (int i = 0; i < max; i++)
            {
                orders.Add(sorted[i]);
            }
            return new CollectionPresenter<FinalOrder>(orders);
        }

        /// <summary>
        ///     Zwraca statystyki zamówień pogrupowane na dni.
        /// </summary>
        public async Task<CollectionPresenter<DayStatisticsData<FinalOrder>>> GetOrderDaysStatisticsAsync(string fulltextSearch = null)
        {
            IEnumerable<IGrouping<DateTime, FinalOrder>> groups = null;
            // Without search text the orders already in memory are grouped; with it, the
            // repository is queried again with the stored user, restriction and filter settings.
            if (string.IsNullOrEmpty(fulltextSearch))
            {
                // The grouping is a deferred query, evaluated when groups is enumerated below;
                // days come in the order their first order appears and are not sorted.
                groups = from finalOrder in _historicalOrders group finalOrder by finalOrder.CreatedDate.Date;
            }
            else
            {
                await CustomTaskScheduler.Schedule(() =>
                {
                    var orders = _statisticRepository
                        .GetLoadedFinalOrderCollection(_user, fulltextSearch, _statisticsRestriction, _statisticsFilterSettings);
                    var tempList = new List<FinalOrder>();
                    foreach (var order in orders)
                    {
                        tempList.Add(new FinalOrder(order));
                    }
                    // tempList is fully built before the grouping is read after the await, so the
                    // deferred query sees every loaded order.
                    groups = from finalOrder in tempList group finalOrder by finalOrder.CreatedDate.Date;
                });
            }
            var orderDays = new List<DayStatisticsData<FinalOrder>>();
            foreach (var grouping in groups)
            {
                orderDays.Add(new DayStatisticsData<FinalOrder>(grouping.Key, grouping.ToList()));
            }
            return new CollectionPresenter<DayStatisticsData<FinalOrder>>(orderDays);
        }

        /// <summary>
        /// Always queries the repository again, even when fulltextSearch is null, and hands the
        /// presenter a converter that wraps each loaded order in a FinalOrder.
        /// </summary>
        public async Task<FinalOrdersListPresenter> GetFinalOrdersListPresenterAsync(string fulltextSearch = null)
        {
            FinalOrdersListPresenter result = null;

            // result is assigned inside the scheduled work and is read only after it has been
            // awaited.
            await CustomTaskScheduler.Schedule(() =>
            {
                var orders = _statisticRepository
                    .GetLoadedFinalOrderCollection(_user, fulltextSearch, _statisticsRestriction, _statisticsFilterSettings);
                result = new FinalOrdersListPresenter(orders, (x) => new FinalOrder(x));
            });

            return result;
        }
    }
}
