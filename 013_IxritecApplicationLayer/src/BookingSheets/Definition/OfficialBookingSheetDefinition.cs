/*
 * Application-layer face of an official booking sheet definition bound to one customer.
 * GetProductGroupsAsync loads the groups and their products on the custom scheduler, tags the
 * groups with letter identifiers from a fresh GroupsIdGenerator and marks single-product groups as
 * virtual. CreateAsync refuses when the definition is disabled; otherwise it creates an order
 * draft through the business layer, wraps it with the customer and raises
 * OfficialOrderDraftCreated. GetIsOrderingBlockedAsync reads the customer's booking sheet block
 * flag for BlSalesTeam. Because the constructor is private, instances come only from Create.
 */
using System;
using System.Collections.Generic;
using Ixritec.ApplicationLayer.BookingSheets.Order;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Attributes;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.BookingSheets.Definition;
using Ixritec.BusinessLayer.Customers;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.BookingSheets.Definition
{
    public class OfficialBookingSheetDefinition : BookingSheetDefinition
    {
        private readonly Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition _officialBookingSheetDefinition;
        private readonly Customer _customer;

        private OfficialBookingSheetDefinition(Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition officialBookingSheetDefinition, Customer customer)
            : base(officialBookingSheetDefinition, customer)
        {
            _officialBookingSheetDefinition = officialBookingSheetDefinition;
            _customer = customer;
        }

        /// <summary>
        /// Raised by CreateAsync after the scheduled work has finished, with the wrapped draft as
        /// its argument.
        /// </summary>
        internal event EventHandler<OfficialBookingSheetOrder> OfficialOrderDraftCreated;

        public async Task<CollectionPresenter<OfficialBookingSheetDefinitionProductGroup>> GetProductGroupsAsync()
        {
            var gropus = new List<OfficialBookingSheetDefinitionProductGroup>();
            // One generator per call, so groups sharing a GroupsId get the same identifier within
            // this result, but identifiers are not kept across calls. A group whose GroupsId is
            // Guid.Empty gets a null identifier.
            var groupsIdGenerator = new GroupsIdGenerator();

            await CustomTaskScheduler.Schedule(() =>
            {
                OfficialBookingSheetProductGroupCollection officialBookingSheetProductGroups = _officialBookingSheetDefinition.OfficialBookingSheetProductGroups;
                officialBookingSheetProductGroups.LoadItems();
                foreach (OfficialBookingSheetProductGroup officialBookingSheetProductGroup in officialBookingSheetProductGroups)
                {
                    OfficialBookingSheetProductCollection officialBookingSheetProducts = officialBookingSheetProductGroup.OfficialBookingSheetProducts;
                    officialBookingSheetProducts.LoadItems();
                    // A group with exactly one product is marked virtual; groups with zero or
                    // several products are not.
                    bool isVirtual = officialBookingSheetProducts.Count == 1;
                    gropus.Add(new OfficialBookingSheetDefinitionProductGroup(officialBookingSheetProductGroup, this, groupsIdGenerator.GenerateFromGuid(officialBookingSheetProductGroup.GroupsId), isVirtual));
                }
            });

            return new CollectionPresenter<OfficialBookingSheetDefinitionProductGroup>(gropus);
        }

        public async Task<OfficialBookingSheetOrder> CreateAsync()
        {
            OfficialBookingSheetOrder result = null;

            // Checked before any scheduling, so a disabled definition neither creates a draft nor
            // raises the event.
            if (!Enabled)
            {
                throw new InvalidOperationException("BookingSheetDefinition is disabled");
            }

            await CustomTaskScheduler.Schedule(() =>
            {
                Ixritec.BusinessLayer.BookingSheets.Order.OfficialBookingSheetOrder officialBookingSheetOrder = _officialBookingSheetDefinition.Create();
                result = OfficialBookingSheetOrder.Create(officialBookingSheetOrder, _customer);
            });

            // Raised outside the scheduled work, on whatever context resumes after the await.
            OfficialOrderDraftCreated?.Invoke(this, result);

            return result;
        }

        public async Task<bool> GetIsOrderingBlockedAsync()
        {
            bool result = false;
            await CustomTaskScheduler.Schedule(() =>
            {
                // Reads the block flag from the customer's data for BlSalesTeam.
                CustomerSTData stData = _customer.GetSTData(SalesTeam.BlSalesTeam);
                result = stData.HasBookingSheetsBlocked;
            });

            return result;
        }

        /// <summary>
        /// Runs InitBasePropeties right after construction, so every instance handed out has had it
        /// run.
        /// </summary>
        [SchedulerInvocationRequired]
        internal static OfficialBookingSheetDefinition Create(Ixritec.BusinessLayer.BookingSheets.Definition.OfficialBookingSheetDefinition officialBookingSheetDefinition, Customer customerWithST)
        {
            var result = new OfficialBookingSheetDefinition(officialBookingSheetDefinition, customerWithST);
            result.InitBasePropeties();

            return result;
        }

        internal override void InternalDispose()
        {
        }
    }
}
