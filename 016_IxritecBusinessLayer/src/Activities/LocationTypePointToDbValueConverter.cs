/*
 * Maps LocationTypePoint values to the strings stored in the database and back, in both directions
 * through one static table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Activities
{
    class LocationTypePointToDbValueConverter
    {
    private const string Home = "Home";
    private const string Depot = "Depot";
    private const string Customer = "Customer";

    private static readonly Dictionary<LocationTypePoint, string> Items = new Dictionary<LocationTypePoint, string>()
    {
        { LocationTypePoint.Home, Home },
        { LocationTypePoint.Depot ,Depot },
        { LocationTypePoint.Customer, Customer },
    };

        internal string Convert(LocationTypePoint locationTypePoint)
        {
            // The dictionary indexer throws KeyNotFoundException for a value without an entry.
            return Items[locationTypePoint];
        }

        internal LocationTypePoint Convert(string locationTypePoint)
        {
            // Matching ignores case, so "depot" gives Depot; a string with no match makes First
            // throw InvalidOperationException.
            return Items.First(x => string.Compare(locationTypePoint, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
