/*
 * Sets the contract for every tile field builder: TileFieldBuilderFactory matches on Type, and
 * GetFieldAsync turns one order into one tile field.
 */
using System;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.Fields;

namespace Ixritec.ApplicationLayer.Documents.Orders.Configurations.OrderTile.FieldBuilders
{
    internal abstract class OrderTileFieldBuilderBase
    {
        public abstract OrderTileFieldBuilderType Type { get; }

        public abstract Task<OrderTileFieldBase> GetFieldAsync(String fieldIdParameter, IOrderCommonData order);
    }
}
