using System;
using System.Linq;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Prezentacja grupy produktów w arkuszu oficjalnym
    /// </summary>
    public class OfficialBookingSheetOrderDeliveryDateProductGroup : Ixritec.ApplicationLayer.BookingSheets.Definition.BookingSheetProductGroup
    {
        private readonly System.Collections.Generic.List<OfficialBookingSheetOrderDeliveryDateProduct> _products;
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup _finalOfficialBookingSheetOrderProductGroup;
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup _officialBookingSheetOrderProductGroup;

        /// <summary>
        /// Ilość potwierdzona
        /// </summary>
        private decimal _confirmedQty;

        /// <summary>
        /// Potwierdzony upust
        /// </summary>
        private decimal? _confirmedRebate;

        /// <summary>
        /// Wartość potwierdzona
        /// </summary>
        private decimal? _confirmedValue;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="bookingSheetProductGroup">Grupa powiązana z arkuszem</param>
        /// <param name="commonGroupIdentificator">Wspólny identyfikator</param>
        /// <param name="isVirtual">Czy jest to grupa wirtualna?</param>
        internal OfficialBookingSheetOrderDeliveryDateProductGroup(Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetProductGroup bookingSheetProductGroup,
            string commonGroupIdentificator, bool isVirtual)
            : base(bookingSheetProductGroup, commonGroupIdentificator, isVirtual)
        {
            // At most one of these two casts succeeds for a given group. The other field stays
            // null.
            _finalOfficialBookingSheetOrderProductGroup = bookingSheetProductGroup as Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProductGroup;
            _officialBookingSheetOrderProductGroup = bookingSheetProductGroup as Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProductGroup;
            _products = new System.Collections.Generic.List<OfficialBookingSheetOrderDeliveryDateProduct>();
        }

        #region Property

        /// <summary>
        /// Zwraca potwierdzony upust
        /// </summary>
        public decimal ConfirmedRebate
        {
            // A group with no product added reports zero rebate rather than null.
            get { return _confirmedRebate.GetValueOrDefault(); }
        }

        /// <summary>
        /// Zwraca potwierdzoną wartość
        /// </summary>
        public decimal? ConfirmedValue
        {
            // Never null, despite the nullable type: zero when nothing has been added.
            get { return _confirmedValue.GetValueOrDefault(); }
        }

        /// <summary>
        /// Zwraca ilość potwierdzoną
        /// </summary>
        public decimal ConfirmedQty
        {
            get { return _confirmedQty; }
        }

        /// <summary>
        /// Zwraca produkty powiązane z tą grupa
        /// </summary>
        public CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProduct> Products
        {
            // Built anew on each call, sorted by sheet sequence number, with missing numbers
            // sorted as zero. Insertion order in _products is kept for the delta updates.
            get { return new CollectionPresenter<OfficialBookingSheetOrderDeliveryDateProduct>(_products.OrderBy(x => x.BookingSheetSequenceNumber.GetValueOrDefault()).ToList()); }
        }
        #endregion

        /// <summary>
        /// Metoda aktualizuje potwierdzony upust w produktach o podaną różnicę
        /// </summary>
        /// <param name="delta">Różnica upustu</param>
        internal void UpdateConfirmedRebateByDelta(decimal delta)
        {
            // The whole delta goes onto the group and onto one product, so the group total stays
            // equal to the sum over its products after rounding corrections.
            _confirmedRebate = _confirmedRebate.GetValueOrDefault() + delta;
            // Picks the last added product with a non-zero quantity. If every product has zero
            // quantity, only the group total changes.
            var product = _products.LastOrDefault(x => x.ConfirmedQty != 0);
            // A null ConfirmedRebate on the product stays null after adding, so the delta is lost
            // on that product.
            if (product != null) product.ConfirmedRebate = product.ConfirmedRebate + delta;
        }

        /// <summary>
        /// Metoda aktualizuje potwierdzoną wartość w produktach o podaną różnicę
        /// </summary>
        /// <param name="delta">Różnica wartości</param>
        internal void UpdateConfirmedValueByDelta(decimal delta)
        {
            _confirmedValue = _confirmedValue.GetValueOrDefault() + delta;
            // Uses the same choice of product as the rebate correction.
            var product = _products.LastOrDefault(x => x.ConfirmedQty != 0);
            // A null assigned value stays null, and ConfirmedValue then falls back to the
            // product's own value.
            if (product != null) product.ConfirmedValueAssignedToDeliveryDate = product.ConfirmedValueAssignedToDeliveryDate + delta;
        }

        /// <summary>
        /// Metoda dodaje produkt do grupy
        /// </summary>
        /// <param name="product">Produkt</param>
        /// <param name="totalConfirmedRebate">Całkowity potwierdzony upust</param>
        /// <param name="totalConfirmedQty">Całkowita potwierdzona ilość</param>
        /// <param name="productConfirmedRebate">[out] Potwierdzony upust produktu</param>
        /// <param name="productConfirmedValue">[out] Potwierdzona wartość produktu</param>
        internal void AddProduct(OfficialBookingSheetOrderDeliveryDateProduct product, decimal totalConfirmedRebate,
            decimal totalConfirmedQty, out decimal productConfirmedRebate, out decimal productConfirmedValue)
        {
            // Quantity is added in the group unit, so products packed differently can be summed.
            _confirmedQty += product.GetConfirmedQuantyToGroupUnit();
            productConfirmedRebate = 0;
            // With zero or negative total quantity no rebate is shared and the product gets 0.
            if (totalConfirmedQty > 0)
            {
                // Rebate per group unit times this product's quantity in group units. Example:
                // rebate 100 over 40 units, product with 10 units, gives 25.00. Rounding each
                // share to 2 places can leave the sum off the total; the delta methods exist to
                // move that rest.
                productConfirmedRebate = (totalConfirmedRebate / totalConfirmedQty) * product.GetConfirmedQuantyToGroupUnit();
                productConfirmedRebate = Math.Round(productConfirmedRebate, 2);
            }
            // Value uses the quantity in the product's own unit, not the group unit. A missing
            // base price gives 0.
            productConfirmedValue = (product.BasePrice.GetValueOrDefault() * product.ConfirmedQty);
            _confirmedRebate = _confirmedRebate.GetValueOrDefault() + productConfirmedRebate;
            _confirmedValue = _confirmedValue.GetValueOrDefault() + productConfirmedValue;

            // Overwrites whatever rebate and value the product held before.
            product.ConfirmedRebate = productConfirmedRebate;
            product.ConfirmedValueAssignedToDeliveryDate = productConfirmedValue;
            _products.Add(product);
        }

        /// <summary>
        /// Metoda dodaje produkt do grupy
        /// </summary>
        /// <param name="product">Produkt</param>
        /// <param name="rebate">upust do zastosowania </param>
        /// <param name="qty">bazowa ilość pomocnicza</param>
        /// <param name="productConfirmedRebate">[out] Potwierdzony upust produktu</param>
        /// <param name="productConfirmedValue">[out] Potwierdzona wartość produktu</param>
        internal void AddProductWithProdcutRebateAndQty(OfficialBookingSheetOrderDeliveryDateProduct product, decimal rebate,
            decimal qty, out decimal productConfirmedRebate, out decimal productConfirmedValue)
        {
            _confirmedQty += product.GetConfirmedQuantyToGroupUnit();
            productConfirmedRebate = 0;

            if (qty > 0)
            {
                // Unlike AddProduct, the share uses the quantity in the product's own unit, so
                // rebate and qty must be given in that unit. Example: 30 / 12 * 4 = 10.00.
                productConfirmedRebate = rebate / qty * product.ConfirmedQty;
                productConfirmedRebate = Math.Round(productConfirmedRebate, 2);
            }
            productConfirmedValue = (product.BasePrice.GetValueOrDefault() * product.ConfirmedQty);
            _confirmedRebate = _confirmedRebate.GetValueOrDefault() + productConfirmedRebate;
            _confirmedValue = _confirmedValue.GetValueOrDefault() + productConfirmedValue;

            product.ConfirmedRebate = productConfirmedRebate;
            product.ConfirmedValueAssignedToDeliveryDate = productConfirmedValue;
            _products.Add(product);
        }

        /// <summary>
        /// Metoda zwraca informację czy grupa jest pusta
        /// </summary>
        /// <returns>Czy grupa jest pusta?</returns>
        internal override bool IsEmpty()
        {
            // Always reports non-empty, even before any product is added.
            return false;
        }
    }
}
