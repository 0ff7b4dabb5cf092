/*
 * Links one basket product, with an optional package and quantity, to an editable order draft and
 * tracks whether that product is ordered in it. SetOrderContextAsync must run first: it gathers
 * the draft's order items for the product, sets the ordered status, subscribes to the items'
 * quantity and unit changes and builds an OrderProduct that matches the draft's quick or
 * aggregated mode. Until it has run, OrderedStatus and OrderProduct throw and AddToOrderAsync is
 * rejected. Item change handlers recompute the status and post OrderDataChanged and
 * OrderStatusChanged to the UI context. InternalDispose removes the item subscriptions.
 */
using Ixritec.ApplicationLayer.Documents.Orders;
using Ixritec.ApplicationLayer.Products;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Activities;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.AyncSupport;

namespace Ixritec.ApplicationLayer.Core.ProductBasket
{
  public class ProductBasketItem
  {
    private readonly Product _product;
    private readonly ProductPackage _package;
    private readonly decimal? _quantity;
    private readonly CustomerActivity _activity;

    private Guid _productBasketItemId;
    /// <summary>
    /// Stays null until SetOrderContextAsync runs, and OrderedStatus throws while it is null.
    /// </summary>
    private OrderedStatus? _orderedStatus;
    private EditableOrderDraft _orderDraftContext;
    private OrderProduct _orderProduct;

    /// <summary>
    /// Event subscriptions follow the contents of this list, so it must be unhooked before it is
    /// cleared or refilled.
    /// </summary>
    private readonly List<EditableOrderItem> _matchingOrderItems = new List<EditableOrderItem>();

    /// <summary>
    /// Occurs when customer ordered or not in assigned order.
    /// </summary>
    public event EventHandler OrderStatusChanged;

    /// <summary>
    /// Occurs when the order in assigned order has changed.
    /// </summary>
    /// <remarks>If an ordered status has been changed then the <see cref="OrderStatusChanged"/> event is raised instead.</remarks>
    public event EventHandler OrderDataChanged;


    internal ProductBasketItem(Product product, CustomerActivity activity)
    {
      _productBasketItemId = Guid.Empty;
      _product = product;
      _activity = activity;
    }

    /// <summary>
    /// A quantity is kept only together with a package: (product, null, 5, activity) stores a null
    /// quantity.
    /// </summary>
    internal ProductBasketItem(Product product, ProductPackage package, decimal? quantity, CustomerActivity activity)
    {
      _productBasketItemId = Guid.Empty;
      _product = product;
      _package = package;
      _quantity = package != null ? quantity : null;
      _activity = activity;
    }

    /// <summary>
    /// Unlike the other constructors, this one keeps the quantity even when no package is given.
    /// </summary>
    internal ProductBasketItem(Guid productBasketItemId, Product product, ProductPackage package, decimal? quantity, CustomerActivity activity)
    {
      _productBasketItemId = productBasketItemId;
      _product = product;
      _package = package;
      _quantity = quantity;
      _activity = activity;
    }

    public Product Product
    {
      get { return _product; }
    }

    public OrderProduct OrderProduct
    {
      get
      {
        OrderProduct orderProduct = null;

        if (_orderDraftContext == null)
          throw new InvalidOperationException("Order context is not set.");

        // Returns null when the status is NotApplicable, because that path never builds an order
        // product.
        if (OrderedStatus != OrderedStatus.NotApplicable)
          orderProduct = _orderProduct;

        return orderProduct;
      }
    }

    public decimal? Quantity
    {
      get { return _quantity; }
    }

    public decimal? AtomicUnitQuantity
    {
      // Quantity 3 with a package Qty of 12 gives 36; the result is null if either value is
      // missing.
      get { return Quantity.HasValue && Package != null ? new decimal?(Quantity.Value * (decimal)Package.Qty) : null; }
    }

    public ProductPackage Package
    {
      get { return _package; }
    }

