namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Descending precedes Ascending for each key, and values run 0 to 4.
    /// </summary>
    public enum MonitoringDefinitionSorting
    {
        MonitoringDefinitionNameDescending,
        MonitoringDefinitionNameAscending,
        MonitoringDefinitionMandatoryForActivityDescending,
        MonitoringDefinitionMandatoryForActivityAscending,
        MonitoringDefinitionSequence
    }
}
