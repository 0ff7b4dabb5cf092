/*
 * Represents one product group of a suggested booking-sheet order. At construction it reads the
 * group's summed suggested rebate, summed suggested value and a packaging-unit flag from the
 * database. RecalculateSuggestedRebate and RecalculateConfirmedRebate sum the filled products'
 * quantities and, for groups sharing a GroupsId, add the other groups' sums. They then ask
 * RebateRepository for the group rebate and notify the owning order and subscribers when it
 * changes. Finally they spread the rebate over the products. Per-product amounts are collected in
 * two ProductGroupRebateRepository instances, which decide whether the per-product change events
 * fire and are then reset for the next pass.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
  public class SuggestedBookingSheetOrderProductGroup : SuggestedBookingSheetProductGroup
  {
    /// <summary>
    /// An aggregate query without GROUP BY returns one row even when no order rows match, and in
    /// that case both sums are NULL. SomeProductsNotUnit is true when any row of this order and
    /// group has a packaging unit that is not among the product's ProdPackU names.
    /// </summary>
    private const string ProductGroupStatement = @"
         select sum(BookingSheetOrderRow.BSOR_SuggestedDiscountValue) as SuggestedRebate,
                sum(BookingSheetOrderRow.BSOR_SuggestedTotal) as SuggestedValue,
                exists(select 1
                         from BookingSheetOrderRow
                        where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
                          and BookingSheetOrderRow.BSPG_ID = @productGrouptId
                          and not exists (select ProdPackU.PPU_Name
                                            from ProdPackU
                                           where ProdPackU.PRD_ID = BookingSheetOrderRow.PRD_ID
                                             and ProdPackU.PPU_Name = BookingSheetOrderRow.BSOR_PackagingUnit)) as SomeProductsNotUnit
           from BookingSheetOrderRow
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId";

    /// <summary>
    /// Owning order, used to reach sibling groups with the same GroupsId and to trigger order-level
    /// rebate recalculation.
    /// </summary>
    private readonly SuggestedBookingSheetOrder _suggestedBookingSheetOrder;
    /// <summary>
    /// Lazy, so product rows are not built until first accessed; callers still check IsLoaded
    /// before relying on the loaded items.
    /// </summary>
    private readonly Lazy<SuggestedBookingSheetOrderProductCollection>
      _suggestedBookingSheetOrderProductCollection;

    private readonly RebateRepository _rebateRepository;
    /// <summary>
    /// Confirmed and suggested per-product rebates are tracked in separate repositories, so a
    /// change detected in one never triggers the other's event.
    /// </summary>
    private readonly ProductGroupRebateRepository _productGroupConfirmedRebateRepository;
    private readonly ProductGroupRebateRepository _productGroupSuggestedRebateRepository;
    /// <summary>
    /// Database total used by SuggestedValue only while the product collection is not loaded.
    /// </summary>
    private readonly decimal? _dbSuggestedValue;

    internal SuggestedBookingSheetOrderProductGroup(int bookingSheetProductGroupId,
                                                    SuggestedBookingSheetOrder suggestedBookingSheetOrder)
      : base(bookingSheetProductGroupId)
    {
      _suggestedBookingSheetOrder = suggestedBookingSheetOrder;
      _rebateRepository = new RebateRepository();

      using (var row = DatabaseContext.Current.Database.ExecuteQueryTopOne(
        ProductGroupStatement,
        true,
        new DbIntParameter("bookingSheetOrderId", suggestedBookingSheetOrder.BookingSheetOrderInternalId),
        new DbIntParameter("productGrouptId", bookingSheetProductGroupId)))
      {
        // Absence of a row leaves SuggestedRebate, _dbSuggestedValue and SomeProductsNotUnit at
        // their defaults.
        if (row != null)
        {
          // Runs before the lazy product field is assigned, so it builds and loads a separate
          // collection rather than touching SuggestedBookingSheetOrderProducts.
          SetSumSuggestedQty();
          SuggestedRebate = row.GetDecimalValue("SuggestedRebate");
          _dbSuggestedValue = row.GetDecimalValue("SuggestedValue");
          SomeProductsNotUnit = row.GetBoolValue("SomeProductsNotUnit").Value;
        }
      }

      // The factory captures this, so the collection is tied to this group and to the same order.
      _suggestedBookingSheetOrderProductCollection =
        new Lazy<SuggestedBookingSheetOrderProductCollection>(
          () =>
            new SuggestedBookingSheetOrderProductCollection(this, suggestedBookingSheetOrder));
      _productGroupConfirmedRebateRepository = new ProductGroupRebateRepository();
      _productGroupSuggestedRebateRepository = new ProductGroupRebateRepository();
      RebateDefinitions = new EditableRebateDefinitionCollection(this, suggestedBookingSheetOrder);
    }

    public event EventHandler SuggestedRebateChanged;
    public event EventHandler ConfirmedRebateChanged;
    public event EventHandler ConfirmedRebateOfProductChanged;
    public event EventHandler SuggestedRebateOfProductChanged;

    public decimal? SuggestedRebate { get; private set; }

    public decimal? ConfirmedRebate { get; private set; }

    /// <summary>
    /// Until products are loaded this is the database sum, which may be null; afterwards it is the
    /// Sum over filled products, which skips null values and yields 0 for an empty set.
    /// </summary>
    public decimal? SuggestedValue
    {
      get
      {
        if (!SuggestedBookingSheetOrderProducts.IsLoaded)
        {
          return _dbSuggestedValue;
        }

        return
          SuggestedBookingSheetOrderProducts.FilledProducts.Sum(x => x.SuggestedValue);
      }
    }

    /// <summary>
    /// Null until products are loaded, because no database fallback exists for confirmed values.
    /// </summary>
    public decimal? ConfirmedValue
    {
      get
      {
        if (!SuggestedBookingSheetOrderProducts.IsLoaded)
        {
          return null;
        }

        return
          SuggestedBookingSheetOrderProducts.FilledProducts.Sum(x => x.ConfirmedValue);
      }
    }

    public override RebateDefinitionCollection RebateDefinitions { get; }

    public SuggestedBookingSheetOrderProductCollection SuggestedBookingSheetOrderProducts
    {
      get { return _suggestedBookingSheetOrderProductCollection.Value; }
    }

    internal decimal? SumConfirmedQty { get; private set; }

    internal decimal? SumSuggestedQty { get; private set; }

    /// <summary>
    /// Treated as true while products are not loaded, since the counts cannot be compared yet.
    /// </summary>
    internal bool ContainsNonFilledConfirmedProducts
    {
      get
      {
        var result = true;
        if (SuggestedBookingSheetOrderProducts.IsLoaded)
        {
          result = SuggestedBookingSheetOrderProducts.AllProducts.Count() >
                   SuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Count();
        }

        return result;
      }
    }

    internal bool ContainsNonFilledSuggesteddProducts
    {
      get
      {
        var result = true;
        if (SuggestedBookingSheetOrderProducts.IsLoaded)
        {
          result = SuggestedBookingSheetOrderProducts.AllProducts.Count() >
                   SuggestedBookingSheetOrderProducts.FilledSuggestedProducts.Count();
        }

        return result;
      }
    }

    internal bool SomeProductsNotUnit { get; private set; }

    /// <summary>
    /// Edited definitions are committed before both rebates are recalculated; passing true also
    /// recalculates the other groups joined by GroupsId.
    /// </summary>
    public void SaveRebates()
    {
      if (!RebateDefinitions.IsLoaded)
      {
        RebateDefinitions.LoadItems();
      }

      foreach (var editableRebateDefinition in ((EditableRebateDefinitionCollection)RebateDefinitions).UpdatedObjectEditableRebateDefinitions)
      {
        editableRebateDefinition.UpdateObjectInitValue();
      }

      RecalculateSuggestedRebate(true);
      RecalculateConfirmedRebate(true);
    }

    /// <summary>
    /// Only restores definition values and does not recalculate, so current rebates remain as last
    /// computed.
    /// </summary>
    public void RevertRebates()
    {
      if (!RebateDefinitions.IsLoaded)
      {
        RebateDefinitions.LoadItems();
      }

      foreach (var editableRebateDefinition in ((EditableRebateDefinitionCollection)RebateDefinitions).UpdatedObjectEditableRebateDefinitions)
      {
        editableRebateDefinition.Revert();
      }
    }

    /// <summary>
    /// Example: this group sums 10 confirmed units and a joined group sums 5, so
    /// joinedSumConfirmedQty is 15 and GetRebate receives 15 and 10. Recursive calls pass false,
    /// which stops two joined groups from recalculating each other endlessly.
    /// </summary>
    internal void RecalculateConfirmedRebate(bool recalculateJoinedGroups)
    {
      // Null when no product has a filled confirmed quantity; that null later clears every
      // product's confirmed rebate.
      SumConfirmedQty = SuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Count > 0
                          ? SuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Sum(
                            x => x.BookingSheetUnitConfirmedQty)
                          : null;

      decimal? joinedSumConfirmedQty = SumConfirmedQty;

      // Guid.Empty marks a group that is not joined with others, so only its own sum is used.
      if (GroupsId != Guid.Empty)
      {
        joinedSumConfirmedQty = 0;

        // The filter matches this group too if it is among the filled groups, so its own sum is
        // included while the recursion skips it by id. Each sibling's SumConfirmedQty is read
        // before that sibling is recalculated, and a null sibling sum makes the lifted addition
        // null.
        foreach (var suggestedBookingSheetOrderProductGroup in
          _suggestedBookingSheetOrder.ProductGroups.FilledConfirmedProductGroups.Where(
            x => x.GroupsId == GroupsId))
        {
          joinedSumConfirmedQty += suggestedBookingSheetOrderProductGroup.SumConfirmedQty;
          if (recalculateJoinedGroups &&
              suggestedBookingSheetOrderProductGroup.ProductGroupInternalId != ProductGroupInternalId)
          {
            suggestedBookingSheetOrderProductGroup.RecalculateConfirmedRebate(false);
          }
        }
      }

      // Without a quantity there is no rebate, and the repository is not consulted.
      var confirmedRebate = SumConfirmedQty == null
        ? null
        : (decimal?)_rebateRepository.GetRebate(this, joinedSumConfirmedQty, SumConfirmedQty.Value);

      // The order-level recalculation and the event run only on a real change, but the per-product
      // distribution below runs every time.
      if (confirmedRebate != ConfirmedRebate)
      {
        ConfirmedRebate = confirmedRebate;
        _suggestedBookingSheetOrder.RecalculateConfirmedRebate();
        ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
      }

      RecalculateConfirmedRebateForProducts(confirmedRebate);
    }

    internal void RecalculateSuggestedRebate(bool recalculateJoinedGroups)
    {
      SumSuggestedQty = SuggestedBookingSheetOrderProducts.FilledSuggestedProducts.Count > 0
                          ? SuggestedBookingSheetOrderProducts.FilledSuggestedProducts.Sum(
                            x => x.BookingSheetUnitSuggestedQty)
                          : null;

      // Same flow as the confirmed path, using suggested quantities and suggested group lists.
      decimal? joinedSumSuggestedQty =
        SumSuggestedQty;

      if (GroupsId != Guid.Empty)
      {
        joinedSumSuggestedQty = 0;

        foreach (var suggestedBookingSheetOrderProductGroup in
          _suggestedBookingSheetOrder.ProductGroups.FilledSuggestedProductGroups.Where(
            x => x.GroupsId == GroupsId))
        {
          joinedSumSuggestedQty += suggestedBookingSheetOrderProductGroup.SumSuggestedQty;
          if (recalculateJoinedGroups &&
              suggestedBookingSheetOrderProductGroup.ProductGroupInternalId != ProductGroupInternalId)
          {
            // Unlike the confirmed path, sibling products are loaded first, so the sibling's
            // recalculation works on loaded items.
            if (!suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.IsLoaded)
            {
              suggestedBookingSheetOrderProductGroup.SuggestedBookingSheetOrderProducts.LoadItems();
            }

            suggestedBookingSheetOrderProductGroup.RecalculateSuggestedRebate(false);
          }
        }
      }

      var suggestedRebate = SumSuggestedQty == null
        ? null
        : (decimal?)_rebateRepository.GetRebate(this, joinedSumSuggestedQty, SumSuggestedQty.Value);

      if (suggestedRebate != SuggestedRebate)
      {
        SuggestedRebate = suggestedRebate;
        _suggestedBookingSheetOrder.RecalculateSuggestedRebate();
        SuggestedRebateChanged?.Invoke(this, EventArgs.Empty);
      }

      RecalculateSuggestedRebateForProducts(suggestedRebate);
    }

    /// <summary>
    /// Gives SumSuggestedQty an initial value at construction; the next RecalculateSuggestedRebate
    /// overwrites it from the lazy collection.
    /// </summary>
    private void SetSumSuggestedQty()
    {
      var suggestedBookingSheetOrderProductCollection =
        new SuggestedBookingSheetOrderProductCollection(this, _suggestedBookingSheetOrder);
      suggestedBookingSheetOrderProductCollection.LoadItems();
      SumSuggestedQty = suggestedBookingSheetOrderProductCollection.FilledSuggestedProducts.Count > 0
                          ? suggestedBookingSheetOrderProductCollection.FilledSuggestedProducts.Sum(
                            x => x.BookingSheetUnitSuggestedQty)
                          : null;
    }

    /// <summary>
    /// A missing sum or rebate clears every product. Otherwise filled products get a share
    /// according to RebateType, unfilled ones are cleared, and the per-product change check runs in
    /// both cases.
    /// </summary>
    private void RecalculateConfirmedRebateForProducts(decimal? confirmedRebate)
    {
      if (!SumConfirmedQty.HasValue || !confirmedRebate.HasValue)
      {
        foreach (var suggestedBookingSheetOrderProduct in SuggestedBookingSheetOrderProducts.AllProducts)
        {
          suggestedBookingSheetOrderProduct.ConfirmedRebate = null;
        }
      }
      else
      {
        // Rebate types other than these two assign no product shares here.
        switch (RebateType)
        {
            case RebateType.VariableRate:
              RecalculateVariableRateConfirmedRebateForProducts(confirmedRebate);
              break;

            case RebateType.FixedRate:
              RecalculateFixedRateConfirmedRebateForProducts(confirmedRebate);
              break;
        }

        foreach (var suggestedBookingSheetOrderProduct in SuggestedBookingSheetOrderProducts.NotFilledConfirmedProducts)
        {
          suggestedBookingSheetOrderProduct.ConfirmedRebate = null;
        }
      }

      ManageProductsConfirmedRebateDictionary();
    }

    /// <summary>
    /// Example: rebate 100 over three products of 1 unit each (sum 3); the first two get
    /// Math.Round(33.333, 2) = 33.33 each, and the last gets 100 - 66.66 = 33.34, so the shares
    /// always add up to the group rebate. Math.Round without a mode rounds midpoints to even.
    /// </summary>
    private void RecalculateFixedRateConfirmedRebateForProducts(decimal? confirmedRebate)
    {
      decimal sumConfirmedRebateCalculated = 0;

      // Stops one before the end because the last product receives the remainder rather than a
      // rounded share.
      for (var i = 0; i < SuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Count - 1; i++)
      {
        var suggestedBookingSheetOrderProduct = SuggestedBookingSheetOrderProducts.FilledConfirmedProducts[i];
        var confirmedRebateProduct = SumConfirmedQty == 0
          ? 0
          : Math.Round(
            (confirmedRebate.Value * suggestedBookingSheetOrderProduct.BookingSheetUnitConfirmedQty.Value) /
            SumConfirmedQty.Value, 2);

        sumConfirmedRebateCalculated += confirmedRebateProduct;
        AddProductToConfirmedRebateDictionary(suggestedBookingSheetOrderProduct.ProductInternalId, confirmedRebateProduct);
        suggestedBookingSheetOrderProduct.ConfirmedRebate = confirmedRebateProduct;
      }

      // Non-null here because this method is reached only when SumConfirmedQty has a value, which
      // requires at least one filled confirmed product.
      var lastProduct = SuggestedBookingSheetOrderProducts.FilledConfirmedProducts.LastOrDefault();
      var lastProductRebate = (confirmedRebate - sumConfirmedRebateCalculated).Value;

      AddProductToConfirmedRebateDictionary(lastProduct.ProductInternalId, lastProductRebate);
      lastProduct.ConfirmedRebate = lastProductRebate;
    }

    /// <summary>
    /// Shares are unrounded and proportional: rebate 100 over a sum of 8 gives 12.5 per unit, so a
    /// product of 3 units gets 37.5.
    /// </summary>
    private void RecalculateVariableRateConfirmedRebateForProducts(decimal? confirmedRebate)
    {
      // A zero total quantity gives every product a zero share instead of dividing by zero.
      var rebateByItem = SumConfirmedQty == 0 ? 0 : confirmedRebate.Value / SumConfirmedQty.Value;

      foreach (var suggestedBookingSheetOrderProduct in
        SuggestedBookingSheetOrderProducts.FilledConfirmedProducts)
      {
        var confirmedRebateProduct = (rebateByItem * suggestedBookingSheetOrderProduct.BookingSheetUnitConfirmedQty)
          .Value;
        AddProductToConfirmedRebateDictionary(suggestedBookingSheetOrderProduct.ProductInternalId, confirmedRebateProduct);
        suggestedBookingSheetOrderProduct.ConfirmedRebate = confirmedRebateProduct;
      }
    }

    /// <summary>
    /// Mirrors the confirmed distribution, using suggested quantities, the suggested repository and
    /// the suggested event.
    /// </summary>
    private void RecalculateSuggestedRebateForProducts(decimal? suggestedRebate)
    {
      if (!SumSuggestedQty.HasValue || !suggestedRebate.HasValue)
      {
        foreach (var suggestedBookingSheetOrderProduct in SuggestedBookingSheetOrderProducts.AllProducts)
        {
          suggestedBookingSheetOrderProduct.SuggestedRebate = null;
        }
      }
      else
      {
        switch (RebateType)
        {
            case RebateType.VariableRate:
            RecalculateVariableRateSuggestedRebateForProducts(suggestedRebate);
            break;

            case RebateType.FixedRate:
            RecalculateFixedRateSuggestedRebateForProducts(suggestedRebate);
            break;
        }

        foreach (var suggestedBookingSheetOrderProduct in SuggestedBookingSheetOrderProducts.NotFilledSuggestedProducts)
        {
          suggestedBookingSheetOrderProduct.SuggestedRebate = null;
        }
      }

      ManageProductsSuggestedRebateDictionary();
    }

    /// <summary>
    /// Same remainder scheme as the confirmed fixed rate: rounded shares for all but the last
    /// filled product, which absorbs the rounding difference.
    /// </summary>
    private void RecalculateFixedRateSuggestedRebateForProducts(decimal? suggestedRebate)
    {
      decimal sumSuggestedRebateCalculated = 0;

      for (var i = 0; i < SuggestedBookingSheetOrderProducts.FilledSuggestedProducts.Count - 1; i++)
      {
        var suggestedBookingSheetOrderProduct = SuggestedBookingSheetOrderProducts.FilledSuggestedProducts[i];
        var suggestedRebateProduct = SumSuggestedQty == 0
          ? 0
          : Math.Round((suggestedRebate.Value * suggestedBookingSheetOrderProduct.BookingSheetUnitSuggestedQty.Value) /
                       SumSuggestedQty.Value, 2);

        sumSuggestedRebateCalculated += suggestedRebateProduct;
        AddProductToSuggestedRebateDictionary(suggestedBookingSheetOrderProduct.ProductInternalId, suggestedRebateProduct);
        suggestedBookingSheetOrderProduct.SuggestedRebate = suggestedRebateProduct;
      }

      // Non-null because SumSuggestedQty was just set from a non-empty FilledSuggestedProducts
      // before this runs.
      var lastProduct = SuggestedBookingSheetOrderProducts.FilledSuggestedProducts.LastOrDefault();
      var lastProductRebate = (suggestedRebate - sumSuggestedRebateCalculated).Value;

      AddProductToSuggestedRebateDictionary(lastProduct.ProductInternalId, lastProductRebate);
      lastProduct.SuggestedRebate = lastProductRebate;
    }

    /// <summary>
    /// Per-unit rate is the suggested rebate divided by SumSuggestedQty, or 0 when that sum is
    /// zero.
    /// </summary>
    private void RecalculateVariableRateSuggestedRebateForProducts(decimal? suggestedRebate)
    {
      var rebateByItem = SumSuggestedQty == 0 ? 0 : suggestedRebate.Value / SumSuggestedQty.Value;

      foreach (var suggestedBookingSheetOrderProduct in
        SuggestedBookingSheetOrderProducts.FilledSuggestedProducts)
      {
        var suggestedRebateProduct = (rebateByItem * suggestedBookingSheetOrderProduct.BookingSheetUnitSuggestedQty)
          .Value;
        AddProductToSuggestedRebateDictionary(suggestedBookingSheetOrderProduct.ProductInternalId, suggestedRebateProduct);
        suggestedBookingSheetOrderProduct.SuggestedRebate = suggestedRebateProduct;
      }
    }

    /// <summary>
    /// Records the share so the repository can tell whether any product's confirmed rebate changed
    /// in this pass.
    /// </summary>
    private void AddProductToConfirmedRebateDictionary(int productInternalId, decimal rebate)
    {
      _productGroupConfirmedRebateRepository.AddProductToRebate(productInternalId, rebate);
    }

    private void AddProductToSuggestedRebateDictionary(int productInternalId, decimal rebate)
    {
      _productGroupSuggestedRebateRepository.AddProductToRebate(productInternalId, rebate);
    }

    /// <summary>
    /// The change check must come before cleanup and reset, because those prepare the repository
    /// for the next pass. The event fires only when something changed and a handler is attached.
    /// </summary>
    private void ManageProductsConfirmedRebateDictionary()
    {
      if (_productGroupConfirmedRebateRepository.HasAnyRebateChanged() &&
          ConfirmedRebateOfProductChanged != null)
      {
        ConfirmedRebateOfProductChanged(this, EventArgs.Empty);
      }

      _productGroupConfirmedRebateRepository.RemoveEmptyRebates();
      _productGroupConfirmedRebateRepository.ResetRebates();
    }

    /// <summary>
    /// Same sequence for suggested per-product rebates: change check and event first, then cleanup
    /// and reset.
    /// </summary>
    private void ManageProductsSuggestedRebateDictionary()
    {
      if (_productGroupSuggestedRebateRepository.HasAnyRebateChanged() &&
          SuggestedRebateOfProductChanged != null)
      {
        SuggestedRebateOfProductChanged(this, EventArgs.Empty);
      }

      _productGroupSuggestedRebateRepository.RemoveEmptyRebates();
      _productGroupSuggestedRebateRepository.ResetRebates();
    }
  }
}