    internal CustomerActivity Activity
    {
      get { return _activity; }
    }

    internal bool HasOrderContext
    {
      get { return _orderDraftContext != null; }
    }

    public OrderedStatus OrderedStatus
    {
      get
      {
        if (!_orderedStatus.HasValue)
          throw new InvalidOperationException("Order context is not set.");

        return _orderedStatus.Value;
      }
    }

    internal Guid Id
    {
      get { return _productBasketItemId; }
      // The id can be assigned only while it is still unset, and replacing an assigned id throws.
      set
      {
        if (_productBasketItemId != Guid.Empty)
          throw new InvalidOperationException();

        _productBasketItemId = value;
      }
    }

    /// <summary>
    /// Queries the draft afresh instead of using the cached matching items, and returns true at the
    /// first item with a positive quantity.
    /// </summary>
    public async Task<bool> IsProductInOrderAsync()
    {
      bool result = false;

      if (_orderDraftContext == null)
        throw new InvalidOperationException();

      var matchingOrderedItems = await _orderDraftContext.GetActualOrderItemsForProductAsync(Product.BlProduct).ConfigureAwait(true);

      foreach (EditableOrderItem item in matchingOrderedItems)
        if (item.Quantity > 0)
          return true;

      return result;
    }

    /// <summary>
    /// Built from the cached items: the first positive-quantity item supplies quantity and unit,
    /// otherwise the first item's unit is used with zero quantity, and null is returned when no
    /// items match.
    /// </summary>
    public async Task<ProductBasketItemOrderData> GetOrderDataAsync()
    {
      ProductBasketItemOrderData orderData = null;

      if (_matchingOrderItems.Any(x => x.Quantity > 0))
      {
        var matchingOrderItem = _matchingOrderItems.First(x => x.Quantity > 0);

        var matchingOrderQuantity = matchingOrderItem.Quantity;
        var matchingOrderPackage = await matchingOrderItem.GetUnitAsync();

        orderData = new ProductBasketItemOrderData(matchingOrderQuantity, matchingOrderPackage);
      }
      else if (_matchingOrderItems.Any())
      {
        var matchingOrderPackage = await _matchingOrderItems.First().GetUnitAsync();

        orderData = new ProductBasketItemOrderData(0m, matchingOrderPackage);
      }

      return orderData;
    }

