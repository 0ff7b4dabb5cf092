/*
 * Loads one label node from the tag view by its internal id in the constructor, and throws
 * RecordNotFoundException when no row comes back. After the fields are filled, the constructor
 * builds the parent the same way, so creating a node runs one query per ancestor up to the top.
 * Level is derived from the number of dots in IdPath.
 */
using System;
using System.Linq;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
namespace Ixritec.BusinessLayer.SalesFolder
{
    public class SalesFolderLabelNode
    {
         private const string SalesFolderLabelNodeStatement = @"
         select SalesFolderTag_withFullTagView.SFT_ID as SalesFolderLabelNodeInternalId,
                SalesFolderTag_withFullTagView.SFT_Tag as Name,
                SalesFolderTag_withFullTagView.SFT_IDPath as IdPath,
                SalesFolderTag_withFullTagView.SFT_FullTag as FullTag,
                SalesFolderTag_withFullTagView.SFT_ParentId as ParentId
           from SalesFolderTag_withFullTagView
          where SalesFolderTag_withFullTagView.SFT_ID = @SalesFolderLabelNodeId";

        /// <summary>
        /// Holds the parent the constructor has already built; the Lazy only returns it, or null
        /// for a node without a parent.
        /// </summary>
        private Lazy<SalesFolderLabelNode> _parent;

        internal SalesFolderLabelNode(int salesFolderLabelNodeInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database
                .ExecuteQueryTopOne(
                    SalesFolderLabelNodeStatement, true,
                    new Infrastructure.Database.DbWrappers.DbParameter[]
                        {
                            new DbIntParameter("SalesFolderLabelNodeId", salesFolderLabelNodeInternalId)
                        }))
            {
                if (dataReaderRow == null)
                {
                    throw new Infrastructure.RecordNotFoundException();
                }
                FillFieldsFromDataReader(dataReaderRow);
            }

            // Must come after FillFieldsFromDataReader, because ParentId is only known once the
            // row has been read.
            SalesFolderLabelNode parent = ParentId.HasValue ? new SalesFolderLabelNode(ParentId.Value) : null;
            _parent = new Lazy<SalesFolderLabelNode>(() => parent);

            // A path of "1.4.9" has two dots and gives level 2; a path without dots gives 0.
            Level = IdPath.ToCharArray().Count(x => x == '.');
        }

        public int SalesFolderLabelNodeInternalId { get; internal set; }
        public string Name { get; internal set; }
        public int Level { get; internal set; }
        public string Path { get; internal set; }
        public int? ParentId { get; private set; }
        public SalesFolderLabelNode Parent { get { return _parent.Value; } }
        public string IdPath { get; private set; }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id becomes 0 rather than failing.
            SalesFolderLabelNodeInternalId = dataReaderRow.GetIntValue("SalesFolderLabelNodeInternalId").GetValueOrDefault();
            Name = dataReaderRow.GetStringValue("Name", true);
            IdPath = dataReaderRow.GetStringValue("IdPath", true);
            // Path is filled from the FullTag column, not from IdPath.
            Path = dataReaderRow.GetStringValue("FullTag", true);
            ParentId = dataReaderRow.GetIntValue("ParentId");
        }
    }
}
