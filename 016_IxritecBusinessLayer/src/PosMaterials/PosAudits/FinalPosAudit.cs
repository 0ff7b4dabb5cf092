/*
 * Loads one finished POS audit header row from the POSAudit table by id, exposes its stored
 * values, and defers loading its user, activity, customer and audit items until each is first
 * read. FinalPosAuditCollection lists one customer's audit ids, newest first, and builds each
 * FinalPosAudit on demand through Load. FinalPosAuditCollectionFilterBuilder narrows that list by
 * activity or by user. Printing first saves the audit through the printing repository, then passes
 * only the audit id to the print engine.
 */
using System;
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Printing;
using Ixritec.BusinessLayer.PosMaterials.PosAudits.Repository;
using Ixritec.BusinessLayer.PrintTemplates;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.PosMaterials.PosAudits
{
    public class FinalPosAudit : IPosAudit
    {
        /// <summary>
        /// The aliases here are the names FillFieldsFromDataReader reads, so a column alias and its
        /// reader call must be changed together.
        /// </summary>
        private const string SqlStatement = @"
         select POSAudit.PA_ID as PosDetailInternalId,
                POSAudit.PA_Placed as Created,
                POSAudit.PA_TReserved as TReserved,
                POSAudit.PA_LReserved as LReserved,
                POSAudit.PA_NReserved as NReserved,
                POSAudit.APP_ID as ActivityId,
                POSAudit.USR_ID as UserId,
                POSAudit.CUS_ID as CustomerId
         from POSAudit
         where pa_id = @pa_id";

        /// <summary>
        /// The query runs immediately, so constructing an audit costs one database round trip. It
        /// fails with RecordNotFoundException when no row has the given id.
        /// </summary>
        internal FinalPosAudit(int posDetailInternalId)
        {
            using (DbDataReaderRow dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(SqlStatement, true, new DbIntParameter("pa_id", posDetailInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);
            }

            // The item collection is created lazily and receives this instance, so it is built
            // only after PosDetailInternalId has been filled above. Building it earlier would bind
            // the item query to an unset id.
            _posAuditItemCollection = new Lazy<ReadOnlyPosAuditItemCollection>(() => new ReadOnlyPosAuditItemCollection(this));
            _posAuditPrintingRepository = new Lazy<PosAuditPrintingRepository>(() => new PosAuditPrintingRepository());
        }

        /// <summary>
        /// These three fields are assigned in FillFieldsFromDataReader, not in the constructor,
        /// which is why they cannot be readonly.
        /// </summary>
        private Lazy<Ixritec.BusinessLayer.Customers.Customer> _customer;
        private Lazy<Ixritec.BusinessLayer.Activities.CustomerActivity> _activity;
        private Lazy<Ixritec.BusinessLayer.Users.User> _user;

        /// <summary>
        /// A null id column is stored as 0, so after loading this value is never null. Created
        /// falls back to DateTime.MinValue through GetValueOrDefault.
        /// </summary>
        public int? PosDetailInternalId { get; internal set; }
        public DateTime Created { get; internal set; }
        public string TextField { get; internal set; }
        public int? IntegerField { get; internal set; }
        public decimal? DecimalField { get; internal set; }
        /// <summary>
        /// The first read of User, Activity or Customer runs that entity's constructor and caches
        /// the result. Each returns null when its id column was null.
        /// </summary>
        public User User => _user.Value;
        public CustomerActivity Activity => _activity.Value;
        public Customer Customer => _customer.Value;
        public bool IsReadOnly => true;
        public ReadOnlyPosAuditItemCollection PosAuditItems => _posAuditItemCollection.Value;
        private readonly Lazy<ReadOnlyPosAuditItemCollection> _posAuditItemCollection;

        private readonly Lazy<PosAuditPrintingRepository> _posAuditPrintingRepository;

        public PrintFile Print(PosAuditPrintTemplate printTemplate, PrintEngineExportType printEngineExportType)
        {
            // Save runs before the print engine, and reading Activity here loads it if it is not
            // loaded yet. If Save throws, nothing is printed.
            _posAuditPrintingRepository.Value.Save(this, Activity);

            // The engine receives only the POSAuditID parameter. The PrintFile also carries the
            // template, the export type and Customer, which is null for an audit without a
            // customer id.
            return new PrintFile(
                BusinessLayerStateInternal.Instance.PrintEngine.Print(
                    printTemplate,
                    printEngineExportType,
                    new PrintEngineParameter("POSAuditID", PosDetailInternalId)),
                printTemplate,
                printEngineExportType,
                Customer);
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            PosDetailInternalId = dataReaderRow.GetIntValue("PosDetailInternalId") ?? 0;
            Created = dataReaderRow.GetDateTimeValue("Created").GetValueOrDefault();
            TextField = dataReaderRow.GetStringValue("TReserved", true);
            IntegerField = dataReaderRow.GetIntValue("LReserved");
            DecimalField = dataReaderRow.GetDecimalValue("NReserved");

            // Each id is copied into a local, so every lambda captures only that value and not the
            // row reader, which is disposed when the constructor's using block ends.
            int? activityId = dataReaderRow.GetIntValue("ActivityId");
            _activity = new Lazy<Ixritec.BusinessLayer.Activities.CustomerActivity>(() =>
            {
                if (!activityId.HasValue)
                    return null;

                return new Ixritec.BusinessLayer.Activities.CustomerActivity(activityId.Value);
            });

            int? customerId = dataReaderRow.GetIntValue("CustomerId");
            _customer = new Lazy<Ixritec.BusinessLayer.Customers.Customer>(() =>
            {
                if (!customerId.HasValue)
                    return null;

                return new Ixritec.BusinessLayer.Customers.Customer(customerId.Value);
            });

            int? userId = dataReaderRow.GetIntValue("UserId");
            _user = new Lazy<Ixritec.BusinessLayer.Users.User>(() =>
            {
                if (!userId.HasValue)
                    return null;

                return new Ixritec.BusinessLayer.Users.User(userId.Value);
            });
        }
    }

    public class FinalPosAuditCollection : BusinessObjectCollection<int, FinalPosAudit>
    {
        /// <summary>
        /// A null customer fails here, because its CustomerInternalId is read to build the
        /// parameter.
        /// </summary>
        internal FinalPosAuditCollection(Customer customer)
            : base(
                "POSAudit.PA_ID as PosAuditId",
                "PosAudit",
                @" AND
         POSAudit.Cus_id = @cusId",
                new DbIntParameter("cusId", customer.CustomerInternalId))
        {
            // Orders by the placed time converted to local time, newest first.
            SetItemsOrder(new SortingDescription("datetime(POSAudit.PA_Placed,'localtime')", SortingDirection.Descending));
        }

        private const string OnlyCustomerStatement = @" AND
         POSAudit.Cus_id = @cusId";
        
        /// <summary>
        /// Get FinalPosAudit on specified collection index.
        /// </summary>
        /// <param name="index">Collection index</param>
        /// <returns>FinalPosAudit</returns>
        public FinalPosAudit GetPosAudit(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Get FinalPosAudit by internal id.
        /// </summary>
        /// <param name="posAuditByInternalId">FinalPosAudit internal id</param>
        /// <returns>FinalPosAudit</returns>
        public FinalPosAudit GetPosAuditByInternalId(int posAuditByInternalId)
        {
            return GetObjectByInternalId(posAuditByInternalId);
        }

        /// <summary>
        /// Load FinalPosAudit based on filter.
        /// </summary>
        /// <param name="filterBuilder">Filter</param>
        /// <returns>IEnumerable of FinalPosAudit primary keys</returns>
        public new IEnumerable<int> LoadItems(FinalPosAuditCollectionFilterBuilder filterBuilder)
        {
            // Hides the base overload so that only this collection's filter builder, whose
            // conditions name POSAudit columns, can be passed.
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Create FinalPosAudit instance from primary key.
        /// </summary>
        /// <param name="primaryKey">FinalPosAudit primary key</param>
        /// <returns>FinalPosAudit instance</returns>
        protected override FinalPosAudit Load(int primaryKey)
        {
            // Each key costs one header query, because FinalPosAudit reads its row in its
            // constructor. A key with no row raises RecordNotFoundException.
            return new FinalPosAudit(primaryKey);
        }
    }

    public class FinalPosAuditCollectionFilterBuilder : BusinessObjectCollectionFilterBuilder
    {
        /// <summary>
        /// Filter FinalPosAudit on specified CustomerActivity.
        /// </summary>
        /// <param name="activity">CustomerActivity</param>
        public void FilterPosAuditsCreatedOnActivity(CustomerActivity activity)
        {
            // Adds another AND clause after the collection's customer condition. A null activity
            // throws before any filter is added.
            AddFilter(new Filter(OnlyActivityStatement, new DbIntParameter("activityId", activity.GetActivityInternalId())));
        }

        /// <summary>
        /// Filter FinalPosAudit on specified User.
        /// </summary>
        /// <param name="user">User</param>
        public void FilterPosAuditsCreatedByUser(User user)
        {
            AddFilter(new Filter(OnlyUserStatement, new DbIntParameter("userId", user.UserInternalId)));
        }

        /// <summary>
        /// Both fragments start with "and" so they can follow the collection's own condition. Their
        /// parameter names must match the DbIntParameter names used above.
        /// </summary>
        private const string OnlyActivityStatement = @"
         and POSAudit.APP_ID = @activityId";
        private const string OnlyUserStatement = @"
         and POSAudit.USR_ID = @userId";
    }
}
