/*
 * Immutable pairing of a monitoring hierarchy type with a name string, both set once in the
 * constructor.
 */
using Ixritec.ApplicationLayer.Monitorings.Hierarchies;

namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class MonitoringHierarchyTypeData
    {
        public MonitoringHierarchyTypeData(MonitoringHierarchyType type, string name)
        {
            Type = type;
            Name = name;
        }

        public MonitoringHierarchyType Type { get; }

        public string Name { get; }
    }
}
