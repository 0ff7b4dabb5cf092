/*
 * Holds what a hierarchy node shows: its products and its sub-nodes, each set only within this
 * assembly.
 */
using Ixritec.ApplicationLayer.Codelists;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.ApplicationLayer.Products;

namespace Ixritec.ApplicationLayer.Monitorings.Hierarchies
{
    public class EditableHierarchyNodeContent
    {
        public CollectionPresenter<EditableMonitoringProduct> Products { get; internal set; }

        public CollectionPresenter<IEditableHierarchyNode> SubNodes { get; internal set; }
    }
}
