/*
 * Lists the current user's cash desks and their total balance, rebuilding the list lazily on first
 * request or when the session user has changed. Each desk's internal balance-changed event is
 * forwarded as this presenter's public event and posted to the UI context. Dispose and every
 * rebuild detach those handlers from the old desks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.BusinessLayer.Users;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using BlWorkplaceUser = Ixritec.BusinessLayer.Users.User;

namespace Ixritec.ApplicationLayer.ReceivablePayments
{
    public class CashDesksPresenter : IDisposable
    {
        private CollectionPresenter<CashDesk> _cashDesks;
        private BlWorkplaceUser _lastUsedUser;

        public event EventHandler CashBalanceChanged;

        public CashDesksPresenter()
        {
            _cashDesks = null;
            _lastUsedUser = null;
        }

        /// <summary>
        /// Sums the balances of all of the current user's desks; with no desks the result is 0.
        /// </summary>
        public async Task<decimal> GetCashBalanceAsync()
        {
            await InitCashDesksCollection();

            return _cashDesks.Sum(cashDesk => cashDesk.CashBalance);
        }

        public async Task<CollectionPresenter<CashDesk>> GetCashDesksAsync()
        {
            await InitCashDesksCollection();

            return _cashDesks;
        }

        public void Dispose()
        {
            UnhookEvents();
        }

        private async Task InitCashDesksCollection()
        {
            ApplicationSessionContext applicationSessionContext = ApplicationSessionContext.Instance;

            // The short-circuit matters: _lastUsedUser is dereferenced only once a list exists,
            // and it is set whenever the list is built.
            if (_cashDesks == null || applicationSessionContext.CurrentUser.UserInternalId != _lastUsedUser.UserInternalId)
            {
                // The old desks are detached before being replaced, so they stop raising this
                // presenter's event.
                UnhookEvents();

                _lastUsedUser = applicationSessionContext.CurrentUser.BlUser;

                List<CashDesk> cashDesks = new List<CashDesk>();

                // Loading and wrapping run on the task scheduler, and each desk is subscribed as
                // soon as it is created.
                await CustomTaskScheduler.Schedule(() =>
                {
                    BusinessLayer.ReceivablePayments.CashDeskCollection blCashDeskCollection = _lastUsedUser.CashDesks;
                    blCashDeskCollection.LoadItems();

                    foreach (BusinessLayer.ReceivablePayments.CashDesk blCashDeskforeach in blCashDeskCollection)
                    {
                        CashDesk cashDesk = CashDesk.Create(blCashDeskforeach);
                        cashDesk.CashBalanceChanged += HandleCashDeskCashBalanceChanged;
                        cashDesks.Add(cashDesk);
                    }
                });

                _cashDesks = new CollectionPresenter<CashDesk>(cashDesks);
            }
        }

        private void HandleCashDeskCashBalanceChanged(object sender, EventArgs e)
        {
            ApplicationSessionContext applicationSessionContext = ApplicationSessionContext.Instance;

            // Copying the delegate first means a subscriber detaching between the null check and
            // the call cannot cause a null invocation.
            EventHandler raiseEvent = CashBalanceChanged;
            if (raiseEvent != null)
            {
                applicationSessionContext.PostInUiContext(() => raiseEvent(this, EventArgs.Empty));
            }
        }

        private void UnhookEvents()
        {
            if (_cashDesks != null)
            {
                foreach (CashDesk cashDesk in _cashDesks)
                {
                    cashDesk.CashBalanceChanged -= HandleCashDeskCashBalanceChanged;
                }
            }
        }
    }
}
