/*
 * Represents one notice as seen by a given customer and user. It is either loaded from the Notice
 * table together with that user's read flag, or created empty as a new record. The loading
 * constructor reads one row and defers the creator and sales team lookups through Lazy values
 * until first access. The new-notice constructor makes the current user the creator and leaves the
 * sales team empty. Writes go through a lazily created NoticeRepository: setting Read stores the
 * flag at once, while Save and Delete first check that the current user created the notice.
 */
using System;

using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Notices.Repository;
using Ixritec.BusinessLayer.Users;
using Ixritec.BusinessLayer.SalesTeams;

namespace Ixritec.BusinessLayer.Notices
{
    public class Notice
    {
        /// <summary>
        /// The left outer join keeps the notice when no read-status row exists for this customer
        /// and user, and coalesce turns that missing row into Read = 0. ValidFrom and ValidTill
        /// take the first ten characters of the stored value's text form and pass them to date(),
        /// so only the date part comes back.
        /// </summary>
        private const string NoticeStatement =
         @"
         select Notice.NTC_ID as NoticeInternalId,
                Notice.NTC_RealID as Id,
                Notice.NTC_Subject as Subject,
                Notice.NTC_Created as Created,    
                date(substr(cast(Notice.NTC_From as TEXT), 1, 10)) as ValidFrom, 
                date(substr(cast(Notice.NTC_Till as TEXT), 1, 10)) as ValidTill, 
                Notice.NTC_Body as Body,
                Notice.NTC_Creator as creatorInternalId,
                Notice.ST_Id as SalesTeamId,
                coalesce(NoticeReadStatus.NS_Read, 0) as Read
           from Notice
                left outer join NoticeReadStatus
                     on NoticeReadStatus.NTC_ID = Notice.NTC_ID
                    and NoticeReadStatus.CUS_ID = @customerId
                    and NoticeReadStatus.USR_ID = @userId  
          where Notice.NTC_ID = @noticeId";

        private readonly Lazy<NoticeRepository> _noticeRepository;
        private readonly Lazy<NoticeAttachmentCollection> _noticeAttachmentCollection;

        /// <summary>
        /// Loads a stored notice for the given customer and user and throws RecordNotFoundException
        /// when no row matches the id. The Lazy fields are set after the read, so
        /// FillFieldsFromDataReader must not use the repository or the attachments.
        /// </summary>
        internal Notice(int noticeInternalId, Customer customer, User user)
        {
            var database = DatabaseContext.Current.Database;

            Customer = customer;
            User = user;

            using (DbDataReaderRow dataReaderRow = database.ExecuteQueryTopOne(NoticeStatement,
                                                                                true,
                                                                                new DbIntParameter("noticeId", noticeInternalId),
                                                                                new DbIntParameter("customerId", Customer.CustomerInternalId),
                                                                                new DbIntParameter("userId", User.UserInternalId)))
            {
                if (dataReaderRow == null)
                {
                    throw new RecordNotFoundException();
                }

                FillFieldsFromDataReader(dataReaderRow);
            }

            _noticeAttachmentCollection = new Lazy<NoticeAttachmentCollection>(() => new NoticeAttachmentCollection(this));
            _noticeRepository = new Lazy<NoticeRepository>(() => new NoticeRepository());
        }

        /// <summary>
        /// Builds an unsaved notice: NoticeInternalId stays null, so IsNew is true, and the creator
        /// is the current user, so IsReadOnly is false and Save and Delete are allowed.
        /// </summary>
        internal Notice(Customer customer, User user)
        {
            Customer = customer;
            User = user;

            _creator = new Lazy<User>(() => user);
            _salesTeam = new Lazy<SalesTeam>(() => null);

            _noticeAttachmentCollection = new Lazy<NoticeAttachmentCollection>(() => new NoticeAttachmentCollection(this));
            _noticeRepository = new Lazy<NoticeRepository>(() => new NoticeRepository());
        }

        public int? NoticeInternalId { get; internal set; }

