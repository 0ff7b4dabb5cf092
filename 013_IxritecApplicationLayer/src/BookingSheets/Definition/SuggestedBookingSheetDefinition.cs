/*
 * Wraps a business-layer suggested booking-sheet definition for one customer. It exposes the
 * deadline, the product groups, whether ordering is blocked, and creation of suggested order
 * drafts. Business-layer work runs inside CustomTaskScheduler.Schedule, and results are handed
 * back to the caller after the scheduled work completes. Instances come from the static Create,
 * which must run under the scheduler and fills the base properties. CreateAsync raises
 * SuggestedOrderDraftCreated for each draft it creates.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Customers;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class SuggestedBookingSheetDefinition : BookingSheetDefinition
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition
            _suggestedBookingSheetDefinition;
        private readonly Customer _customer;

        private SuggestedBookingSheetDefinition(Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition
            suggestedBookingSheetDefinition, Customer customer) : base(suggestedBookingSheetDefinition, customer)
        {
            _suggestedBookingSheetDefinition = suggestedBookingSheetDefinition;
            _customer = customer;
        }

        /// <summary>
        /// Raised after a draft has been built, outside the scheduled work. Being internal, it can
        /// only be subscribed to inside this assembly.
        /// </summary>
        internal event EventHandler<SuggestedBookingSheetOrder> SuggestedOrderDraftCreated;

        public DateTime? Deadline => _suggestedBookingSheetDefinition.Deadline;

        /// <summary>
        /// A group counts as virtual when it holds exactly one product. Example: one product gives
        /// true, while zero or two give false. A new GroupsIdGenerator is used for each call, and
        /// it turns each group's GroupsId into the identifier passed to the group.
        /// </summary>
        public async Task<CollectionPresenter<SuggestedBookingSheetDefinitionProductGroup>> GetProductGroupsAsync()
        {
            var gropus = new List<SuggestedBookingSheetDefinitionProductGroup>();
            var groupsIdGenerator = new GroupsIdGenerator();

            await CustomTaskScheduler.Schedule(
                () =>
                {
                    var bookingSheetProductGroups = _suggestedBookingSheetDefinition.SuggestedBookingSheetProductGroups;
                    bookingSheetProductGroups.LoadItems();

                    foreach (SuggestedBookingSheetProductGroup bookingSheetProductGroup in
                        bookingSheetProductGroups)
                    {
                        var bookingSheetProducts = bookingSheetProductGroup.SuggestedBookingSheetProducts;
                        bookingSheetProducts.LoadItems();

                        var isVirtual = bookingSheetProducts.Count == 1;

                        gropus.Add(new SuggestedBookingSheetDefinitionProductGroup(bookingSheetProductGroup,
                            this,
                            groupsIdGenerator.GenerateFromGuid(bookingSheetProductGroup.GroupsId),
                            isVirtual));
                    }
                });

            return new CollectionPresenter<SuggestedBookingSheetDefinitionProductGroup>(gropus);
        }

        public async Task<SuggestedBookingSheetOrder> CreateAsync()
        {
            SuggestedBookingSheetOrder result = null;

            // Because the method is async, this exception surfaces when the returned task is
            // awaited. No draft is created and no event is raised.
            if (!Enabled)
            {
                throw new InvalidOperationException("BookingSheetDefinition is disabled");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                var suggestedBookingSheetOrder = _suggestedBookingSheetDefinition.Create();
                result = SuggestedBookingSheetOrder.Create(suggestedBookingSheetOrder, _customer);
            });

            // Handlers receive the new draft only after the scheduled creation has finished and
            // set the result.
            SuggestedOrderDraftCreated?.Invoke(this, result);

            return result;
        }

        public async Task<bool> GetIsOrderingBlockedAsync()
        {
            var result = false;

            // Reads the blocked state from the customer's GetSTData for the base SalesTeam. The
            // result stays false only if the scheduled work does not set it.
            await CustomTaskScheduler.Schedule
            (() =>
            {
                var customerSTData = _customer.GetSTData(SalesTeam.BlSalesTeam);
                result = customerSTData.HasBookingSheetsBlocked;
            });

            return result;
        }

        /// <summary>
        /// Must run under the scheduler. InitBasePropeties runs after construction so that the base
        /// properties are filled before the instance is returned.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static SuggestedBookingSheetDefinition Create(Ixritec.BusinessLayer.BookingSheets.Definition.SuggestedBookingSheetDefinition
            suggestedBookingSheetDefinition, Customer customer)
        {
            var applicationBookingsSheetDefinition = new SuggestedBookingSheetDefinition(suggestedBookingSheetDefinition, customer);

            applicationBookingsSheetDefinition.InitBasePropeties();

            return applicationBookingsSheetDefinition;
        }

        /// <summary>
        /// Holds no resources of its own to release.
        /// </summary>
        internal override void InternalDispose()
        {
        }
    }
}
