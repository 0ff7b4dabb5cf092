/*
 * Lists the order attributes that a final order list can be filtered by.
 */
using System;

namespace Ixritec.ApplicationLayer.Documents.Orders.Filters.FinalOrder
{
    public enum FinalOrderFilterType
    {
        SalesTeam,
        Type,
        Status,
        CreatedBy,
        Wholesaler,
        Value
    }
}
