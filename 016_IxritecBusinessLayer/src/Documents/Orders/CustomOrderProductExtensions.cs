/*
 * Gives an order's product access to configuration-defined extensions: custom flags, custom
 * additional info, and a custom base price value, label and list of price dependencies. Every
 * lookup goes through the order's OrderConfigurationRepository. Flag and additional-info objects
 * are built only when the configuration has an entry for the given id; otherwise null is returned.
 * The three base price methods share one cached set of base price parameters, loaded the first
 * time it is needed. They act only when that set selects the Custom algorithm, and use its
 * CustomId to find the configured SQL and text. The SQL runs for the product's internal id, and
 * its result fills the macros in the configured text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Ixritec.BusinessLayer.Configurations;
using Ixritec.BusinessLayer.Documents.Orders.Repository;
using Ixritec.BusinessLayer.Products;

namespace Ixritec.BusinessLayer.Documents.Orders
{
    /// <summary>
    /// Вспомогательный класс обращения к переопределенным методам расчета полей Мобилизации
    /// </summary>
    public class CustomOrderProductExtensions
    {
        private readonly Order _order;
        private readonly Product _product;
        /// <summary>
        /// Cached base price parameters, filled by InitOrderItemBasePriceIfNeeded and shared by the
        /// three base price methods. The value stays null until one of them first needs it.
        /// </summary>
        private ProductBasePriceAlgorithmParameters? _productItemBasePriceParameters;

        /// <summary>
        /// Конструктор для создание класса вспомогательного обращения к переопределенным методам расчета полей Мобилизации
        /// </summary>
        /// <param name="order">Заказ</param>
        /// <param name="product">Продукт</param>
        internal CustomOrderProductExtensions(Order order, Product product)
        {
            _order = order;
            _product = product;
        }

        /// <summary>
        /// Получение пользовательского флага.
        /// </summary>
        /// <param name="extensionId">Идентификатор отметки, указанный в конфигурации.</param>
        /// <returns>Переопределенная настройка — пользовательский флаг.</returns>
        public CustomProductFlag? GetCustomFlag(string extensionId)
        {
            CustomProductFlag? result = null;

            // A null configuration entry means the id is unknown, and the method then returns null
            // rather than a flag. When an entry is found, constructing CustomProductFlag runs the
            // entry's SQL at once to decide IsActive.
            var csp = _order.OrderConfigurationRepository.Value.GetCustomProductFlag(extensionId);
            if (csp != null)
                result = new CustomProductFlag(
                    _order,
                    _product,
                    extensionId,
                    csp.Value.Text,
                    csp.Value.SqlStatement,
                    csp.Value.SqlField);

            return result;
        }

        /// <summary>
        /// Получение настраиваемой дополнительной информации для продукта
        /// </summary>
        /// <param name="extensionId">Id расширения</param>
        /// <param name="orderItemInternalId"> Id внутреннего идентификатора позиции заказа </param>
        /// <returns>Дополнительные настройки — пользовательский дополнительный параметр</returns>
        public CustomAdditionalInfo? GetCustomAdditionalInfo(string extensionId, int? orderItemInternalId = null)
        {
            CustomAdditionalInfo? result = null;

            var csp = _order.OrderConfigurationRepository.Value.GetCustomProductAdditionalInfo(extensionId);
            if (csp != null)
            {
                // Whether the info is tied to the document is looked up separately from the entry
                // itself. orderItemInternalId is passed on as given, including null.
                var additionalInfoIsDocumentRelatedColumn = _order.OrderConfigurationRepository.Value.GetIsCustomProductAdditionalInfoDocumentRelated(extensionId);
                result = new CustomAdditionalInfo(
                    _order,
                    _product,
                    orderItemInternalId,
                    extensionId,
                    csp.Value.Text,
                    csp.Value.SqlStatement,
                    csp.Value.SqlField,
                    additionalInfoIsDocumentRelatedColumn);
            }

            return result;
        }

        /// <summary>
        /// Получение зависимостей расчета цены.
        /// </summary>
        /// <returns>Переопределенная настройка — зависимости расчета цены.</returns>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public IEnumerable<CustomBasePriceDepends> GetBasePriceDepends()
        {
            // Wholesaler and DeliveryDate are always present, so the result has two entries. It
            // has three only when the Custom algorithm's configured dependency is
            // OrderProductGeneralInfo; for any non-Custom algorithm it stays at two.
            var result = new List<CustomBasePriceDepends>();
            result.Add(CustomBasePriceDepends.Wholesaler);
            result.Add(CustomBasePriceDepends.DeliveryDate);

            InitOrderItemBasePriceIfNeeded();

            if (_productItemBasePriceParameters != null &&
                _productItemBasePriceParameters.Value.ProductBasePriceAlgorithm == ProductBasePriceAlgorithm.Custom)
            {
                var depends = _order.OrderConfigurationRepository.Value.GetBasePriceDepends(_productItemBasePriceParameters.Value.CustomId);
                // Only the OrderProductGeneralInfo dependency is added here. Any other configured
                // value, or none, leaves the list unchanged.
                if (depends != null && depends.Equals(CustomBasePriceDepends.OrderProductGeneralInfo))
                {
                    result.Add(CustomBasePriceDepends.OrderProductGeneralInfo);
                }
            }

            return result;
        }

        /// <summary>
        /// Получение значение пользовательской цены.
        /// </summary>
        /// <param name="getValueForNumberParameter">Обработчик, который возвращает строковое значение для тех параметров, которые являются числовыми.</param>
        /// <returns>Переопределенная настройка значения пользовательской цены.</returns>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public string? GetCustomBasePriceValue(Func<decimal, string?> getValueForNumberParameter)
        {
            string? result = null;
            // Returns null in three cases: the algorithm is not Custom, no value entry exists for
            // the CustomId, or the statement yields no data.
            InitOrderItemBasePriceIfNeeded();
            if (_productItemBasePriceParameters != null &&
                _productItemBasePriceParameters.Value.ProductBasePriceAlgorithm == ProductBasePriceAlgorithm.Custom)
            {
                var csp = _order.OrderConfigurationRepository.Value.GetCustomProductBasePriceValue(_productItemBasePriceParameters.Value.CustomId);
                if (csp != null)
                {
                    // The statement runs for this product's internal id with no extra parameters,
                    // and the using block disposes the result once the macros are replaced.
                    // Numeric parameters are turned into text by the caller's
                    // getValueForNumberParameter.
                    using (var data = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(csp.Value.SqlStatement, _product.ProductInternalId, null, Array.Empty<Infrastructure.Database.DbWrappers.DbParameter>()))
                    {
                        if (data != null)
                            result = _order.OrderConfigurationRepository.Value.ReplaceMacroBasePriceValue(csp.Value.Text, data, getValueForNumberParameter);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Получение заголовка пользовательской цены.
        /// </summary>
        /// <returns>Переопределенная настройка заголовка пользовательской цены.</returns>
        [SuppressMessage("ReSharper", "PossibleInvalidOperationException")]
        public string? GetCustomBasePriceLabel()
        {
            string? result = null;
            InitOrderItemBasePriceIfNeeded();
            if (_productItemBasePriceParameters != null &&
                _productItemBasePriceParameters.Value.ProductBasePriceAlgorithm == ProductBasePriceAlgorithm.Custom)
            {
                var csp = _order.OrderConfigurationRepository.Value.GetCustomProductBasePriceLabel(_productItemBasePriceParameters.Value.CustomId);
                if (csp != null)
                {
                    // This is the same lookup as in GetCustomBasePriceValue but uses the label
                    // entry. Macros are replaced by ReplaceMacroValidation, which takes no number
                    // formatter.
                    using (var data = _order.OrderConfigurationRepository.Value.GetResultCustomSqlStatement(csp.Value.SqlStatement, _product.ProductInternalId, null, Array.Empty<Infrastructure.Database.DbWrappers.DbParameter>()))
                    {
                        if (data != null)
                            result = _order.OrderConfigurationRepository.Value.ReplaceMacroValidation(csp.Value.Text, data);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the parameters only while the cache is null, and the request passes no product. A
        /// null answer is not cached, so it is requested again on the next call.
        /// </summary>
        private void InitOrderItemBasePriceIfNeeded()
        {
            if (_productItemBasePriceParameters == null)
                _productItemBasePriceParameters = _order.OrderConfigurationRepository.Value.GetBasePriceParameters();
        }
    }
}
