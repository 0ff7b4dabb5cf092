/*
 * Reads and writes order settings for the current session. The last used final-orders view type is
 * kept as an integer string in the application settings. The five order search fields are created
 * once per instance; GetOrderSearchFieldsAsync refreshes their IsActive flags from the current
 * user's configuration and returns those same objects. SaveProductSearchFieldsAsync writes the
 * active ones back and applies them to full-text search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile;
using Ixritec.BusinessLayer.Documents.Orders;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    /// <summary>
    /// Application settings for Orders. 
    /// </summary>
    public class OrdersApplicationSettings
    {
        private const string FinalOrdersViewTypeSettingsKey = "FinalOrdersViewType";
        private readonly IApplicationSettings _applicationSettings;
        /// <summary>
        /// Every GetOrderSearchFieldsAsync call returns these same five instances, so flags a
        /// caller changes stay on this object until the next refresh.
        /// </summary>
        private List<OrderSearchField> _orderSearchFields;

        /// <summary>
        /// Initializes a new instance of OrdersApplicationSettings
        /// </summary>
        public OrdersApplicationSettings()
        {
            _applicationSettings = ApplicationSessionContext.Instance.ApplicationSettingsFactory.Create();
            _orderSearchFields = new List<OrderSearchField>()
            {
                new OrderSearchField(OrderSearchFieldName.Id),
                new OrderSearchField(OrderSearchFieldName.PONumber),
                new OrderSearchField(OrderSearchFieldName.WholesalerName),
                new OrderSearchField(OrderSearchFieldName.OrderedProductId),
                new OrderSearchField(OrderSearchFieldName.OrderedProductName)
            };
        }

        /// <summary>
        /// Falls back to FinalOrdersViewType.BuiltIn when the setting is missing, blank or not an
        /// integer; a parsed integer is cast to the enum as is, e.g. "1" becomes value 1.
        /// </summary>
        public FinalOrdersViewType GetLastUsedFinalOrdersViewType()
        {
            FinalOrdersViewType result = FinalOrdersViewType.BuiltIn;
            string finalOrdersViewTypeString = _applicationSettings.GetSettingAsString(FinalOrdersViewTypeSettingsKey);
            int finalOrdersViewTypeInt;
            if (!string.IsNullOrWhiteSpace(finalOrdersViewTypeString))
                if (int.TryParse(finalOrdersViewTypeString, out finalOrdersViewTypeInt))
                    result = (FinalOrdersViewType)finalOrdersViewTypeInt;
            return result;
        }

        public void SetLastUsedFinalOrdersViewType(FinalOrdersViewType viewType)
        {
            // Stored as the enum's integer value so GetLastUsedFinalOrdersViewType can parse it
            // back.
            string lastUsedFinalOrdersViewType = ((int)viewType).ToString();
            _applicationSettings.SetSettingAsString(FinalOrdersViewTypeSettingsKey, lastUsedFinalOrdersViewType);
        }

        /// <summary>
        /// Gets the order's search fields.
        /// </summary>
        /// <returns>
        /// Search fields together with their state.
        /// </returns>
        public async Task<CollectionPresenter<OrderSearchField>> GetOrderSearchFieldsAsync()
        {
            // The configuration is read on the calling thread; only the lookup and the flag
            // updates run inside CustomTaskScheduler.Schedule.
            OrderSearchFieldConfiguration orderSearchFieldConfiguration = ApplicationSessionContext.Instance.CurrentUser.BlUser.OrderSearchFieldConfiguration;
            await CustomTaskScheduler.Schedule(() =>
            {
                IEnumerable<BusinessLayer.Documents.Orders.OrderSearchField> activeOrderSearchFields = orderSearchFieldConfiguration.GetOrderSearchFields();

                foreach (OrderSearchField orderSearchField in _orderSearchFields)
                {
                    // A field is active when the configuration lists its business-layer field;
                    // configured fields outside the five are not represented.
                    orderSearchField.IsActive = activeOrderSearchFields.Any(x => x.Equals(orderSearchField.BlOrderSearchField));
                }
            });
            return new CollectionPresenter<OrderSearchField>(_orderSearchFields);
        }

        /// <summary>
        /// Saves the product's search fields.
        /// </summary>
        /// <param name="productSearchFields">
        /// Product search fields used for saving.
        /// </param>
        public async Task SaveProductSearchFieldsAsync(CollectionPresenter<OrderSearchField> productSearchFields)
        {
            OrderSearchFieldConfiguration productSearchFieldConfiguration = ApplicationSessionContext.Instance.CurrentUser.BlUser.OrderSearchFieldConfiguration;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Only fields with IsActive set are saved, in the order of the passed collection.
                List<BusinessLayer.Documents.Orders.OrderSearchField> orderSearchFields = productSearchFields.Where(x => x.IsActive).Select(x => x.BlOrderSearchField).ToList();

                // When PONumber is selected, OrderedProductId is saved and used for full-text
                // search as well, even if it was not selected; if it was, it is added a second
                // time.
                if (orderSearchFields.Contains(BusinessLayer.Documents.Orders.OrderSearchField.PONumber))
                {
                    orderSearchFields.Add(BusinessLayer.Documents.Orders.OrderSearchField.OrderedProductId);
                }

                // The same list, including any added OrderedProductId, is both saved and applied
                // to full-text search.
                productSearchFieldConfiguration.SaveProductSearchFields(orderSearchFields);
                productSearchFieldConfiguration.ApplyFieldsForFullTextSearch(orderSearchFields);
            });
        }

    }
}
