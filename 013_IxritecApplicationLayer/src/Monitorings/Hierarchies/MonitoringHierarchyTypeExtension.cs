/*
 * Maps the twelve codelist hierarchy types to the business layer's product codelist item ids, and
 * tells whether a hierarchy type is one of them. ToCodelistItemId throws for any type other than
 * Codelist1 to Codelist12, so checking IsCodelistType first avoids that exception.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    using System;
    using BlCodelists = Ixritec.BusinessLayer.Codelists;

    public static class MonitoringHierarchyTypeExtension
    {
        /// <summary>
        /// The mapping is by number: Codelist5 gives ProductCodelist5. These are the same ids
        /// HistoricalMonitoringProductCodelist switches on to pick its product filter.
        /// </summary>
        public static BlCodelists.CodelistItemId ToCodelistItemId(this MonitoringHierarchyType hierarchyType)
        {
            switch (hierarchyType)
            {
                case MonitoringHierarchyType.Codelist1:
                    return BlCodelists.CodelistItemId.ProductCodelist1;
                case MonitoringHierarchyType.Codelist2:
                    return BlCodelists.CodelistItemId.ProductCodelist2;
                case MonitoringHierarchyType.Codelist3:
                    return BlCodelists.CodelistItemId.ProductCodelist3;
                case MonitoringHierarchyType.Codelist4:
                    return BlCodelists.CodelistItemId.ProductCodelist4;
                case MonitoringHierarchyType.Codelist5:
                    return BlCodelists.CodelistItemId.ProductCodelist5;
                case MonitoringHierarchyType.Codelist6:
                    return BlCodelists.CodelistItemId.ProductCodelist6;
                case MonitoringHierarchyType.Codelist7:
                    return BlCodelists.CodelistItemId.ProductCodelist7;
                case MonitoringHierarchyType.Codelist8:
                    return BlCodelists.CodelistItemId.ProductCodelist8;
                case MonitoringHierarchyType.Codelist9:
                    return BlCodelists.CodelistItemId.ProductCodelist9;
                case MonitoringHierarchyType.Codelist10:
                    return BlCodelists.CodelistItemId.ProductCodelist10;
                case MonitoringHierarchyType.Codelist11:
                    return BlCodelists.CodelistItemId.ProductCodelist11;
                case MonitoringHierarchyType.Codelist12:
                    return BlCodelists.CodelistItemId.ProductCodelist12;
                // Any value not listed above throws InvalidOperationException with no message.
                default:
                    throw new System.InvalidOperationException();
            }
        }

        /// <summary>
        /// Returns true for exactly the twelve values ToCodelistItemId maps and false for every
        /// other value, so a true result means the mapping will not throw.
        /// </summary>
        public static bool IsCodelistType(this MonitoringHierarchyType hierarchyType)
        {
            // Starts false, so any value the switch does not list, including values later added to
            // the enum, is reported as not a codelist type.
            bool result = false;

            switch (hierarchyType)
            {
                case MonitoringHierarchyType.Codelist1:
                case MonitoringHierarchyType.Codelist2:
                case MonitoringHierarchyType.Codelist3:
                case MonitoringHierarchyType.Codelist4:
                case MonitoringHierarchyType.Codelist5:
                case MonitoringHierarchyType.Codelist6:
                case MonitoringHierarchyType.Codelist7:
                case MonitoringHierarchyType.Codelist8:
                case MonitoringHierarchyType.Codelist9:
                case MonitoringHierarchyType.Codelist10:
                case MonitoringHierarchyType.Codelist11:
                case MonitoringHierarchyType.Codelist12:
                    result = true;
                    break;
            }

            return result;
        }
    }
}
