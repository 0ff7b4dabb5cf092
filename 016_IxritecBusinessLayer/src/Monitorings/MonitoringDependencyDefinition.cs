/*
 * Two dependency modes: same as the source, or its opposite.
 */
namespace Ixritec.BusinessLayer.Monitorings
{
    public enum MonitoringDependencyDefinition
    {
        SameAsSource,
        OppositeOfSource
    }
}
