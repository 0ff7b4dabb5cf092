using System;
using Ixritec.ApplicationLayer.BookingSheets.Definition;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.BookingSheets.Order
{
    /// <summary>
    /// Prezentacja produktu w zamówieniu oficjalnym
    /// </summary>
    public class OfficialBookingSheetOrderDeliveryDateProduct : BookingSheetOrderProduct
    {
        /// <summary>
        /// Produkt w arkuszu
        /// </summary>
        private readonly Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct _bookingSheetOrderProduct;

        /// <summary>
        /// Ilość potwierdzona
        /// </summary>
        private decimal _confirmedQty;

        /// <summary>
        /// Jednostka produktu
        /// </summary>
        private ProductPackage _unit;

        /// <summary>
        /// Set only by the Create overload taking a final product. The draft overload leaves it
        /// null.
        /// </summary>
        private DateTime? _paidDate = null;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="bookingSheetOrderProduct">Produkt w arkuszu</param>
        /// <param name="bookingSheetDefinition">Definicja arkusza</param>
        /// <param name="groupUnit">Jednostka grupowa</param>
        private OfficialBookingSheetOrderDeliveryDateProduct(Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct bookingSheetOrderProduct,
            BookingSheetDefinition bookingSheetDefinition, string groupUnit)
            : base(bookingSheetOrderProduct, bookingSheetDefinition, groupUnit)
        {
            _bookingSheetOrderProduct = bookingSheetOrderProduct;
        }

        #region Property

        /// <summary>
        /// Zwraca ilość potwierdzoną
        /// </summary>
        public decimal ConfirmedQty
        {
            get { return _confirmedQty; }
        }

        /// <summary>
        /// Zwraca potwierdzony upust
        /// </summary>
        public decimal? ConfirmedRebate
        {
            get;
            internal set;
        }

        /// <summary>
        /// Zwraca potwierdzoną wartość
        /// </summary>
        public override decimal? ConfirmedValue
        {
            get
            {
                // A value assigned to the delivery date wins over the product's own confirmed
                // value. It falls back only while nothing has been assigned, so a zero assignment
                // still wins.
                return ConfirmedValueAssignedToDeliveryDate == null
                    ? _bookingSheetOrderProduct.ConfirmedValue
                    : ConfirmedValueAssignedToDeliveryDate;
            }
        }

        /// <summary>
        /// Typ arkusza
        /// </summary>
        public override BookingSheetType BookingSheetType
        {
            // Always Official, whichever of the two Create overloads built the product.
            get { return BookingSheetType.Official; }
        }

        /// <summary>
        /// Data w którą produkt został zapłacony (dla wniosków w warunkach prepayment)
        /// </summary>
        public DateTime? PaidDate
        {
            get { return _paidDate; }
        }

        /// <summary>
        /// Jednostka produktu
        /// </summary>
        public ProductPackage Package
        {
            get { return _unit; }
        }

        #endregion

        #region Internal Property

        /// <summary>
        /// Potwierdzona wartość przydzielona do daty dostawy
        /// </summary>
        internal decimal? ConfirmedValueAssignedToDeliveryDate
        {
            get;
            set;
        }

        /// <summary>
        /// Produkt w arkuszu
        /// </summary>
        internal override Ixritec.BusinessLayer.BookingSheets.Order.BookingSheetOrderProduct BlBookingSheetOrderProduct
        {
            get { return _bookingSheetOrderProduct; }
        }

        #endregion

        /// <summary>
        /// Metoda zwraca ilość potwierdzoną w jednostce grupowej
        /// </summary>
        /// <returns>Ilość potwierdzona /jednostka grupowa</returns>
        internal decimal GetConfirmedQuantyToGroupUnit()
        {
            var qty = ConfirmedQty;

            // Converts only when both packages are known and differ by internal id. Otherwise the
            // quantity is returned as is, in the product's own unit.
            if (_unit != null && GroupPackage != null &&
                _unit.BlProductPackage.ProductPackageInternalId != GroupPackage.BlProductPackage.ProductPackageInternalId)
            {
                // Scales through the package sizes. Example: 10 confirmed in packages of 5, group
                // package of 25, gives 10 * 5 / 25 = 2. A group package Qty of zero would throw.
                qty = (ConfirmedQty * (decimal)_unit.Qty) / (decimal)GroupPackage.Qty;
            }

            return qty;
        }
        #region Factory

        /// <summary>
        /// Metoda tworzy instancję klasy OfficialBookingSheetOrderDeliveryDateProduct
        /// </summary>
        /// <param name="finalOfficialBookingSheetOrderProduct">Produkt w arkuszu</param>
        /// <param name="bookingSheetDefinition">Definicja arkusza</param>
        /// <param name="confirmedQty">Ilość potwierdzona</param>
        /// <param name="groupUnit">Jednostka grupowa</param>
        /// <returns>Obiekt typu OfficialBookingSheetOrderDeliveryDateProduct</returns>
        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetOrderDeliveryDateProduct Create(Ixritec.BusinessLayer.BookingSheets.Order.FinalOfficialBookingSheetOrderProduct finalOfficialBookingSheetOrderProduct,
            BookingSheetDefinition bookingSheetDefinition, decimal confirmedQty, string groupUnit)
        {
            var product = new OfficialBookingSheetOrderDeliveryDateProduct(finalOfficialBookingSheetOrderProduct,
                bookingSheetDefinition, groupUnit);
            // Base properties are set up first, and only then are the confirmed quantity, paid
            // date and unit filled in. Anything read during base initialisation sees zero and null
            // for these.
            product.InitBaseProperties();
            product._confirmedQty = confirmedQty;
            product._paidDate = finalOfficialBookingSheetOrderProduct.PaidDate;
            // Wraps the business unit in a new presenter. A null unit leaves _unit null, which
            // turns off conversion to the group unit.
            product._unit = finalOfficialBookingSheetOrderProduct.Unit != null
                ? new ProductPackage(finalOfficialBookingSheetOrderProduct.Unit)
                : null;

            return product;
        }

        /// <summary>
        /// Metoda tworzy instancję klasy OfficialBookingSheetOrderDeliveryDateProduct
        /// </summary>
        /// <param name="officialBookingSheetOrderDraftProduct">Produkt w arkuszu</param>
        /// <param name="bookingSheetDefinition">Definicja arkusza</param>
        /// <param name="confirmedQty">Ilość potwierdzona</param>
        /// <param name="groupUnit">Jednostka grupowa</param>
        /// <returns>Obiekt typu OfficialBookingSheetOrderDeliveryDateProduct</returns>
        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetOrderDeliveryDateProduct Create(Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrderProduct officialBookingSheetOrderDraftProduct,
            BookingSheetDefinition bookingSheetDefinition, decimal confirmedQty, string groupUnit)
        {
            var product = new OfficialBookingSheetOrderDeliveryDateProduct(officialBookingSheetOrderDraftProduct,
                bookingSheetDefinition, groupUnit);
            product.InitBaseProperties();
            product._confirmedQty = confirmedQty;
            // Same as the final-product overload, but no paid date is copied, so PaidDate stays
            // null.
            product._unit = officialBookingSheetOrderDraftProduct.Unit != null
                ? new ProductPackage(officialBookingSheetOrderDraftProduct.Unit)
                : null;

            return product;
        }
        #endregion
    }
}
