using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Documents.Orders.Repository
{
	/// <summary>
	/// Метод валидации заказа
	/// </summary>
	internal class ValidationManager
	{
        private readonly OrderDraft _orderDraft;
		private readonly ValidationRepository _validationRepository;
		private readonly ValidationItemRepository _validationItemRepository;

        // строковая валидация
		private readonly Dictionary<int, OrderItemValidation> _orderItemValidations;
		// валидация продуктов
        private readonly Dictionary<int, OrderItemValidation> _orderProductValidations;
		// карта строка-продукт
        private readonly Dictionary<int, int> _orderItemsToProductMap;
		// результат общей валидации заказа
        private OrderValidation _orderValidation;
		// сохранение заказа как черновик
        private OrderValidation _orderSaveAsDraftValidation;
		// настройки подписи участников
        private bool _includeSignatureConfiguration;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="orderDraft">Черновик заказа</param>
		internal ValidationManager(OrderDraft orderDraft)
		{
            _orderDraft = orderDraft;
			_validationRepository = new ValidationRepository(this);
			_validationItemRepository = new ValidationItemRepository();

			_orderItemValidations = new Dictionary<int, OrderItemValidation>();
			_orderProductValidations = new Dictionary<int, OrderItemValidation>();
			_orderItemsToProductMap = new Dictionary<int, int>();
		}

		/// <summary>
		/// Получение результата общей валидации
		/// </summary>
		/// <param name="includeSignatureConfiguration">Учитывать наличие учатников</param>
		/// <returns>
		/// Результат
		/// </returns>
		internal OrderValidation GetOrderValidation(bool includeSignatureConfiguration)
        {
            // если первое обращение или был изменен параметр учета подписных листов
            if (_orderValidation == null || _includeSignatureConfiguration != includeSignatureConfiguration)
            {
                // переписываем результат валидации
                _orderValidation = _validationRepository.GetOrderValidation(_orderDraft, includeSignatureConfiguration);
                // запоминаем настрокй учета подписных листов
                _includeSignatureConfiguration = includeSignatureConfiguration;   
            }
            // возвращаем
            return _orderValidation;
        }

		/// <summary>
		/// Получение результата валидации для черновика
		/// </summary>
		/// <returns>
		/// Результат
		/// </returns>
		internal OrderValidation GetOrderDraftValidation()
        {
            // если первое обращение
            if (_orderSaveAsDraftValidation == null)
            {
                // получаем результат
                _orderSaveAsDraftValidation = _validationRepository.GetOrderDraftValidation(_orderDraft);    
            }
            // возвращаем
            return _orderSaveAsDraftValidation;
        }

		/// <summary>
		/// Определение необходимости участников
		/// </summary>
		/// <returns>
		/// Определение необходимости участников
		/// </returns>
		internal OrderSignatureMandatoriness GetSignatureMandatoriness()
        {
            // Not cached. Each call goes to the repository.
            return _validationRepository.GetSignatureMandatoriness(_orderDraft);
        }

		/// <summary>
		/// Проверка наличия ошибок валидации строк заказа
		/// </summary>
		/// <returns>
		/// Признак наличия ошибок валидации строк заказа
		/// </returns>
		internal bool IsAnyOrderItemValidation()
		{
            // Not cached and not affected by the per-line caches in this class.
            return _validationItemRepository.IsAnyOrderItemValidation(_orderDraft);
		}

		/// <summary>
		/// Проверка превышения ресурса "Кол-во жалобщиков на орг.сторону"
		/// </summary>
		/// <returns>
		/// Признак наличия ошибок валидации строк заказа
		/// </returns>
		internal bool IsProductQuotaWasExceededOrderItemValidation()
		{
			return _validationItemRepository.IsProductQuotaWasExceededOrderItemValidation(_orderDraft);
		}

		/// <summary>
		/// Получение валидации для строки заказа
		/// </summary>
		/// <param name="itemId">Код строки заказа</param>
		/// <param name="productId">Код продукта</param>
		/// <returns>
		/// Валидации
		/// </returns>
		internal OrderItemValidation GetOrderItemValidation(int itemId, int? productId)
        {
            OrderItemValidation orderItemValidation;
            // Only the first request for a line calls the repository. Later requests use the cache
            // until the line is reset, even if a different productId is passed.
            if (!_orderItemValidations.ContainsKey(itemId)) // если первое обращение для данной строки
            {
				// получение валидаций для строки заказа
				OrderItemValidation totalOrderItemValidation = _validationItemRepository.GetOrderItemValidation(_orderDraft, itemId,
					productId);

				// список строковых валидаций
				List<OrderItemValidationResult> simpleValidations = totalOrderItemValidation.FailedValidations.Where(validation => !validation.IsValidatedPerProduct).ToList();
				// формирование списка строковых валидаций
                OrderItemValidation itemValidation = new OrderItemValidation {ContainsProductValidation = totalOrderItemValidation.ContainsProductValidation};
				simpleValidations.ForEach(x => itemValidation.AddFailedValidation(x));
				// запоминание результата
				_orderItemValidations.Add(itemId, itemValidation);

                // если есть валидация продукта
				if (productId.HasValue && totalOrderItemValidation.ContainsProductValidation)
                {
                    // The line is recorded against the product even when no product failures are
                    // found. That lets a later reset of this line still clear the other lines
                    // sharing the product.
                    _orderItemsToProductMap[itemId] = productId.Value;
					// список продуктовых валидаций
					List<OrderItemValidationResult> productValidations = totalOrderItemValidation.FailedValidations.Where(validation => validation.IsValidatedPerProduct).ToList();
					// если найдены
                    if (productValidations.Any())
                    {
						// формирование списка продуктовых валидаций
						OrderItemValidation productValidation = new OrderItemValidation();
						productValidations.ForEach(x => productValidation.AddFailedValidation(x));
						// запоминание результата
						_orderProductValidations[productId.Value] = productValidation;
					}
					// иначе, если для данной строки заказа есть сохраненная валидация продукта
                    else if (_orderProductValidations.ContainsKey(productId.Value))
                    {
						// удалить ее
						_orderProductValidations.Remove(productId.Value);
					}
                }
            }

            OrderItemValidation productOrderItemValidation;
            // если передан код продукта и имеется сохраненная валидация для продукта
			if (productId.HasValue && _orderProductValidations.TryGetValue(productId.Value, out productOrderItemValidation))
            {
                // A new object is built on every call so the cached line result is never changed
                // by merging product failures into it. Line failures come first, then product
                // failures.
                orderItemValidation = new OrderItemValidation {ContainsProductValidation = true};
                // формирование списка ошибок из обоих видов валидации
				List<OrderItemValidationResult> validationResults = new List<OrderItemValidationResult>();
				validationResults.AddRange(_orderItemValidations[itemId].FailedValidations);
				validationResults.AddRange(productOrderItemValidation.FailedValidations);
                // формирование итогового результата
				validationResults.ForEach(validation => orderItemValidation.AddFailedValidation(validation));
            }
			// иначе возвращаем сохраненную валидацию строки
			else
				orderItemValidation = _orderItemValidations[itemId];

            return orderItemValidation;
        }

		/// <summary>
		/// Получение валидации для строки заказа
		/// </summary>
		/// <param name="editableOrderItem">Строка заказа</param>
		/// <returns>
		/// Валидация
		/// </returns>
		internal OrderItemValidation GetOrderItemValidation(EditableOrderItem editableOrderItem)
        {
            // The variable is named productId but holds the line id. The product id is passed as
            // the second argument.
            int productId = editableOrderItem.OrderItemInternalId;
            return GetOrderItemValidation(productId, editableOrderItem.ProductInternalId);
        }

		/// <summary>
		/// Сброс всей валидации
		/// </summary>
		internal void ResetAllValidation()
        {
            // _orderItemsToProductMap is not cleared here. Later line resets still find the
            // products recorded before this call.
            ResetOrderValidation();
            _orderItemValidations.Clear();
            _orderProductValidations.Clear();
        }

		/// <summary>
		/// Сброс валидации для заказа
		/// </summary>
		internal void ResetOrderValidation()
        {
            _orderValidation = null;
            _orderSaveAsDraftValidation = null;
        }

		/// <summary>
		/// Сброс валидации для строки заказа
		/// </summary>
		/// <param name="orderItemInternalId">Код строки заказа</param>
		internal void ResetOrderItemValidation(int orderItemInternalId)
        {
            // Any change to a line also makes the whole-order and draft results out of date.
            ResetOrderValidation();

            if (_orderItemValidations.ContainsKey(orderItemInternalId))
            {
                _orderItemValidations.Remove(orderItemInternalId);
            }

			int productInternalId;
			if (_orderItemsToProductMap.TryGetValue(orderItemInternalId, out productInternalId))
			{
				// сброс валидаций продуктов
				_orderProductValidations.Remove(productInternalId);

				// сброс карты строк, содержащих данный продукт
				List<int> ids = _orderItemsToProductMap.Where(pair => pair.Value == productInternalId).Select(pair => pair.Key).ToList();
				// The reset line is dropped from the list because its entry was already removed
				// above. Every other line still mapped to the same product loses its cached line
				// result, so the next request reloads it and rebuilds the shared product result.
				// The map entries are kept, so a later reset of any of those lines finds the
				// product again.
				ids.Remove(orderItemInternalId);
				foreach (var id in ids)
				{
					_orderItemValidations.Remove(id);
				}
			}
		}
	}
}
