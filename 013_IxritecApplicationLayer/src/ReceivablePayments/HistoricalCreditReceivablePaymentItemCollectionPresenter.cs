/*
 * Splits a payment's credit-related items by the sign of their Sum. Negative items form the
 * used-credit list and positive items form the created-credit list, and every wrapper shares the
 * one customer passed in. The net total over all items is computed once, in the constructor.
 */
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Customers;
using Customer = Ixritec.ApplicationLayer.Customers.Customer;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    using BlReceivablePayments = BusinessLayer.ReceivablePayments;
    using System.Collections.Generic;
    using System.Linq;
    using Core.Attributes;

    public class HistoricalCreditReceivablePaymentItemCollectionPresenter
    {
        #region Fields

        private readonly List<BlReceivablePayments.HistoricalReceivablePaymentItem> _sourceCollection;
        private readonly Customer _customer; 

        #endregion

        #region Constructors

        internal HistoricalCreditReceivablePaymentItemCollectionPresenter(List<BlReceivablePayments.HistoricalReceivablePaymentItem> sourceCollection, Customer customer)
        {
            _sourceCollection = sourceCollection;
            _customer = customer; 
            // Nets every item regardless of sign, so items of +50, -20 and -10 give 20; an empty
            // list gives 0.
            Sum = _sourceCollection.Sum(x => x.Sum);
        }

        #endregion

        #region Properties

        public decimal Sum { get; private set; } 

        #endregion

        #region Methods

        public CollectionPresenter<HistoricalReceivablePaymentItemOfTypeCredit> GetHistoricalUsedCreditPaymentItemCollection()
        {
            // Each call builds new wrappers and a new list. Items whose Sum is exactly zero fall
            // into neither list, although they still count toward Sum.
            return new CollectionPresenter<HistoricalReceivablePaymentItemOfTypeCredit>(_sourceCollection.Where(x => x.Sum < 0).Select(x => new HistoricalReceivablePaymentItemOfTypeCredit(x, _customer)).ToList()); 
        }

        public CollectionPresenter<HistoricalReceivablePaymentItemOfTypeCredit> GetHistoricalCreatedCreditPaymentItemCollection()
        {
            return new CollectionPresenter<HistoricalReceivablePaymentItemOfTypeCredit>(_sourceCollection.Where(x => x.Sum > 0).Select(x => new HistoricalReceivablePaymentItemOfTypeCredit(x, _customer)).ToList());
        } 
        #endregion
    }
}
