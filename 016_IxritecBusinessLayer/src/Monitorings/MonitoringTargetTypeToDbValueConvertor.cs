/*
 * Maps monitoring target types to the strings stored for them in the database, and back again.
 * Both directions read the same static table.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixritec.BusinessLayer.Monitorings
{
    internal class MonitoringTargetTypeToDbValueConvertor
    {
        /// <summary>
        /// Only four target types are mapped, with Facings stored as "FacingCount". GetDbIdentifier
        /// throws KeyNotFoundException for any other value.
        /// </summary>
        private static readonly Dictionary<MonitoringTargetType, string> Items = new Dictionary<MonitoringTargetType, string>
                                    {
                                        { MonitoringTargetType.ShareOfShelf, ShareOfShelf},
                                        { MonitoringTargetType.Distribution, Distribution},
                                        { MonitoringTargetType.OutOfStock, OutOfStock},
                                        { MonitoringTargetType.Facings, FacingCount},
                                    };

        private const string ShareOfShelf = @"ShareOfShelf";
        private const string Distribution = @"Distribution";
        private const string OutOfStock = @"OutOfStock";
        private const string FacingCount = @"FacingCount";

        internal string GetDbIdentifier(MonitoringTargetType monitoringTargetType)
        {
            return Items[monitoringTargetType];
        }

        internal MonitoringTargetType Convert(string type)
        {
            // The match ignores case, so "outofstock" yields OutOfStock. First throws
            // InvalidOperationException when no string matches, which includes null input.
            return Items.First(x => String.Compare(type, x.Value, StringComparison.OrdinalIgnoreCase) == 0).Key;
        }
    }
}
