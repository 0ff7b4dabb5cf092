namespace Ixritec.BusinessLayer.Attachments
{
    using System.Collections.Generic;
    using System.Linq;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Attachments;
    using Ixritec.BusinessLayer.Codelists;
    using Ixritec.BusinessLayer.Customers;
    using Ixritec.BusinessLayer.Infrastructure;
    using Ixritec.BusinessLayer.Infrastructure.Database;
    using Ixritec.BusinessLayer.Infrastructure.Database.AdditionalObjects.Tables;
    using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
    using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;
    using Ixritec.BusinessLayer.Products;
    using Ixritec.BusinessLayer.Tasks;
    using Ixritec.BusinessLayer.Users;

    /// <summary>
    /// Wraps a collection in the <see cref="Attachment"/> objects list form.
    /// </summary>
    public class AttachmentCollection : BusinessObjectCollection<int, Attachment>
    {
        /// <summary>
        /// The where condition statement used in constructor with the reference table only.
        /// </summary>
        private const string RefTabConditionStatement =
        @"
            AND DocLib.DL_RefTab = @refTab";

        /// <summary>
        /// The where condition statement used in constructor with reference identifiers.
        /// </summary>
        private const string BasicConditionStatement =
        @"
            AND DocLib.DL_RefTab = @refTab 
            AND DocLib.DL_RefID = @refId1 
            AND (DocLib.DL_RefID2 = @refId2 
                OR (DocLib.DL_RefID2 is null 
                    AND @refId2 is null))";

        /// <summary>
        /// The where condition statement.
        /// </summary>
        private const string ConditionStatementWithSalesTeamControlIncluded =
        @"
            AND DocLib.DL_RefTab = @refTab 
            AND DocLib.DL_RefID = @refId1 
            AND (DocLib.DL_RefID2 = @refId2 
                OR (DocLib.DL_RefID2 is null 
                    AND @refId2 is null))
            AND DocLib.DL_ID in (select DL_ID from DocLibST where ST_ID = @salesTeamInternalId)";

        /// <summary>
        /// The SQL statement used to set empty collection.
        /// </summary>
        private const string SetEmptyStatement =
        @"
            AND 1 = 2 ";

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentCollection"/> class.
        /// </summary>
        /// <param name="refTab">
        /// The reference table used to filter collection.
        /// </param>
        internal AttachmentCollection(AttachmentReference refTab)
            : base(
                 "DocLib.DL_ID",
                 "DocLib",
                 RefTabConditionStatement,
                 new DbIntParameter("refTab", (int)refTab))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentCollection"/> class.
        /// </summary>
        /// <param name="refTab">
        /// The reference table user to filter collection.
        /// </param>
        /// <param name="refId1">
        /// The first item reference identifier.
        /// </param>
        /// <param name="refId2">
        /// The second item reference identifier.
        /// </param>
        internal AttachmentCollection(AttachmentReference refTab, int refId1, int? refId2 = null)
            : base(
                 "DocLib.DL_ID",
                 "DocLib",
                 BasicConditionStatement,
                 new DbIntParameter("refTab", (int)refTab),
                 new DbIntParameter("refId1", refId1),
                 new DbIntParameter("refId2", refId2))
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AttachmentCollection"/> class.
        /// </summary>
        /// <param name="refTab">
        /// The reference table used to filter collection.
        /// </param>
        /// <param name="refId1">
        /// The first item reference identifier.
        /// </param>
        /// <param name="refId2">
        /// The second item reference identifier.
        /// </param>
        /// <param name="salesTeamInternalId">
        /// The sales team internal identifier.
        /// </param>
        internal AttachmentCollection(AttachmentReference refTab, int refId1, int? refId2, int salesTeamInternalId)
            : base(
                 "DocLib.DL_ID",
                 "DocLib",
                 ConditionStatementWithSalesTeamControlIncluded,
                 new DbIntParameter("refTab", (int)refTab),
                 new DbIntParameter("refId1", refId1),
                 new DbIntParameter("refId2", refId2),
                 new DbIntParameter("salesTeamInternalId", salesTeamInternalId))
            {
            }

        /// <summary>
        /// Gets an item in the collection.
        /// </summary>
        /// <param name="attachmentInternalId">
        /// The attachment internal primary key.
        /// </param>
        /// <returns>
        /// Attachment object.
        /// </returns>
        public Attachment GetAttachment(int attachmentInternalId)
        {
            // Lookup goes through the base collection by primary key; loading an item not yet
            // cached ends in Load, which throws RecordNotFoundException for an unknown id.
            return this.GetObjectByInternalId(attachmentInternalId);
        }

        /// <summary>
        /// Gets an item at specific position.
        /// </summary>
        /// <param name="index">
        /// The position index.
        /// </param>
        /// <returns>
        /// Attachment object.
        /// </returns>
        public Attachment GetAttachmentAtIndex(int index)
        {
            // Index positions follow the order in which the base collection loaded the keys.
            return this.GetObjectAtIndex(index);
        }

        /// <summary>
        /// Loads filtered collection data.
        /// </summary>
        /// <param name="filterBuilder">The filter builder.</param>
        /// <returns>Loaded items primary keys.</returns>
        public new IEnumerable<int> LoadItems(AttachmentCollcetionFilterBuilder filterBuilder)
        {
            // Hides the base method with new so that only an attachment filter builder is
            // accepted; the base implementation does the actual loading.
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Sets an empty collection. 
        /// </summary>
        internal void SetEmptyCollcetion()
        {
            // Adds a condition that is always false (1 = 2), so later loads return no rows
            // whatever other filters apply. The base collection adds it as a default condition
            // beside the constructor's where clause, so this cannot be undone by the caller.
            this.AddDefaultCondition(SetEmptyStatement);
        }

        /// <summary>
        /// Loads an item into collection.
        /// </summary>
        /// <param name="attachmentInternalId">The item internal primary key.</param>
        /// <returns>A loaded object.</returns>
        protected override Attachment Load(int attachmentInternalId)
        {
            // Each item is read with its own query by primary key, so loading n items costs n
            // extra round trips after the key query.
            return new Attachment(attachmentInternalId);
        }
    }
}
