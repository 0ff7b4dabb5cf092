using JetBrains.Annotations;

namespace Ixritec.ApplicationLayer.SalesFolder.Data
{
    /// <summary>
    /// Carries the document that is queued and waiting for an update.
    /// </summary>
    public class DocumentWaitingForUpdateEventArgs
    {
        /// <summary>
        /// Inicializuje instanci tridy DocumentWaitingForUpdateEventArgs.
        /// </summary>
        /// <param name="document"></param>
        internal DocumentWaitingForUpdateEventArgs([NotNull] SalesFolderDocument document)
        {
            Document = document;
        }

        /// <summary>
        /// Informace o dokumentu.
        /// </summary>
        public SalesFolderDocument Document { get; private set; }
    }
}