    public async Task<EditableOrderItem> AddToOrderAsync()
    {
      // A status that was never set is null, which also differs from NotOrdered, so calling this
      // before any order context is set throws here.
      if (this._orderedStatus != OrderedStatus.NotOrdered)
        throw new InvalidOperationException("Invalid product basket item ordered status.");

      EditableOrderItem newEditableOrderItem = null;

      if (this._orderDraftContext.OrderMode.IsQuickOrderModeEnabled)
      {
        // Quick-order keys are either the product's internal id text or that id followed by an
        // underscore. For id 42, both "42" and "42_3" match, and the first match is used.
        var matchedKey = this._orderDraftContext.AvailableProducts.OrderProducts.Keys.FirstOrDefault(x =>
           x.Equals(this.Product.BlProduct.ProductInternalId.ToString()) || x.StartsWith(String.Format("{0}{1}", this.Product.BlProduct.ProductInternalId, '_')));
        var orderProduct = (OrderProductItem)this._orderDraftContext.AvailableProducts.OrderProducts[matchedKey];

        if (orderProduct == null)
        {
          await this._orderDraftContext.AvailableProducts.AddProductAsync(this.Product.BlProduct);

          // First throws if the product is still absent after being added.
          matchedKey = this._orderDraftContext.AvailableProducts.OrderProducts.Keys.First(x =>
           x.Equals(this.Product.BlProduct.ProductInternalId.ToString()) || x.StartsWith(String.Format("{0}{1}", this.Product.BlProduct.ProductInternalId, '_')));
          orderProduct = (OrderProductItem)this._orderDraftContext.AvailableProducts.OrderProducts[matchedKey];
        }

        // A quantity is written only when no matching item is ordered yet. This branch always
        // returns null.
        if (_matchingOrderItems.Any(x => x.Quantity > 0) == false)
        {
          // Without a basket quantity, one unit is ordered.
          var quantity = this.Quantity ?? 1;

          var eoi = await orderProduct.GetEditableOrderItemAsync();
          var newOrderItem = (EditableStandardOrderItem)(eoi);
          await newOrderItem.SetQuantityAsync(quantity);

          if (this.Package != null)
            await newOrderItem.SetUnitAsync(this.Package);
        }
      }
      else
      {
        // Aggregated mode keys products only by the internal id text.
        var orderProductAggregated = (OrderProductAggregated)this._orderDraftContext.AvailableProducts.OrderProducts[this.Product.BlProduct.ProductInternalId.ToString()];

        if (orderProductAggregated == null)
        {
          await this._orderDraftContext.AvailableProducts.AddProductAsync(this.Product.BlProduct);
          orderProductAggregated = (OrderProductAggregated)this._orderDraftContext.AvailableProducts.OrderProducts[
          this.Product.BlProduct.ProductInternalId.ToString()];
        }

        var eoilp = GetOrderItemListPresenter(orderProductAggregated);
        var itemTypes = await eoilp.GetAvailableTypesAsync();

        var quantity = this.Quantity ?? 1;
        var package = this.Package;

        // With no matching items, a new item of the first available type is created and returned.
        // If every matching item has zero quantity, the first one is reused and null is returned.
        // If any item is already ordered, nothing changes.
        if (_matchingOrderItems.Any() == false)
        {
          newEditableOrderItem = await eoilp.CreateNewEditableOrderItemAsync(itemTypes.First(), quantity, package);
        }
        else if (_matchingOrderItems.All(x => x.Quantity == 0))
        {
          var newOrderItem = (EditableStandardOrderItem)_matchingOrderItems.First();

          await newOrderItem.SetQuantityAsync(quantity);

          if (this.Package != null)
            await newOrderItem.SetUnitAsync(this.Package);
        }
      }

      return newEditableOrderItem;
    }

    /// <summary>
    /// The draft is stored first and the old items are unhooked before the list is cleared, so
    /// previously matched items stop calling the handler. The previous status is kept to detect a
    /// change.
    /// </summary>
    internal async Task SetOrderContextAsync(EditableOrderDraft order, bool isNotApplicable)
    {
      _orderDraftContext = order;

      UnhookOrderItemEvents();

      var previousStatus = _orderedStatus;
      _matchingOrderItems.Clear();

      // The not-applicable path skips item collection and leaves the earlier order product in
      // place, but the OrderProduct getter returns null for this status.
      if (isNotApplicable)
      {
        _orderedStatus = OrderedStatus.NotApplicable;
      }
      else
      {
        _matchingOrderItems.AddRange(await order.GetActualOrderItemsForProductAsync(Product.BlProduct).ConfigureAwait(true));

        if (_matchingOrderItems.Any())
        {
          _orderedStatus = _matchingOrderItems.Any(x => x.Quantity > 0) ? OrderedStatus.Ordered : OrderedStatus.NotOrdered;

          HookOrderItemEvents();
        }
        else
          _orderedStatus = OrderedStatus.NotOrdered;

        if (!this._orderDraftContext.OrderMode.IsQuickOrderModeEnabled)
        {
          Ixritec.BusinessLayer.Documents.Orders.OrderProduct orderProduct = null;
          // Loading and lookup run through CustomTaskScheduler. ConfigureAwait(true) resumes on
          // the captured context before the shared fields are written.
          await CustomTaskScheduler.Schedule(() =>
          {
            this._orderDraftContext.BlOrderDraft.AvailableProducts.LoadItems();
            orderProduct = this._orderDraftContext.BlOrderDraft.AvailableProducts.GetProductByInternalId(this.Product.BlProduct.ProductInternalId);
          }).ConfigureAwait(true);

          _orderProduct = new OrderProductAggregated(orderProduct, this._orderDraftContext);
        }
        else
        {
          Ixritec.BusinessLayer.Documents.Orders.OrderProduct orderProduct = null;
          await CustomTaskScheduler.Schedule(() =>
          {
            this._orderDraftContext.BlOrderDraft.AvailableProducts.LoadItems();
            orderProduct = this._orderDraftContext.BlOrderDraft.AvailableProducts.GetProductByInternalId(this.Product.BlProduct.ProductInternalId);
          }).ConfigureAwait(true);

          _orderProduct = OrderProductItemBase.Create(orderProduct, this._orderDraftContext, null);
        }
      }

      // The event fires only on a real change, and the first call always counts as one because the
      // previous status was null.
      if (previousStatus != _orderedStatus)
        OnOrderStatusChanged();
    }

