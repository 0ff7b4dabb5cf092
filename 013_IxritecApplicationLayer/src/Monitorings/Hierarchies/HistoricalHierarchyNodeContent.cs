/*
 * Holds the products and sub-nodes listed under one historical hierarchy node. Both are set only
 * within this assembly.
 */
using Ixritec.ApplicationLayer.Core.Presenters;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    public class HistoricalHierarchyNodeContent
    {
        public CollectionPresenter<HistoricalMonitoringProduct> Products { get; internal set; }
        public CollectionPresenter<IReadOnlyHierarchyNode> SubNodes { get; internal set; }
    }
}
