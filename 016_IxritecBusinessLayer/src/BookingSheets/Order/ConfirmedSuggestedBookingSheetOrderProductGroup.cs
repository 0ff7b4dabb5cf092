/*
 * Represents one product group of a booking sheet order, with its suggested and confirmed
 * quantities, values and rebates. The constructor reads group totals from the order rows in one
 * query and builds quantity sums from filtered product lists. The full product list loads lazily;
 * once it is loaded, the value getters sum the in-memory products instead of the database
 * snapshot. RecalculateConfirmedRebate works out the group quantity, including groups that share
 * the same GroupsId, and gets the rebate from RebateRepository. It then notifies the parent order
 * and listeners and spreads the rebate over the products. Each product's share is recorded in
 * ProductGroupRebateRepository, which raises ConfirmedRebateOfProductChanged when a share changed
 * and is then reset.
 */
using System;
using System.Data;
using System.Linq;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.BookingSheets.Order.Repository;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.BookingSheets.Order
{
    public class ConfirmedSuggestedBookingSheetOrderProductGroup : SuggestedBookingSheetProductGroup
    {
        /// <summary>
        /// Sums this group's rows within the order. SomeProductsNotUnit is true when at least one
        /// row has a packaging unit that matches no ProdPackU name for its product. The parameter
        /// names must match the DbIntParameter names exactly as spelled.
        /// </summary>
        private const string ProductGroupStatement =
            @"
         select sum(BookingSheetOrderRow.BSOR_SuggestedDiscountValue) as SuggestedRebate,    
                sum(BookingSheetOrderRow.BSOR_FinalDiscountValue) as ConfirmedRebate,                
                sum(BookingSheetOrderRow.BSOR_SuggestedTotal) as SuggestedValue,
                sum(BookingSheetOrderRow.BSOR_FinalTotal) as FinalValue,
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
        /// Raised by RecalculateConfirmedRebate only when the group total changes, after the parent
        /// order has been told to recalculate.
        /// </summary>
        public event EventHandler ConfirmedRebateChanged;
        /// <summary>
        /// Raised after product shares are redistributed, when the rebate repository reports that a
        /// product's share changed.
        /// </summary>
        public event EventHandler ConfirmedRebateOfProductChanged;

        private readonly RebateRepository _rebateRepository;
        private readonly EditableBookingSheetOrder _bookingSheetOrder;
        /// <summary>
        /// Lazy, so the full product list is not queried until
        /// ConfirmedSuggestedBookingSheetOrderProducts is first read. The IsLoaded checks on that
        /// collection decide whether the getters use the database snapshot.
        /// </summary>
        private readonly Lazy<ConfirmedSuggestedBookingSheetOrderProductCollection> _confirmedSuggestedBookingSheetOrderProductCollection;
        private readonly ProductGroupRebateRepository _productGroupRebateRepository;
        /// <summary>
        /// Snapshot from the constructor query. ConfirmedValue uses it only until the product
        /// collection has been loaded.
        /// </summary>
        private readonly decimal? _dbConfirmedValue;
        private readonly decimal? _dbSuggestedValue;

        internal ConfirmedSuggestedBookingSheetOrderProductGroup(int bookingSheetProductGroupId,
            EditableBookingSheetOrder bookingSheetOrder)
            : base(bookingSheetProductGroupId)
        {
            _bookingSheetOrder = bookingSheetOrder;         
            _rebateRepository = new RebateRepository();
            _productGroupRebateRepository = new ProductGroupRebateRepository();

            // One row of sums for this group within the order, SomeProductsNotUnit included.
            using (DbDataReaderRow row = DatabaseContext.Current.Database.ExecuteQueryTopOne(ProductGroupStatement, true,
                    new DbIntParameter("bookingSheetOrderId", _bookingSheetOrder.BookingSheetOrderInternalId), new DbIntParameter("productGrouptId", bookingSheetProductGroupId)))
            {
                // When no row comes back, all of these stay null or false, including both quantity
                // sums.
                if (row != null)
                {
                    // Each call loads its own temporary filtered collection, so constructing the
                    // group does not trigger the lazy collection.
                    SumConfirmedQty = CalculateSumConfirmedQty();
                    SumSuggestedQty = CalculateSumSuggestedQty();
                    SuggestedRebate = row.GetDecimalValue("SuggestedRebate");
                    ConfirmedRebate = row.GetDecimalValue("ConfirmedRebate");
                    _dbSuggestedValue = row.GetDecimalValue("SuggestedValue");
                    _dbConfirmedValue = row.GetDecimalValue("FinalValue");
                    SomeProductsNotUnit = row.GetBoolValue("SomeProductsNotUnit").Value;
                }
            }

            _confirmedSuggestedBookingSheetOrderProductCollection =
                new Lazy<ConfirmedSuggestedBookingSheetOrderProductCollection>(
                    () => new ConfirmedSuggestedBookingSheetOrderProductCollection(this, _bookingSheetOrder));

            RebateDefinitions = new EditableRebateDefinitionCollection(this, bookingSheetOrder);
        }

        /// <summary>
        ///     Sumární podkladový rabat v Kč, zobrazuje se čtyřmi desetinnými místy (nemusí sedět součet s rabaty u jednotlivých produktů, protože
        ///     rabaty u produktů jsou zobrazeny na dvě desetinná místa a jsou zaokrouhlovány. Některé produkty mají tedy desetinný rabat v haléřích).
        /// </summary>
        public decimal? SuggestedRebate { get; private set; }

        /// <summary>
        ///     Sumární výsledný rabat v Kč, zobrazuje se čtyřmi desetinnými místy (nemusí sedět součet s rabaty u jednotlivých produktů, protože
        ///     rabaty u produktů jsou zobrazeny na dvě desetinná místa a jsou zaokrouhlovány. Některé produkty mají tedy desetinný rabat v haléřích).
        /// </summary>
        public decimal? ConfirmedRebate { get; private set; }

        /// <summary>
        /// Before the load this is the SQL sum, which is null when there are no rows. After the
        /// load it sums FilledProducts in memory, so unsaved edits show. Enumerable.Sum skips null
        /// values and returns 0 for an empty list.
        /// </summary>
        public decimal? SuggestedValue
        {
            get
            {
                if (!ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                    return _dbSuggestedValue;

                return ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts.Sum(x => x.SuggestedValue);
            }
        }

        public decimal? ConfirmedValue
        {
            get
            {
                if (!ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                    return _dbConfirmedValue;

                return ConfirmedSuggestedBookingSheetOrderProducts.FilledProducts.Sum(x => x.ConfirmedValue);
            }
        }

        public override RebateDefinitionCollection RebateDefinitions { get; }

        public ConfirmedSuggestedBookingSheetOrderProductCollection ConfirmedSuggestedBookingSheetOrderProducts => _confirmedSuggestedBookingSheetOrderProductCollection.Value;

        /// <summary>
        /// Answers true while the collection is not loaded, without forcing a load. When it is
        /// loaded, it compares counts: 5 products with 3 confirmed fills gives true.
        /// </summary>
        internal bool ContainsNonFilledConfirmedProducts
        {
            get
            {
                var retVal = true;

                if (ConfirmedSuggestedBookingSheetOrderProducts.IsLoaded)
                    retVal = ConfirmedSuggestedBookingSheetOrderProducts.AllProducts.Count() >
                             ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Count();

                return retVal;
            }
        }

        /// <summary>
        /// Set only by the constructor query and not refreshed when products change.
        /// </summary>
        internal bool SomeProductsNotUnit { get; private set; }

        /// <summary>
        ///     Hodnota prodaného nebo plánovaného množství v jednotkách prodeje 
        /// </summary>
        internal decimal? SumConfirmedQty { get; private set; }

        /// <summary>
        ///     Hodnota navrhovaného množství v jednotkách prodeje 
        /// </summary>
        internal decimal? SumSuggestedQty { get; set; }

        /// <summary>
        /// Makes the edited definitions' current values their new initial values, then recalculates
        /// with recalculateJoinedGroups true, so groups sharing the GroupsId are refreshed too.
        /// </summary>
        public void SaveRebates()
        {
            if (!RebateDefinitions.IsLoaded)
                RebateDefinitions.LoadItems();

            foreach (EditableRebateDefinition rebateDefinition in ((EditableRebateDefinitionCollection)RebateDefinitions).UpdatedObjectEditableRebateDefinitions)
                rebateDefinition.UpdateObjectInitValue();

            RecalculateConfirmedRebate(true);
        }

        /// <summary>
        /// Only reverts the definitions. Nothing is recalculated, so ConfirmedRebate keeps the
        /// value from the last recalculation.
        /// </summary>
        public void RevertRebates()
        {
            if (!RebateDefinitions.IsLoaded)
                RebateDefinitions.LoadItems();

            foreach (EditableRebateDefinition rebateDefinition in ((EditableRebateDefinitionCollection)RebateDefinitions).UpdatedObjectEditableRebateDefinitions)
                rebateDefinition.Revert();
        }

        internal void RecalculateConfirmedRebate(bool recalculateJoinedGroups)
        {
            // Null when no product has a confirmed fill, which later clears the rebate and every
            // product share.
            SumConfirmedQty = ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Count <= 0 ? default(decimal?) :
                    ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Sum(x => x.BookingSheetUnitConfirmedQty);

            decimal? sumConfirmedQty = SumConfirmedQty;

            // A non-empty GroupsId joins groups: the quantity passed to the rebate lookup is the
            // sum over all filled confirmed groups with that id, this one included. For example,
            // 10 here plus 15 in a joined group gives 25, while this group's own 10 is passed as
            // the second argument. With decimal? +=, a null SumConfirmedQty in any peer makes the
            // total null.
            if (GroupsId != Guid.Empty)
            {
                sumConfirmedQty = 0;

                var root = _bookingSheetOrder as IConfirmedSuggestedBookingSheetOrder;

                if (root == null)
                    throw new InvalidCastException("Wrong type of booking sheet order passed");

                foreach (var item in root.ProductGroups.FilledConfirmedProductGroups.Where(x => x.GroupsId == GroupsId))
                {
                    sumConfirmedQty += item.SumConfirmedQty;

                    // Peers are recalculated with false, so they do not loop back into this group
                    // or each other.
                    if (recalculateJoinedGroups && item.ProductGroupInternalId != ProductGroupInternalId)
                        item.RecalculateConfirmedRebate(false);
                }
            }

            // With no confirmed quantity of its own, the group gets a null rebate and the
            // repository is not asked.
            decimal? confirmedRebate = SumConfirmedQty == null ? default(decimal?) : _rebateRepository.GetRebate(this, sumConfirmedQty, SumConfirmedQty.Value);

            // The parent order and the event are touched only on a real change. Product
            // redistribution below runs either way.
            if (confirmedRebate != ConfirmedRebate)
            {
                ConfirmedRebate = confirmedRebate;

                var root = _bookingSheetOrder as IConfirmedSuggestedBookingSheetOrder;

                if (root == null)
                    throw new InvalidCastException("Wrong type of booking sheet order passed");

                root.RecalculateConfirmedRebate();

                ConfirmedRebateChanged?.Invoke(this, EventArgs.Empty);
            }

            RecalculateConfirmedRebateForProducts(confirmedRebate);
        }

        /// <summary>
        /// If either value is null, every product's share is cleared. Otherwise the rebate is split
        /// according to RebateType, and any other type throws NotSupportedException. Products
        /// without a confirmed fill are then cleared.
        /// </summary>
        private void RecalculateConfirmedRebateForProducts(decimal? confirmedRebate)
        {
            if (SumConfirmedQty == null || confirmedRebate == null)
                foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in ConfirmedSuggestedBookingSheetOrderProducts.AllProducts)
                    confirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate = null;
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
                    default:
                        throw new NotSupportedException();
                }

                foreach (ConfirmedSuggestedBookingSheetOrderProduct confirmedSuggestedBookingSheetOrderProduct in ConfirmedSuggestedBookingSheetOrderProducts.NotFilledConfirmedProducts)
                    confirmedSuggestedBookingSheetOrderProduct.ConfirmedRebate = null;
            }

            // Runs in both branches, so listeners hear about cleared shares as well as
            // recalculated ones.
            ManageProductsRebateDictionary();
        }

        /// <summary>
        /// Each product except the last gets a share in proportion to its quantity, rounded to two
        /// decimals. The last takes the remainder, so the shares add up to the group rebate. Rebate
        /// 100 over quantities 1, 1, 1: 33.33, 33.33, then 100 − 66.66 = 33.34. With a total
        /// quantity of 0, the earlier shares are 0 and the last takes everything.
        /// </summary>
        private void RecalculateFixedRateConfirmedRebateForProducts(decimal? confirmedRebate)
        {
            decimal currentProductsRebate = 0;
            decimal lastProductRebate;

            for (int index = 0; index < ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts.Count - 1; index++)
            {
                ConfirmedSuggestedBookingSheetOrderProduct product = ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts[index];
                decimal productQtyRebate = SumConfirmedQty.Value == 0 ? 0 : Math.Round(confirmedRebate.Value * product.BookingSheetUnitConfirmedQty.Value / SumConfirmedQty.Value, 2);
                currentProductsRebate += productQtyRebate;
                AddProductToDictionary(product.ProductInternalId, productQtyRebate);
                product.ConfirmedRebate = productQtyRebate;
            }

            // Reached only when SumConfirmedQty is non-null. That is set in the same pass only
            // when FilledConfirmedProducts has at least one item, so lastProduct is present.
            ConfirmedSuggestedBookingSheetOrderProduct lastProduct = ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts.LastOrDefault();
            lastProductRebate = (confirmedRebate - currentProductsRebate).Value;
            AddProductToDictionary(lastProduct.ProductInternalId, lastProductRebate);
            lastProduct.ConfirmedRebate = lastProductRebate;
        }

        /// <summary>
        /// Uses an unrounded rate per unit times each product's quantity, with no remainder
        /// correction. Rebate 100 over quantities 1 and 2 gives 33.333… and 66.666….
        /// </summary>
        private void RecalculateVariableRateConfirmedRebateForProducts(decimal? confirmedRebate)
        {
            // Guards against dividing by zero. A total quantity of 0 gives every product a share
            // of 0.
            decimal productUnitRebate = SumConfirmedQty.Value == 0 ? 0 : confirmedRebate.Value / SumConfirmedQty.Value;

            foreach (ConfirmedSuggestedBookingSheetOrderProduct product in ConfirmedSuggestedBookingSheetOrderProducts.FilledConfirmedProducts)
            {
                decimal productRebate = (productUnitRebate * product.BookingSheetUnitConfirmedQty).Value;
                AddProductToDictionary(product.ProductInternalId, productRebate);
                product.ConfirmedRebate = productRebate;
            }
        }

        /// <summary>
        /// Counts only products with a confirmed fill. Returning null for an empty list keeps
        /// "nothing filled" apart from a sum of zero.
        /// </summary>
        private decimal? CalculateSumConfirmedQty()
        {
            var confirmedSuggestedBookingSheetOrderProducts = new ConfirmedSuggestedBookingSheetOrderProductCollection(this, _bookingSheetOrder);

            BookingSheetOrderProductCollectionFilterBuilder filter = new BookingSheetOrderProductCollectionFilterBuilder();
            filter.FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Confirmed);
            confirmedSuggestedBookingSheetOrderProducts.LoadItems(filter);

            if (!confirmedSuggestedBookingSheetOrderProducts.Any())
                return null;

            return confirmedSuggestedBookingSheetOrderProducts.Sum(x => x.BookingSheetUnitConfirmedQty);
        }

        /// <summary>
        /// Same as the confirmed sum, but filtered to suggested fills and summing the suggested
        /// quantities.
        /// </summary>
        private decimal? CalculateSumSuggestedQty()
        {
            var confirmedSuggestedBookingSheetOrderProducts = new ConfirmedSuggestedBookingSheetOrderProductCollection(this, _bookingSheetOrder);

            BookingSheetOrderProductCollectionFilterBuilder filter = new BookingSheetOrderProductCollectionFilterBuilder();
            filter.FilterFilledBookingSheetOrderProductsOnly(FilteredBookingSheetOrderProductsOnly.Suggested);
            confirmedSuggestedBookingSheetOrderProducts.LoadItems(filter);

            if (!confirmedSuggestedBookingSheetOrderProducts.Any())
                return null;

            return confirmedSuggestedBookingSheetOrderProducts.Sum(x => x.BookingSheetUnitSuggestedQty);
        }

        /// <summary>
        /// Recorded so ManageProductsRebateDictionary can tell whether any product's share changed
        /// in this pass.
        /// </summary>
        private void AddProductToDictionary(int productInternalId, decimal rebate)
        {
            _productGroupRebateRepository.AddProductToRebate(productInternalId, rebate);
        }

        /// <summary>
        /// The change check runs before the cleanup and reset, so it sees the shares added in this
        /// pass. The reset then prepares the repository for the next recalculation.
        /// </summary>
        private void ManageProductsRebateDictionary()
        {
            if (_productGroupRebateRepository.HasAnyRebateChanged() && ConfirmedRebateOfProductChanged != null)
                ConfirmedRebateOfProductChanged(this, EventArgs.Empty);

            _productGroupRebateRepository.RemoveEmptyRebates();
            _productGroupRebateRepository.ResetRebates();
        }
    }
}
