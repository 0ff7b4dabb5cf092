/*
 * Models one product group inside an official booking sheet order, joining the group's stored
 * order totals with a rebate recalculation driven by confirmed quantities. The constructor reads
 * the summed final discount and final total for the group. It counts confirmed quantities through
 * a separately loaded product collection, while the group's own product list loads lazily on first
 * access. RecalculateConfirmedRebate derives the group quantity and asks the rebate repository for
 * the group rebate, pooling quantities with groups that share the same GroupsId. It pushes any
 * change up to the order and then spreads the rebate over the filled products. Two events report a
 * changed group rebate and changed per-product rebates.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class OfficialBookingSheetOrderProductGroup : OfficialBookingSheetProductGroup
    {
        /// <summary>
        /// Raised at the end of a product-level recalculation when the product group rebate
        /// repository reports a changed per-product rebate and a handler is attached.
        /// </summary>
        public event EventHandler ConfirmedRebateOfProductChanged;
        /// <summary>
        /// Raised only when a recalculation yields a group rebate different from the current
        /// ConfirmedRebate, after the owning order has recalculated its own rebate.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;

        /// <summary>
        /// Sums final discount and final total over this order's rows for one product group; both
        /// columns are read back as nullable decimals.
        /// </summary>
        private const String ProductGroupStatement = @"
         select sum(BookingSheetOrderRow.BSOR_FinalDiscountValue) as FinalRebate,
                sum(BookingSheetOrderRow.BSOR_FinalTotal) as FinalValue
           from BookingSheetOrderRow
          where BookingSheetOrderRow.BSOH_ID = @bookingSheetOrderId
            and BookingSheetOrderRow.BSPG_ID = @productGrouptId";

        /// <summary>
        /// Created on first access of OfficialBookingSheetOrderProducts; the loaded state of that
        /// collection decides whether ConfirmedValue and ContainsNonFilledConfirmedProducts use
        /// live products or stored figures.
        /// </summary>
        private readonly Lazy<OfficialBookingSheetOrderProductCollection> _officialBookingSheetOrderItemCollection;
        private readonly OfficialBookingSheetOrder _officialBookingSheetOrder;
        private readonly RebateRepository _rebateRepository;
        private readonly ProductGroupRebateRepository _productGroupRebateRepository;
        private BookingSheetRebateCollection _bookingSheetRebateCollection;
        /// <summary>
        /// Stored group total read in the constructor, returned by ConfirmedValue until the product
        /// collection has been loaded.
        /// </summary>
        private readonly decimal? _dbConfirmedValue;

        internal OfficialBookingSheetOrderProductGroup(int bookingSheeProductGrouptId, OfficialBookingSheetOrder officialBookingSheetOrder)
            : base(bookingSheeProductGrouptId)
        {
            _officialBookingSheetOrder = officialBookingSheetOrder;

            // The quantity and both sums are set only when the query yields a row; otherwise
            // ConfirmedRebate, SumConfirmedQty and the stored total stay null.
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(
                ProductGroupStatement, true,
                new DbIntParameter("bookingSheetOrderId", _officialBookingSheetOrder.BookingSheetOrderInternalId),
                new DbIntParameter("productGrouptId", bookingSheeProductGrouptId)))
            {
                if (dataReaderRow != null)
                {
                    // Uses its own freshly loaded product collection, so the lazy product list
                    // stays unloaded and ConfirmedValue keeps returning the stored total.
                    SetSumConfirmedQty();
                    ConfirmedRebate = dataReaderRow.GetDecimalValue("FinalRebate");
                    _dbConfirmedValue = dataReaderRow.GetDecimalValue("FinalValue");
                }
            }

            _officialBookingSheetOrderItemCollection = new Lazy<OfficialBookingSheetOrderProductCollection>(() => new OfficialBookingSheetOrderProductCollection(this, officialBookingSheetOrder));
            _rebateRepository = new RebateRepository();
            _productGroupRebateRepository = new ProductGroupRebateRepository();

            // SaveRebates and RevertRebates cast RebateDefinitions back to this editable type to
            // reach the updated definitions.
            RebateDefinitions = new EditableRebateDefinitionCollection(this, officialBookingSheetOrder);
        }

        public decimal? ConfirmedRebate { get; private set; }

        /// <summary>
        /// Once products are loaded the value is summed from the filled products, so their edits
        /// show up; before that the constructor's stored total is returned.
        /// </summary>
        public decimal? ConfirmedValue
        {
            get
            {
                if (OfficialBookingSheetOrderProducts.IsLoaded)
                {
                    return OfficialBookingSheetOrderProducts.FilledProducts.Sum(x => x.ConfirmedValue);
                }

                return _dbConfirmedValue ;
            }
        }

        public override RebateDefinitionCollection RebateDefinitions { get; }

        public OfficialBookingSheetOrderProductCollection OfficialBookingSheetOrderProducts => _officialBookingSheetOrderItemCollection.Value;

        internal decimal? SumConfirmedQty { get; private set; } // vypocitana a podla tohto MNOZSTVA sa pocitaju vypocitane rabaty

        /// <summary>
        /// Reports true without loading anything while products are unloaded; afterwards it is true
        /// when some product is not filled, e.g. 5 products with 3 filled gives true.
        /// </summary>
        internal bool ContainsNonFilledConfirmedProducts
        {
            get
            {
                var containsNonFilled = true;

                if (OfficialBookingSheetOrderProducts.IsLoaded)
                {
                    containsNonFilled = OfficialBookingSheetOrderProducts.AllProducts.Count() > OfficialBookingSheetOrderProducts.FilledProducts.Count();;
                }

                return containsNonFilled;
            }
        }

        /// <summary>
        /// Commits each updated definition's current values as its initial ones, then recalculates
        /// this group and the groups joined to it through GroupsId.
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

            RecalculateConfirmedRebate(true);
        }

        /// <summary>
        /// Undoes pending edits on updated rebate definitions; unlike SaveRebates, no rebate
        /// recalculation follows.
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
        /// When the flag is set, sibling groups are refreshed too; they are called with false so
        /// they do not start another round among themselves.
        /// </summary>
        internal void RecalculateConfirmedRebate(bool recalculateJoinedGroups)
        {
            // Null when no product is filled, so a group without confirmed quantity gets no rebate
            // at all rather than a zero rebate.
            SumConfirmedQty = OfficialBookingSheetOrderProducts.FilledProducts.Count > 0 ? OfficialBookingSheetOrderProducts.FilledProducts.Sum(x => x.BookingSheetUnitConfirmedQty) : null;

            var totalSumConfirmedQty = SumConfirmedQty;

            // For joined groups the repository receives the pooled quantity of every filled group
            // with this GroupsId, this one included; e.g. quantities 4 and 6 give a total of 10
            // while this group's own quantity stays 4.
            if (GroupsId != Guid.Empty)
            {
                totalSumConfirmedQty = 0;

                foreach (var productGroup in _officialBookingSheetOrder.ProductGroups.FilledProductGroups.Where(x => x.GroupsId == GroupsId))
                {
                    totalSumConfirmedQty = totalSumConfirmedQty + productGroup.SumConfirmedQty;

                    // Siblings run after this group's quantity was updated, so their pooled totals
                    // already include it.
                    if (recalculateJoinedGroups && productGroup.ProductGroupInternalId != ProductGroupInternalId)
                    {
                        productGroup.RecalculateConfirmedRebate(false);
                    }
                }
            }

            var confirmedRebate = SumConfirmedQty == null
                ? (decimal?)null
                : _rebateRepository.GetRebate(this, totalSumConfirmedQty, SumConfirmedQty.Value);

            // The order-level recalculation and the event happen only on an actual change, but
            // product rebates below are redistributed on every call.
            if (confirmedRebate != ConfirmedRebate)
            {
                ConfirmedRebate = confirmedRebate;

                _officialBookingSheetOrder.RecalculateConfirmedRebate();

                ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
            }

            RecalculateConfirmedRebateForProducts(confirmedRebate);
        }

        private void SetSumConfirmedQty()
        {
            var productCollection = new OfficialBookingSheetOrderProductCollection(this, _officialBookingSheetOrder);

            productCollection.LoadItems();
            SumConfirmedQty = productCollection.FilledProducts.Count > 0 ? productCollection.FilledProducts.Sum(x => x.BookingSheetUnitConfirmedQty) : null;
        }

        /// <summary>
        /// Clears every product's rebate when the group has no quantity or no rebate; otherwise
        /// distributes by RebateType and then clears products that are not filled. Rebate types
        /// other than the two handled leave filled products unchanged.
        /// </summary>
        private void RecalculateConfirmedRebateForProducts(decimal? confirmedRebate)
        {
            var totalProductRebate = SumConfirmedQty;

            if (!totalProductRebate.HasValue || !confirmedRebate.HasValue)
            {
                foreach (var product in OfficialBookingSheetOrderProducts.AllProducts)
                {
                    totalProductRebate = null;

                    product.ConfirmedRebate = totalProductRebate;
                }  
            }
            else
            {
                switch (RebateType)
                {
                    case RebateType.VariableRate:
                        RecalculateVariableRateConfirmedRebateForProducts(confirmedRebate);
                        break;
                    case RebateType.FixedRate:
                        RecalculateFixedRateConfirmedRebateForProducts(confirmedRebate);
                        break;
                }

                foreach (var notFilledProduct in OfficialBookingSheetOrderProducts.NotFilledProducts)
                {
                    totalProductRebate = null;

                    notFilledProduct.ConfirmedRebate = totalProductRebate;
                }
            }

            ManageProductsRebateDictionary();
        }

        /// <summary>
        /// Splits the rebate in proportion to confirmed quantity, rounded to two decimals, and
        /// gives the last filled product the remainder so the parts add up exactly; e.g. 10.00 over
        /// quantities 1, 1, 1 gives 3.33, 3.33 and 3.34.
        /// </summary>
        private void RecalculateFixedRateConfirmedRebateForProducts(decimal? confirmedRebate)
        {
            var totalProductRebate = 0M;

            for (var i = 0; i < OfficialBookingSheetOrderProducts.FilledProducts.Count - 1; i++)
            {
                var product = OfficialBookingSheetOrderProducts.FilledProducts[i];

                // With a total quantity of zero every earlier product gets zero, so the last
                // product receives the whole rebate.
                var productRebate = SumConfirmedQty == 0 ? 0 : Math.Round(confirmedRebate.Value * product.BookingSheetUnitConfirmedQty.Value / SumConfirmedQty.Value, 2);

                totalProductRebate += productRebate;

                AddProductToDictionary(product.ProductInternalId, productRebate);

                product.ConfirmedRebate = productRebate;
            }

            // FilledProducts is non-empty on this path, because RecalculateConfirmedRebate gives
            // SumConfirmedQty a value only when at least one product is filled.
            var lastProduct = OfficialBookingSheetOrderProducts.FilledProducts.LastOrDefault();
            var lastProductRebate = confirmedRebate - totalProductRebate;

            AddProductToDictionary(lastProduct.ProductInternalId, lastProductRebate.Value);

            lastProduct.ConfirmedRebate = lastProductRebate;
        }

        /// <summary>
        /// Applies one unrounded per-unit rate to each filled product; e.g. 10 over a total
        /// quantity of 4 gives 2.5 per unit, so a product with quantity 3 gets 7.5.
        /// </summary>
        private void RecalculateVariableRateConfirmedRebateForProducts(decimal? confirmedRebate)
        {
            // A total quantity of zero makes the rate zero, so every filled product gets zero.
            var rebateVariable = SumConfirmedQty == 0 ? 0 : confirmedRebate.Value / SumConfirmedQty.Value;

            foreach (var product in OfficialBookingSheetOrderProducts.FilledProducts)
            {
                var productRebate = rebateVariable * product.BookingSheetUnitConfirmedQty;

                AddProductToDictionary(product.ProductInternalId, productRebate.Value);

                product.ConfirmedRebate = productRebate;
            }
        }

        private void AddProductToDictionary(int productInternalId, decimal rebate)
        {
            _productGroupRebateRepository.AddProductToRebate(productInternalId, rebate);
        }

        /// <summary>
        /// The change check runs first; only then does this method call the repository's
        /// empty-rebate removal and reset, in that order.
        /// </summary>
        private void ManageProductsRebateDictionary()
        {
            if (_productGroupRebateRepository.HasAnyRebateChanged() && ConfirmedRebateOfProductChanged != null)
            {
                ConfirmedRebateOfProductChanged(this, EventArgs.Empty);
            }

            _productGroupRebateRepository.RemoveEmptyRebates();
            _productGroupRebateRepository.ResetRebates();
        }
    }
}
