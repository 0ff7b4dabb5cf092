/*
 * Loads a customer's open items and turns them into either credits or receivables, with totals,
 * for the presenters. Each Get method first builds a filter asynchronously, from the caller's
 * ReceivableFilter and a user configuration flag. It then reloads the shared OpenItemCollection
 * and aggregates the results inside one CustomTaskScheduler job.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.BusinessLayer.ReceivablePayments;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Customers;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    internal class ReceivableListRepository
    {
        /// <summary>
        /// Both Get methods reload this one instance with their own filter, and its items are read
        /// only inside the scheduled work.
        /// </summary>
        private readonly OpenItemCollection _openItemCollection;
        internal ReceivableListRepository(Customer customer, OpenItemCollection openItemCollection)
        {
            Customer = customer;
            _openItemCollection = openItemCollection;
        }

        /// <summary>
        /// This customer is passed into every Credit and Receivable that is built, so changing it
        /// affects only results built afterwards.
        /// </summary>
        internal Customer Customer { get; set; }

        internal Task<bool> IsReceivablePayersPayEnabledAsync()
        {
            return ApplicationSessionContext.Instance.CurrentUser.Configuration.GetIsReceivablePayersPayEnabledAsync();
        }

        internal async Task<CreditCollectionPresenter> GetCreditCollectionAsync(ReceivableFilter receivableFilter)
        {
            List<Credit> credits = new List<Credit>();
            decimal sumCredit = 0;

            OpenItemCollectionFilterBuilder filter = await SetOpenItemCollectionFilterAsync(receivableFilter, true);

            // The locals are filled inside the lambda and read only after the await, so the
            // presenter sees the finished totals.
            await CustomTaskScheduler.Schedule(() =>
            {
                _openItemCollection.LoadItems(filter);

                credits.AddRange(_openItemCollection.Select(openItem => new Credit(openItem, Customer)));

                // Math.Abs is applied to the total, not to each item. For example, items of (-100
                // overall, -30 paid) and (-50, 0) sum to -70 + -50 = -120, reported as 120.
                sumCredit = Math.Abs(_openItemCollection.Sum(openItem => openItem.SumOverall - openItem.SumPaid));
            });


            return new CreditCollectionPresenter(credits,sumCredit);
        }

        internal async Task<ReceivableCollectionPresenter> GetReceivableCollectionAsync(ReceivableFilter receivableFilter)
        {

            List<Receivable> receivables = new List<Receivable>();
            decimal sumOverall = 0;
            decimal sumPaid = 0;
            decimal sumOverDue = 0;

            OpenItemCollectionFilterBuilder filter = await SetOpenItemCollectionFilterAsync(receivableFilter, false);

            await CustomTaskScheduler.Schedule(() =>
            {
                _openItemCollection.LoadItems(filter);

                foreach (OpenItem openItem in _openItemCollection)
                {
                    Receivable r = new Receivable(openItem, Customer);
                    receivables.Add(r);
                    // Only dates strictly after the due date count, so an item due today is not
                    // overdue. One with 200 overall and 50 paid adds 150.
                    if (CurrentDateTime.Instance.Get().Date > r.DueDate)
                    {
                        sumOverDue += r.SumOverall - r.SumPaid;
                    }

                    sumOverall += r.SumOverall;
                    sumPaid += r.SumPaid;
                }
            });


            return new ReceivableCollectionPresenter(receivables, sumOverall, sumPaid, sumOverDue);

        }

        private async Task<OpenItemCollectionFilterBuilder> SetOpenItemCollectionFilterAsync(ReceivableFilter receivableFilter, bool isCredit)
        {
            // The flag is read on every call, even though only the DefaultPayer branch uses it.
            bool isReceivablePayersPayEnabled = await IsReceivablePayersPayEnabledAsync();

            OpenItemCollectionFilterBuilder filter = new OpenItemCollectionFilterBuilder();

            if (isCredit)
            {
                // The layer's OpenItemType is cast into the business-layer enum of the same name.
                filter.FilterOpenItemsWhereOpenItemIs((Ixritec.BusinessLayer.ReceivablePayments.OpenItemType)OpenItemType.Credit);
            }
            else
            {
                filter.FilterOpenItemsWhereOpenItemIs((Ixritec.BusinessLayer.ReceivablePayments.OpenItemType)OpenItemType.Receivable);
            }

            // A relation value matching none of these branches leaves only the item-type filter.
            if (receivableFilter.Relation == ReceivableRelation.Customer)
            {
                filter.FilterOpenItemsForCustomer(receivableFilter.Customer.BlCustomer);
            }
            else if (receivableFilter.Relation == ReceivableRelation.CustomerOrPayer)
            {
                filter.FilterOpenItemsForCustomerOrPayer(receivableFilter.Customer.BlCustomer);
            }
            else if (receivableFilter.Relation == ReceivableRelation.DefaultPayer )
            {
                if (isReceivablePayersPayEnabled)
                {
                    filter.FilterOpenItemsForCustomersDefaultPayers(receivableFilter.Customer.BlCustomer);
                }
                else
                {
                    // This is thrown before any items are loaded, and it propagates out of both
                    // Get methods.
                    throw new InvalidOperationException("Configuration of payers' payments is disabled");
                }
            }

            return filter;
        }
    }
}
