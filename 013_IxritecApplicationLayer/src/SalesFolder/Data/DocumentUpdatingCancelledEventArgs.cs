using JetBrains.Annotations;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Carries the document whose update was cancelled.
    /// </summary>
    public class DocumentUpdatingCancelledEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy DocumentUpdatingCancelledEventArgs.
        /// </summary>
        /// <param name="document"></param>
        internal DocumentUpdatingCancelledEventArgs([NotNull] SalesFolderDocument document)
        {
            Document = document;
        }

        /// <summary>
        /// Informace o dokumentu.
        /// </summary>
        public SalesFolderDocument Document { get; private set; }
    }
}
