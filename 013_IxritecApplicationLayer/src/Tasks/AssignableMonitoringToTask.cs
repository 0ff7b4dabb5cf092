namespace Ixritec.ApplicationLayer.Tasks
{
    using System;
    using Ixritec.BusinessLayer.Monitorings;

    /// <summary>
    /// Datový objekt pro opakovatelnou úlohu typu monitoring.
    /// </summary>
    public class AssignableMonitoringToTask : AssignableObjectToTask
    {
        /// <summary>
        /// Inicializuje novou instanci třídy <see cref="AssignableMonitoringToTask"/>.
        /// </summary>
        /// <param name="monitoringDefinition">Obsahuje instanci monitoringu <see cref="MonitoringDefinition"/>.</param>
        internal AssignableMonitoringToTask(MonitoringDefinition monitoringDefinition)
        {
            // monitoringDefinition must be non-null, because its Name and id are read directly.
            this.MonitoringDefinitionBl = monitoringDefinition;
            this.Name = monitoringDefinition.Name;
            this.Type = AssignableObjectToTaskType.Monitoring;
            // InternalId holds the monitoring definition id; it pairs with Type to identify the
            // object.
            this.InternalId = monitoringDefinition.MonitoringDefinitionInternalId;
        }

        /// <summary>
        /// Získá instanci monitoringu <see cref="MonitoringDefinition"/>.
        /// </summary>
        internal MonitoringDefinition MonitoringDefinitionBl { get; }
    }
}
