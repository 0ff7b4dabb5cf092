/*
 * Collects ORDER BY terms for a document query in call order, and the collection code reads them
 * back through GetSortings and GetDbParameters. Each add method appends one or two column
 * expressions with a direction, so terms from earlier calls take priority over later ones.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.SalesFolder
{
    public class SalesFolderDocumentSortingBuilder
    {
        private readonly List<Infrastructure.SortingDescription> _sortings;
        private readonly List<DbParameter> _dbParameters = new List<DbParameter>();

        public SalesFolderDocumentSortingBuilder()
        {
            _sortings = new List<Infrastructure.SortingDescription>();
        }

        public void AddSortingByDocumentName(Infrastructure.SortingDirection direction)
        {
            // Documents without a description are sorted by their file name instead.
            _sortings.Add(new Ixritec.BusinessLayer.Infrastructure.SortingDescription("coalesce(SalesFolderDocument.SFD_Description, SalesFolderDocument.SFD_FileName)", direction));
        }

        public void AddSortingByDocumentSize(Infrastructure.SortingDirection direction)
        {
            _sortings.Add(new Ixritec.BusinessLayer.Infrastructure.SortingDescription("SalesFolderDocument.SFD_Size", direction));
        }

        public void AddSortingByDocumentLastChange(Infrastructure.SortingDirection direction)
        {
            _sortings.Add(new Ixritec.BusinessLayer.Infrastructure.SortingDescription("SalesFolderDocument.SFD_FileUpdated", direction));
        }

        public void AddSortingByDocumentValidTill(Infrastructure.SortingDirection direction)
        {
            // Sorting on the IS NULL test first, always ascending, keeps documents with no
            // ValidTill date together after those that have one, where the database orders false
            // before true, whichever direction the date itself is sorted in.
            _sortings.Add(new Ixritec.BusinessLayer.Infrastructure.SortingDescription("SalesFolderDocument.SFD_ValidTill IS NULL", Infrastructure.SortingDirection.Ascending));
            _sortings.Add(new Infrastructure.SortingDescription("SalesFolderDocument.SFD_ValidTill", direction));
        }

        internal DbParameter[] GetDbParameters()
        {
            return _dbParameters.ToArray();
        }

        internal IEnumerable<Infrastructure.SortingDescription> GetSortings()
        {
            return _sortings;
        }
    }
}
