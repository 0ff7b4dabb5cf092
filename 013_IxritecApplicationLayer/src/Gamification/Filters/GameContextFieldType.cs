namespace Ixritec.ApplicationLayer.Gamification.Filters
{
// The arrangement of the items is meaningful for building a list of preinstalled filter definitions and therefore must correspond with the similar enumeration in App when defining the preinstalled filter definitions in server-side SQL

    internal enum GameContextFieldType
    {
        /// <summary>
        /// Numbering starts at 1, so the value 0 is not a valid member. The values must match the
        /// server-side preinstalled filter definitions.
        /// </summary>
        Customer = 1,
        Appointment,
        MonitoringDefinition,
        Task,
        SalesTeam,
        DocumentType,
		FormDefinition
    }
}
