/*
 * Lists payment method types from the PaymentType table. The list can be limited through
 * PaymentTypeAssignment to the types assigned to a customer, or to a customer within a sales team.
 * The base collection is given the id column, the table and an extra condition with its
 * parameters. Load then builds each item by id, choosing CheckPaymentMethodType or
 * NonCheckPaymentMethodType from the PMTT_CheckPayment flag.
 */
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Payments
{
    public class PaymentMethodTypeCollection : BusinessObjectCollection<int, PaymentMethodType>
    {
        #region Members

        #region · Constants ·

        /// <summary>
        /// Both customer fragments begin with and, so they extend an existing where clause; this
        /// one needs the assignment to match both the customer and the sales team.
        /// </summary>
        private const string CustomerConditionStatement =
            @"
         and PaymentType.PMTT_ID in (select PaymentTypeAssignment.PMTT_ID
                                     from PaymentTypeAssignment
                                     where PaymentTypeAssignment.CUS_ID = @customerInternalId
                                     and PaymentTypeAssignment.ST_ID = @customerSalesTeamId)";

        /// <summary>
        /// Matches an assignment for the customer under any sales team, using its own parameter
        /// name.
        /// </summary>
        private const string OnlyCustomerConditionStatement =
            @"
         and PaymentType.PMTT_ID in (select PaymentTypeAssignment.PMTT_ID
                                     from PaymentTypeAssignment
                                     where PaymentTypeAssignment.CUS_ID = @cusId)";

        private const string SelectPaymentTypeCheckStatement =
            @"
         SELECT PaymentType.PMTT_CheckPayment as PMTT_CheckPayment
         from PaymentType            
         where PaymentType.PMTT_ID = @paymentTypeInternalId";

        #endregion
        #endregion
        #region Methods

        #region · Internal Constructors ·

        internal PaymentMethodTypeCollection(Customer customer, SalesTeam salesTeam) : base("PMTT_ID", "PaymentType", CustomerConditionStatement, new DbIntParameter("customerInternalId", customer.CustomerInternalId), new DbIntParameter("customerSalesTeamId", salesTeam.SalesTeamInternalId))
        {
            // The two filtered lists are sorted by name ascending; the parameterless constructor
            // sets no order.
            SetItemsOrder(new SortingDescription("PMTT_Name", SortingDirection.Ascending));
        }

        internal PaymentMethodTypeCollection(Customer customer) : base("PMTT_ID", "PaymentType", OnlyCustomerConditionStatement, new DbIntParameter("cusId", customer.CustomerInternalId))
        {
            SetItemsOrder(new SortingDescription("PMTT_Name", SortingDirection.Ascending));
        }

        internal PaymentMethodTypeCollection() : base("PMTT_ID", "PaymentType")
        {
        }

        #endregion

        #region · Public Methods ·

        public PaymentMethodType GetPaymentMethodType(int paymentTypeInternalId)
        {
            return GetObjectByInternalId(paymentTypeInternalId);
        }

        public PaymentMethodType GetPaymentMethodTypeAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        #endregion

        #region · Protected Methods ·

        /// <summary>
        /// Reads only the check flag first, then constructs the matching subclass for the same id:
        /// a true flag gives CheckPaymentMethodType, false gives NonCheckPaymentMethodType.
        /// </summary>
        protected override PaymentMethodType Load(int paymentTypeInternalId)
        {
            bool isCheck;
            PaymentMethodType result;

            using (DbDataReaderRow dbReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SelectPaymentTypeCheckStatement, true, new DbIntParameter("paymentTypeInternalId", paymentTypeInternalId)))
            {
                isCheck = dbReaderRow.GetBoolValue("PMTT_CheckPayment").Value;
            }

            if (isCheck)
            {
                result = new CheckPaymentMethodType(paymentTypeInternalId);
            }
            else
            {
                result = new NonCheckPaymentMethodType(paymentTypeInternalId);
            }

            return result;
        }

        #endregion
        #endregion
    }
}
