/*
 * Adds a where-clause fragment to a payment item collection filter that limits rows to the chosen
 * payment item types. FilterPaymentItemsWithTypes joins one or-condition per recognized type
 * behind an always-false seed, then hands the fragment and its parameters to the base builder's
 * AddFilter. The chosen types stay readable through PaymentItemsWithTypes.
 */
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Payments
{
    public class PaymentItemCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        #region Members

        #region · Constants ·

        private const string OnlyBookingSheetStatement =
            @"
         or PaymentItemType = @typeBookingSheet";

        private const string OnlyOrderStatement =
            @"
         or PaymentItemType = @typeOrder";

        private const string OnlyCompensationStatement =
             @"
         or PaymentItemType = @typeCompensation";

        #endregion

        #region · Fields ·

        private IEnumerable<PaymentItemType> _paymentItemsWithTypes;

        #endregion
        #endregion
        #region Properties

        #region · Properties ·

        internal IEnumerable<PaymentItemType> PaymentItemsWithTypes =>
            _paymentItemsWithTypes;

        #endregion
        #endregion
        #region Methods

        #region · Public Methods ·

        public void FilterPaymentItemsWithTypes(IEnumerable<PaymentItemType> types)
        {
            List<DbParameter> parameters = new List<DbParameter>();

            // Copied to a list so the stored types do not change if the caller's sequence does; a
            // null sequence throws ArgumentNullException.
            _paymentItemsWithTypes = types.ToList();

            // The always-false 1 = 2 seed lets every type be appended with or. For Order and
            // Compensation the result is " and ((1 = 2) or PaymentItemType = @typeOrder or
            // PaymentItemType = @typeCompensation) ".
            string query = " and ((1 = 2) ";

            foreach (PaymentItemType type in _paymentItemsWithTypes)
            {
                switch (type)
                {
                    case PaymentItemType.BookingSheet:
                        query += OnlyBookingSheetStatement;
                        parameters.Add(new DbIntParameter("typeBookingSheet", (int)PaymentItemType.BookingSheet));
                        break;
                    case PaymentItemType.Order:
                        query += OnlyOrderStatement;
                        parameters.Add(new DbIntParameter("typeOrder", (int)PaymentItemType.Order));
                        break;
                    case PaymentItemType.Compensation:
                        query += OnlyCompensationStatement;
                        parameters.Add(new DbIntParameter("typeCompensation", (int)PaymentItemType.Compensation));
                        break;
                }
            }

            query += ") ";

            // With no recognized type no condition is added, so an empty list does not restrict
            // the rows rather than matching none.
            if (parameters.Count > 0)
            {
                AddFilter(new Filter(query, parameters.ToArray()));
            }
        }
        #endregion

        #endregion
    }
}
