/*
 * Holds one dashboard entry: its type, display name, icon, identifier, time availability and visit
 * count. Value and IconPath can be set only within the assembly, so the manager can refresh counts
 * and icons after creation.
 */
namespace Ixritec.ApplicationLayer.Core.VisitModules
{
    public class Module
    {
        internal Module(ModuleType type, string name, string iconPath, string identifier, ModuleTimeAvailability availability, int value = 0)
        {
            Type = type;
            Name = name;
            UniqueIdentifier = identifier;
            Value = value;
            IconPath = iconPath;
            Availability = availability;
        }

        public ModuleType Type { get; }

        public string Name { get; }

        public string UniqueIdentifier { get; }

        public ModuleTimeAvailability Availability { get; }

        public string IconPath { get; internal set; }

        public int Value { get; internal set; }
    }
}
