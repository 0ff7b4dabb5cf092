using JetBrains.Annotations;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Holds the sorting, display type, label filter type and search text of the document list.
    /// </summary>
    public class SalesFolderDocumentListDisplayData
    {
        /// <summary>
        /// Razeni zobrazenych zalozek.
        /// </summary>
        public SalesFolderDocumentSorting Sorting { get; [UsedImplicitly] internal set; }

        /// <summary>
        /// Zpusob zobrazeni zalozek.
        /// </summary>
        public SalesFolderDocumentListDisplayType DisplayType { get; [UsedImplicitly] internal set; }

        /// <summary>
        /// Zpusob filtrovani zalozek - bud dle stitku, nebo dle drazek a barev.
        /// </summary>
        public SalesFolderDocumentLabelFilterType LabelFilterType { get; [UsedImplicitly] internal set; }

        /// <summary>
        /// Textovy filtr.
        /// </summary>
        public string SearchTextFilter { get; [UsedImplicitly] internal set; }
    }
}
