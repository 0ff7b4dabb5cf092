/*
 * Presents one business-layer folder label as a navigable tree node with a lazily computed file
 * count. Parents and children are built as new wrappers, looked up from a flat collection of all
 * business-layer label nodes shared by every node made from this one. Each new node receives a
 * document collection from the supplied factory. All lookups and loads run through
 * CustomTaskScheduler.Schedule and are awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ixritec.ApplicationLayer.Core.AyncSupport;
using Ixritec.ApplicationLayer.Core.Presenters;
using Ixritec.BusinessLayer.SalesFolder;

namespace Ixritec.ApplicationLayer.SalesFolder
{
    public class SalesFolderLabelNode
    {
        #region Private fields
        private readonly Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode _blLabelNode;
        private readonly SalesFolderDocumentCollection _salesFolderDocumentCollection;
        private readonly IEnumerable<Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode> _salesFolderLabelNodeCollection;
        /// <summary>
        /// Factory called once for every parent or child node created, to give that node its
        /// document collection.
        /// </summary>
        private Func<SalesFolderDocumentCollection> _getAllUserSalesFolderDocuments;
        /// <summary>
        /// Cached file count; null until GetFilesCountAsync first runs.
        /// </summary>
        private int? _filesCount;
        #endregion

        #region Ctors
        internal SalesFolderLabelNode(Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode blLabelNode, SalesFolderDocumentCollection salesFolderDocumentCollection, IEnumerable<Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode> salesFolderLabelNodeCollection, Func<SalesFolderDocumentCollection> getAllUserSalesFolderDocuments)
        {
            _blLabelNode = blLabelNode;
            _salesFolderDocumentCollection = salesFolderDocumentCollection;
            _salesFolderLabelNodeCollection = salesFolderLabelNodeCollection;
            _getAllUserSalesFolderDocuments = getAllUserSalesFolderDocuments;

            // Turns a dot-separated id path into integers; for example ".1.4.9" gives [1, 4, 9].
            // Empty segments are dropped, and a segment that is not an integer makes the
            // constructor throw.
            HierarchyPath = _blLabelNode.IdPath.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the level of the folder label as provided by the business layer.
        /// </summary>
        public int Level { get { return _blLabelNode.Level; } }

        /// <summary>
        /// Gets the name of the folder label.
        /// </summary>
        public string Name { get { return _blLabelNode.Name; } }

        /// <summary>
        /// Gets the label path, separated by forward slashes.
        /// </summary>
        public string LabelPath
        {
            // Strips leading slashes, then pads separators; for example "/Sales/Brochures" becomes
            // "Sales / Brochures".
            get { return _blLabelNode.Path.TrimStart((new[] { '/' })).Replace("/", " / "); }
        }

        public int InternalId
        {
            get
            {
                return this.BlLabelNode.SalesFolderLabelNodeInternalId;
            }
        }
        #endregion

        public List<int> HierarchyPath { get; private set; }
        
        internal Ixritec.BusinessLayer.SalesFolder.SalesFolderLabelNode BlLabelNode
        {
            get { return _blLabelNode; }
        }

        #region Public methods
        public async Task<SalesFolderLabelNode> GetParentAsync()
        {
            SalesFolderLabelNode parentNode = null;

            await CustomTaskScheduler.Schedule(() =>
            {
                // A root label has no Parent, so the method returns null for it.
                if (_blLabelNode.Parent != null)
                {
                    var blSalesFolderDocumentCollection = _getAllUserSalesFolderDocuments();
                    parentNode = new SalesFolderLabelNode(_blLabelNode.Parent, blSalesFolderDocumentCollection, _salesFolderLabelNodeCollection, _getAllUserSalesFolderDocuments);
                }
            });

            return parentNode;
        }

        public async Task<CollectionPresenter<SalesFolderLabelNode>> GetChildrenAsync()
        {
            var children = new List<SalesFolderLabelNode>();

            await CustomTaskScheduler.Schedule(() =>
            {
                // Children are found by scanning the whole flat collection for nodes one level
                // deeper whose ParentId matches. Every call builds new wrappers, and nothing is
                // cached.
                foreach (var childSalesFolderLabelNode in _salesFolderLabelNodeCollection.Where(x => x.Level == this.Level + 1 && x.ParentId == this.BlLabelNode.SalesFolderLabelNodeInternalId))
                {
                    var blSalesFolderDocumentCollection = _getAllUserSalesFolderDocuments();
                    var foldernode = new SalesFolderLabelNode(childSalesFolderLabelNode, blSalesFolderDocumentCollection, _salesFolderLabelNodeCollection, _getAllUserSalesFolderDocuments);
                    children.Add(foldernode);
                }
            });

            return new CollectionPresenter<SalesFolderLabelNode>(children);
        }

        public async Task<int> GetFilesCountAsync()
        {
            // After the first load the count is cached, so later changes to the label's documents
            // are not reflected.
            if (!_filesCount.HasValue)
            {
                var filterBuilder = new SalesFolderDocumentCollectionFilterBuilder();
                filterBuilder.FilterSalesFolderDocumentsWithLabelNode(_blLabelNode);

                await CustomTaskScheduler.Schedule(() =>
                {
                    // Loads this label's documents into the collection given to the constructor,
                    // changing that collection's contents, then reads its Count.
                    _salesFolderDocumentCollection.LoadItems(filterBuilder);
                    _filesCount = _salesFolderDocumentCollection.Count;
                });
            }

            return _filesCount.Value;
        }
        #endregion
    }
}