    internal void InternalDispose()
    {
      UnhookOrderItemEvents();
    }

    protected virtual void OnOrderStatusChanged()
    {
      // The delegate is copied before the check, so the posted callback invokes the handlers that
      // were subscribed at this point.
      var evt = OrderStatusChanged;

      if (evt != null)
        ApplicationSessionContext.Instance.PostInUiContext(() => evt.Invoke(this, EventArgs.Empty));
    }

    private void UnhookOrderItemEvents()
    {
      foreach (EditableOrderItem item in _matchingOrderItems)
      {
        item.QuantityChanged -= HandleOnMatchingOrderItemChanged;
        item.UnitChanged -= HandleOnMatchingOrderItemChanged;
      }
    }

    private void HookOrderItemEvents()
    {
      foreach (var item in _matchingOrderItems)
      {
        item.QuantityChanged += HandleOnMatchingOrderItemChanged;
        item.UnitChanged += HandleOnMatchingOrderItemChanged;
      }
    }

    protected virtual void OnOrderDataChanged()
    {
      var evt = OrderDataChanged;

      if (evt != null)
        ApplicationSessionContext.Instance.PostInUiContext(() => evt.Invoke(this, EventArgs.Empty));
    }

    private void HandleOnMatchingOrderItemChanged(object sender, EventArgs e)
    {
      // This reads through the property, which would throw without a status, but handlers are
      // hooked only after a status has been set.
      var previousStatus = OrderedStatus;

      if (_matchingOrderItems.Any(x => x.Quantity > 0))
      {
        _orderedStatus = OrderedStatus.Ordered;

        // Data changes are reported only when the sender is the first ordered item. For example,
        // if the first item is ordered and the second one changes, no data event is raised.
        if (EqualsOrderItem(_matchingOrderItems.First(x => x.Quantity > 0), (EditableOrderItem)sender))
          OnOrderDataChanged();
      }
      else
      {
        // When no item has a positive quantity, the data change is always reported.
        _orderedStatus = OrderedStatus.NotOrdered;
        OnOrderDataChanged();
      }

      if (previousStatus != _orderedStatus)
        OnOrderStatusChanged();
    }

    private bool EqualsOrderItem(EditableOrderItem previousMatchingOrderItem, EditableOrderItem matchingOrderItem)
    {
      // Items are compared by their business-layer internal id, and two null items count as equal.
      return previousMatchingOrderItem?.BlEditableOrderItem.OrderItemInternalId == matchingOrderItem?.BlEditableOrderItem.OrderItemInternalId;
    }

    private static EditableOrderItemListPresenter GetOrderItemListPresenter(OrderProductAggregated orderProduct)
    {
      //BL allows to call teritory item types even if orderProduct is not loaded
      return orderProduct.EditableOrderItems ?? orderProduct.GetEditableOrderItemListPresenter();
    }
  }
}
