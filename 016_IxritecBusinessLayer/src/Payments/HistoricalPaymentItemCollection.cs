/*
 * Lists the items of one historical payment and builds the right object for each. The data source
 * unions three selects over the booking-sheet and order-item tables and tags every item id with a
 * PaymentItemType number. CreatePrimaryKey turns each row into a PaymentItemPrimaryKey, and Load
 * turns a key into an item. Load dispatches on the type tag to the booking-sheet, order or
 * compensated item class, and each of those classes queries its own details using the shared
 * parent payment.
 */
using System.Collections.Generic;

using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.PrimaryKeys;

namespace Ixritec.BusinessLayer.Payments
{
    public class HistoricalPaymentItemCollection : BusinessObjectCollection<PaymentItemPrimaryKey, HistoricalPaymentItem>
    {
        #region Private consts
        /// <summary>
        /// PaymentItemORD rows are split by the joined order's ORD_IntType: "Order" rows get the
        /// order tag, "Compensation" rows get the compensation tag, and rows of any other type are
        /// left out. The union also removes duplicate (type, id) pairs.
        /// </summary>
        private const string DataSourceStatement = @"
         (select @itemBSO as PaymentItemType, 
                 PaymentItemBSO.PMTI_ID as PaymentItemId
            from PaymentItemBSO
           where PaymentItemBSO.PMT_ID = @paymentId
         union
         select @itemORD as PaymentItemType, 
                 PaymentItemORD.PMTI_ID as PaymentItemId
            from PaymentItemORD
               join Order_tab
                 on Order_tab.ORD_TID = PaymentItemORD.ORD_TID
                and Order_tab.ORD_IntType = @orderIntType 
           where PaymentItemORD.PMT_ID = @paymentId
         union
         select @itemCOM as PaymentItemType, 
                 PaymentItemORD.PMTI_ID as PaymentItemId
            from PaymentItemORD
               join Order_tab
                 on Order_tab.ORD_TID = PaymentItemORD.ORD_TID
                and Order_tab.ORD_IntType = @compensationIntType 
           where PaymentItemORD.PMT_ID = @paymentId) ";
        #endregion
        #region Private variables
        private readonly HistoricalPayment _historicalPayment;
        #endregion
        #region Constructors
        internal HistoricalPaymentItemCollection(HistoricalPayment historicalPayment) 
            : base("PaymentItemType, PaymentItemId", DataSourceStatement, string.Empty,
                new DbIntParameter("itemBSO", (int)PaymentItemType.BookingSheet),
                new DbIntParameter("itemORD", (int)PaymentItemType.Order),
                new DbIntParameter("itemCOM", (int)PaymentItemType.Compensation),
                new DbStringParameter("orderIntType", "Order", true),
                new DbStringParameter("compensationIntType", "Compensation", true),
                new DbIntParameter("paymentId", historicalPayment.PaymentInternalId))
        {
            _historicalPayment = historicalPayment;
        }
        #endregion
        #region Public methods
        /// <summary>
        /// An item is identified by the pair of type and id, so both are needed for the lookup.
        /// </summary>
        public HistoricalPaymentItem GetPaymentItem(int paymentItemType, int paymentItemInternalId)
        {
            return GetObjectByInternalId(new PaymentItemPrimaryKey(paymentItemType, paymentItemInternalId));
        }
        public HistoricalPaymentItem GetPaymentItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }
        public IEnumerable<PaymentItemPrimaryKey> LoadItems(PaymentItemCollectionFilterBuilder paymentItemCollectionFilterBuilder)
        {
            return base.LoadItems(paymentItemCollectionFilterBuilder);
        }
        #endregion
        #region Protected methods
        protected override HistoricalPaymentItem Load(PaymentItemPrimaryKey paymentItemPrimaryKey)
        {
            HistoricalPaymentItem paymentItem = null;

            // A type value outside the three cases below leaves the result null.
            switch ((PaymentItemType)paymentItemPrimaryKey.PaymentItemType)
            {
                case PaymentItemType.BookingSheet:
                    paymentItem = new HistoricalPaymentBookingSheetItem(paymentItemPrimaryKey.PaymentItemInternalId, _historicalPayment);
                    break;
                case PaymentItemType.Order:
                    paymentItem = new HistoricalPaymentOrderItem(paymentItemPrimaryKey.PaymentItemInternalId, _historicalPayment);
                    break;
                case PaymentItemType.Compensation:
                    paymentItem = new HistoricalPaymentCompensatedItem(paymentItemPrimaryKey.PaymentItemInternalId, _historicalPayment);
                    break;
            }

            return paymentItem;
        }
        #endregion
        #region Internal methods
        internal override PaymentItemPrimaryKey CreatePrimaryKey(DbDataReaderData dataReaderData)
        {
            // A null column becomes 0; otherwise each row's two columns become the key pair
            // unchanged.
            return new PaymentItemPrimaryKey(dataReaderData.GetIntValue("PaymentItemType") ?? 0, dataReaderData.GetIntValue("PaymentItemId") ?? 0);
        }
        #endregion
    }
}
