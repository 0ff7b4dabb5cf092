/*
 * Keeps one shared instance of each tile field builder and returns the instance whose Type matches
 * a requested builder type. Each builder is created once in a static field, the static constructor
 * registers it in PossibleInstances, and GetFieldBuilder scans that list in registration order.
 * Because one object serves every request for its type, builders must keep no per-call state. The
 * builders whose code appears here keep none and read everything from the order and parameter
 * passed to GetFieldAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal class TileFieldBuilderFactory 
    {
        /// <summary>
        /// C# runs static field initializers before the static constructor body, so every builder
        /// below already exists when the constructor adds it to PossibleInstances.
        /// </summary>
        private static readonly OrderNumberTileFieldBuilder OrderNumberTileFieldBuilder = new OrderNumberTileFieldBuilder();
        private static readonly BillToNameTileFieldBuilder BillToNameTileFieldBuilder = new BillToNameTileFieldBuilder();
        private static readonly Codelist1TileFieldBuilder Codelist1TileFieldBuilder = new Codelist1TileFieldBuilder();
        private static readonly Codelist2TileFieldBuilder Codelist2TileFieldBuilder = new Codelist2TileFieldBuilder();
        private static readonly Codelist3TileFieldBuilder Codelist3TileFieldBuilder = new Codelist3TileFieldBuilder();
        private static readonly Codelist4TileFieldBuilder Codelist4TileFieldBuilder = new Codelist4TileFieldBuilder();
        private static readonly Codelist5TileFieldBuilder Codelist5TileFieldBuilder = new Codelist5TileFieldBuilder();
        private static readonly Codelist6TileFieldBuilder Codelist6TileFieldBuilder = new Codelist6TileFieldBuilder();
        private static readonly CommitmentAmountTileFieldBuilder CommitmentAmountTileFieldBuilder = new CommitmentAmountTileFieldBuilder();
        private static readonly CommitmentBudgetTileFieldBuilder CommitmentBudgetTileFieldBuilder = new CommitmentBudgetTileFieldBuilder();
        private static readonly CommitmentNoteTileFieldBuilder CommitmentNoteTileFieldBuilder = new CommitmentNoteTileFieldBuilder();
        private static readonly CreationDateTileFieldBuilder CreationDateTileFieldBuilder = new CreationDateTileFieldBuilder();
        private static readonly CustomerAddressTileFieldBuilder CustomerAddressTileFieldBuilder = new CustomerAddressTileFieldBuilder();
        private static readonly CustomerNameTileFieldBuilder CustomerNameTileFieldBuilder = new CustomerNameTileFieldBuilder();
        private static readonly CustomerName2TileFieldBuilder CustomerName2TileFieldBuilder = new CustomerName2TileFieldBuilder();
        private static readonly CustomerName3TileFieldBuilder CustomerName3TileFieldBuilder = new CustomerName3TileFieldBuilder();
        private static readonly CustomerName4TileFieldBuilder CustomerName4TileFieldBuilder = new CustomerName4TileFieldBuilder();
        private static readonly CustomerPhoneTileFieldBuilder CustomerPhoneTileFieldBuilder = new CustomerPhoneTileFieldBuilder();
        private static readonly CustomerMobileTileFieldBuilder CustomerMobileTileFieldBuilder = new CustomerMobileTileFieldBuilder();
        private static readonly CustomerPONumberTileFieldBuilder CustomerPONumberTileFieldBuilder = new CustomerPONumberTileFieldBuilder();
        private static readonly DeliveryDateTileFieldBuilder DeliveryDateTileFieldBuilder = new DeliveryDateTileFieldBuilder();
        private static readonly DeliveryNoteTileFieldBuilder DeliveryNoteTileFieldBuilder = new DeliveryNoteTileFieldBuilder();
        private static readonly ExternalIdTileFieldBuilder ExternalIdTileFieldBuilder = new ExternalIdTileFieldBuilder();
        private static readonly GenInfoTileFieldBuilder GenInfoTileFieldBuilder = new GenInfoTileFieldBuilder();
        private static readonly ItemCountTileFieldBuilder ItemCountTileFieldBuilder = new ItemCountTileFieldBuilder();
        private static readonly NoteTileFieldBuilder NoteTileFieldBuilder = new NoteTileFieldBuilder();
        private static readonly OrderTypeTileFieldBuilder OrderTypeTileFieldBuilder = new OrderTypeTileFieldBuilder();
        private static readonly PayerNameTileFieldBuilder PayerNameTileFieldBuilder = new PayerNameTileFieldBuilder();
        private static readonly ReservedDecimalTileFieldBuilder ReservedDecimalTileFieldBuilder = new ReservedDecimalTileFieldBuilder();
        private static readonly ReservedIntegerTileFieldBuilder ReservedIntegerTileFieldBuilder = new ReservedIntegerTileFieldBuilder();
        private static readonly ReservedTextTileFieldBuilder ReservedTextTileFieldBuilder = new ReservedTextTileFieldBuilder();
        private static readonly SalesTeamTileFieldBuilder SalesTeamTileFieldBuilder = new SalesTeamTileFieldBuilder();
        private static readonly ShipToNameTileFieldBuilder ShipToNameTileFieldBuilder = new ShipToNameTileFieldBuilder();
        private static readonly StatisticTileFieldBuilder StatisticTileFieldBuilder = new StatisticTileFieldBuilder();
        private static readonly StatusTileFieldBuilder StatusTileFieldBuilder = new StatusTileFieldBuilder();
        private static readonly ValueWithoutTaxTileFieldBuilder ValueWithoutTaxTileFieldBuilder = new ValueWithoutTaxTileFieldBuilder();
        private static readonly ValueWithTaxTileFieldBuilder ValueWithTaxTileFieldBuilder = new ValueWithTaxTileFieldBuilder();
        private static readonly WholesalerAddressTileFieldBuilder WholesalerAddressTileFieldBuilder = new WholesalerAddressTileFieldBuilder();
        private static readonly WholesalerNameTileFieldBuilder WholesalerNameTileFieldBuilder = new WholesalerNameTileFieldBuilder();

        /// <summary>
        /// This registry is searched by GetFieldBuilder. It is private and filled only by the
        /// static constructor, so after type initialization it stays fixed and later lookups all
        /// see the same entries.
        /// </summary>
        private static readonly List<OrderTileFieldBuilderBase> PossibleInstances = new List<OrderTileFieldBuilderBase>();

        /// <summary>
        /// Returns the first registered builder whose Type equals the requested one, or null when
        /// none matches, so callers must check for null before calling GetFieldAsync. Lookup is a
        /// linear scan; for example, a request for Note walks past thirty-three entries and returns
        /// NoteTileFieldBuilder as the thirty-fourth. A request for Statistic always yields the
        /// single StatisticTileFieldBuilder instance, so every statistic tile, whatever its
        /// fieldIdParameter, is built by the same object.
        /// </summary>
        internal static OrderTileFieldBuilderBase GetFieldBuilder(OrderTileFieldBuilderType type)
        {
            return PossibleInstances.FirstOrDefault(x => x.Type == type);
        }

        /// <summary>
        /// Runs once, before the type is first used. It adds each builder field declared above
        /// exactly once, and its Add order sets the search order that GetFieldBuilder follows. A
        /// builder that is declared but not added here would never be returned, so a new builder
        /// needs both a field and an Add call.
        /// </summary>
        static TileFieldBuilderFactory()
        {
            // This list order has no effect on results while every builder reports a distinct
            // Type. It would matter only if two builders shared one Type, because the earlier Add
            // would then win.
            PossibleInstances.Add(OrderNumberTileFieldBuilder);
            PossibleInstances.Add(ExternalIdTileFieldBuilder);
            PossibleInstances.Add(StatusTileFieldBuilder);
            PossibleInstances.Add(CustomerNameTileFieldBuilder);
            PossibleInstances.Add(CustomerName2TileFieldBuilder);
            PossibleInstances.Add(CustomerName3TileFieldBuilder);
            PossibleInstances.Add(CustomerName4TileFieldBuilder);
            PossibleInstances.Add(CustomerPhoneTileFieldBuilder);
            PossibleInstances.Add(CustomerMobileTileFieldBuilder);
            PossibleInstances.Add(CustomerAddressTileFieldBuilder);
            PossibleInstances.Add(WholesalerNameTileFieldBuilder);
            PossibleInstances.Add(WholesalerAddressTileFieldBuilder);
            PossibleInstances.Add(OrderTypeTileFieldBuilder);
            PossibleInstances.Add(SalesTeamTileFieldBuilder);
            PossibleInstances.Add(DeliveryDateTileFieldBuilder);
            PossibleInstances.Add(CreationDateTileFieldBuilder);
            PossibleInstances.Add(ItemCountTileFieldBuilder);
            PossibleInstances.Add(BillToNameTileFieldBuilder);
            PossibleInstances.Add(ShipToNameTileFieldBuilder);
            PossibleInstances.Add(PayerNameTileFieldBuilder);
            PossibleInstances.Add(ValueWithoutTaxTileFieldBuilder);
            PossibleInstances.Add(ValueWithTaxTileFieldBuilder);
            PossibleInstances.Add(DeliveryNoteTileFieldBuilder);
            PossibleInstances.Add(CustomerPONumberTileFieldBuilder);
            PossibleInstances.Add(Codelist1TileFieldBuilder);
            PossibleInstances.Add(Codelist2TileFieldBuilder);
            PossibleInstances.Add(Codelist3TileFieldBuilder);
            PossibleInstances.Add(Codelist4TileFieldBuilder);
            PossibleInstances.Add(Codelist5TileFieldBuilder);
            PossibleInstances.Add(Codelist6TileFieldBuilder);
            PossibleInstances.Add(ReservedTextTileFieldBuilder);
            PossibleInstances.Add(ReservedDecimalTileFieldBuilder);
            PossibleInstances.Add(ReservedIntegerTileFieldBuilder);
            PossibleInstances.Add(NoteTileFieldBuilder);
            PossibleInstances.Add(CommitmentAmountTileFieldBuilder);
            PossibleInstances.Add(CommitmentNoteTileFieldBuilder);
            PossibleInstances.Add(CommitmentBudgetTileFieldBuilder);

            // These two come last in search order. Since lookup matches on Type, their position
            // changes results only if another registered builder reported the same Type.
            PossibleInstances.Add(StatisticTileFieldBuilder);
            PossibleInstances.Add(GenInfoTileFieldBuilder);
        }
    }
}
