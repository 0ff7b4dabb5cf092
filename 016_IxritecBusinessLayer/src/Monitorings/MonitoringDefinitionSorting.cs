namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Descending precedes Ascending for each key, and values run 0 to 3.
    /// </summary>
    public enum MonitoringDefinitionSorting
    {
        MonitoringDefinitionNameDescending,
        MonitoringDefinitionNameAscending,
        MonitoringDefinitionMandatoryForActivityDescending,
        MonitoringDefinitionMandatoryForActivityAscending
    }
}