        public string Id { get; internal set; }

        [MandatoryField]
        public string Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }

        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        public DateTime Created { get; internal set; }

        public DateTime? ValidFrom => _validFrom;

        public DateTime? ValidTill
        {
            get { return _validTill; }
            set { _validTill = value; }
        }

        public User Creator => _creator.Value;

        [MandatoryField]
        public SalesTeam SalesTeam
        {
            get { return _salesTeam.Value; }
            // The value is wrapped in a new Lazy, so the getter returns it directly with no
            // database lookup.
            set { _salesTeam = new Lazy<SalesTeam>(() => value); }
        }

        public bool Read
        {
            get { return _read; }
            // A new notice has no id to attach a read status to, so the setter refuses it. For a
            // stored notice, the flag is written through the repository immediately, not on Save.
            set
            {
                if (IsNew)
                {
                    throw new InvalidOperationException();
                }

                _read = value;
                _noticeRepository.Value.Read(this);
            }
        }

        public NoticeAttachmentCollection Attachments => _noticeAttachmentCollection.Value;

        /// <summary>
        /// True when no creator is known (no creator id, or that user no longer exists) or when the
        /// creator is another user. Reading this property starts the creator lookup.
        /// </summary>
        public bool IsReadOnly => _creator.Value == null || _creator.Value.UserInternalId != User.UserInternalId;

        public Customer Customer { get; }

        public bool IsNew => NoticeInternalId == null;

        internal User User { get; }

        /// <summary>
        /// Checks run in this order: ownership, then mandatory fields through CheckFields, then the
        /// deleted flag. A notice removed by Delete therefore cannot be saved again.
        /// </summary>
        public void Save()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            var checkFields = new CheckFields();

            if (!checkFields.AreMandatoryFieldsFilled(this))
            {
                throw new InvalidOperationException("Mandatory field not filled !");
            }

            if (_deletedItem)
            {
                throw new InvalidOperationException("Notice is deleted !");
            }

            _noticeRepository.Value.Save(this);
        }

        /// <summary>
        /// A notice that was never saved is not sent to the repository. Only a stored notice is
        /// deleted and then flagged, so that later Save calls fail.
        /// </summary>
        public void Delete()
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException();
            }

            if (NoticeInternalId != null)
            {
                _noticeRepository.Value.Delete(this);
                _deletedItem = true;
            }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            // A null id column falls back to 0, so a loaded notice always has a non-null id and
            // IsNew is false.
            NoticeInternalId = dataReaderRow.GetIntValue("NoticeInternalId") ?? 0;
            Id = dataReaderRow.GetStringValue("Id", true);

            _subject = dataReaderRow.GetStringValue("Subject", true);
            _body = dataReaderRow.GetStringValue("Body", true);

            Created = dataReaderRow.GetDateTimeValue("Created") ?? DateTime.MinValue;

            _validFrom = dataReaderRow.GetDateTimeValue("ValidFrom");
            _validTill = dataReaderRow.GetDateTimeValue("ValidTill");

            // The id is captured now, but User.CheckIfExists runs only when Creator or IsReadOnly
            // is first read. A missing or vanished user yields null.
            int? creatorId = dataReaderRow.GetIntValue("creatorInternalId");
            _creator = new Lazy<User>(() =>
                (creatorId != null && User.CheckIfExists(creatorId.Value) ? new User(creatorId.Value) : null));

            // Value is safe here because the query's coalesce never returns a null Read.
            _read = dataReaderRow.GetBoolValue("Read").Value;

            int? salesTeamId = dataReaderRow.GetIntValue("SalesTeamId");
            _salesTeam = new Lazy<SalesTeam>(() => (salesTeamId != null ? new SalesTeam(salesTeamId.Value) : null));
        }

        private bool _deletedItem;

        private bool _read;

        private Lazy<User> _creator;

        private Lazy<SalesTeam> _salesTeam;

        private string _subject;
        private string _body;
        private DateTime? _validFrom;
        private DateTime? _validTill;
    }
}
