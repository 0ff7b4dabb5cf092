/*
 * Common read contract for an order. Plain values such as dates, numbers, notes, status and totals
 * are properties. Related data such as the customer, bill-to, payer, ship-to, codelist values and
 * labels, commitment, type, sales team, wholesaler and item count are fetched asynchronously. Only
 * GetOrder returns its result synchronously.
 */
using BLOrder = Ixritec.BusinessLayer.Documents.Orders.Order;
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Customers;
using Ixritec.ApplicationLayer.Budgets;
using System.Threading.Tasks;
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders
{
    public interface IOrderCommonData
    {
        Order GetOrder();

        Task<ICustomerInfo> GetBillToAsync();

        /// <summary>
        /// The six codelist value getters pair by number with the six label getters below, for
        /// example GetCodelist3ValueAsync with GetCodelist3LabelAsync.
        /// </summary>
        Task<CodelistItem> GetCodelist1ValueAsync();

        Task<CodelistItem> GetCodelist2ValueAsync();

        Task<CodelistItem> GetCodelist3ValueAsync();

        Task<CodelistItem> GetCodelist4ValueAsync();

        Task<CodelistItem> GetCodelist5ValueAsync();

        Task<CodelistItem> GetCodelist6ValueAsync();

        Task<string> GetCodelist1LabelAsync();

        Task<string> GetCodelist2LabelAsync();

        Task<string> GetCodelist3LabelAsync();

        Task<string> GetCodelist4LabelAsync();

        Task<string> GetCodelist5LabelAsync();

        Task<string> GetCodelist6LabelAsync();

        /// <summary>
        /// Labels for the TextField, IntegerField and DecimalField properties declared further
        /// down.
        /// </summary>
        Task<string> GetTextFieldLabelAsync();

        Task<string> GetIntegerFieldLabelAsync();

        Task<string> GetDecimalFieldLabelAsync();

        Task<Commitment> GetCommitmentAsync();

        DateTime CreatedDate { get; }

        Task<Customer> GetCustomerAsync();

        string OrderPONumber { get; }

        /// <summary>
        /// The delivery date is nullable, so an order may have none.
        /// </summary>
        Task<DateTime?> GetDeliveryDateAsync();

        string DeliveryRemark { get; }

        string ExternalId { get; }

        Task<int> GetOrderItemsCountAsync();

        string Note { get; }

        string OrderNumber { get; }

        Task<OrderTypeSTData> GetTypeAsync();
 
        Task<ICustomerInfo> GetPayerAsync();

        /// <summary>
        /// DecimalField and IntegerField are nullable, while TextField is a plain string.
        /// </summary>
        decimal? DecimalField { get; }

        int? IntegerField { get; }

        string TextField { get; }

        Task<ICustomerInfo> GetShipToAsync();

        Task<SalesTeams.SalesTeam> GetSalesTeamAsync();

        OrderStatus Status { get; }

        decimal TotalValue { get; }

        decimal TotalValueWithoutVAT { get; }

        Task<Customer> GetWholesalerAsync();
    }
}
