/*
 * Lists stored monitoring answers as a collection keyed by MonitoringAns.MTA_ID. Each constructor
 * passes the base class a fixed source fragment, optional filter fragments with their parameters,
 * and a newest-first sort on MTA_DateTime. Items are created by Load, which builds a
 * HistoricalMonitoringAnswer from its key, so each item runs its own row query. The
 * customer-scoped constructors also keep only answers whose appointment is closed or that have no
 * appointment.
 */
using System.Collections.Generic;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Users;


namespace Ixritec.BusinessLayer.Monitorings
{
    /// <summary>
    /// Represents a monitoring Answer collection
    /// </summary>
    public class HistoricalMonitoringAnswerCollection : BusinessObjectCollection<int, HistoricalMonitoringAnswer>
    {
        /// <summary>
        /// The left join keeps answers whose definition row is missing.
        /// </summary>
        private const string DataSourceStatement = @"
         MonitoringAns
            left outer join MonitoringDef 
              on MonitoringDef.MTD_ID = MonitoringAns.MTD_ID";

        /// <summary>
        /// Filter fragments start with AND so they can be concatenated; the order of concatenation
        /// does not change the result.
        /// </summary>
        private const string OnlyCustomerStatement = @" AND
         MonitoringAns.CUS_ID = @cusId";

        private const string OnlyUserStatement = @"
         and MonitoringAns.USR_ID = @userId";

        /// <summary>
        /// Keeps answers with no APP_ID, and answers whose APP_ID belongs to an appointment with
        /// the closed status. Answers on appointments that are still open are left out.
        /// </summary>
        private const string OnlyNotEditableAnswersStatement = @"
         and (MonitoringAns.APP_ID in (select Appointment.APP_ID
                                        from Appointment
                                       where Appointment.APP_Status = @statusClosed)
              or MonitoringAns.APP_ID is null)";

        private const string OnlyDefinitionStatement = @"
         and MonitoringAns.MTD_ID = @mtdId";

        /// <summary>
        /// Passed to every answer built by Load. It is null for the parameterless and user
        /// constructors, so those answers build their Customer from the row's CUS_ID.
        /// </summary>
        private readonly Customer _monintoringCustomer;

        /// <summary>
        /// Constructor Method
        /// Undefined Customer, any Definition and any user
        /// </summary>
        public HistoricalMonitoringAnswerCollection()
            : base("MonitoringAns.MTA_ID", DataSourceStatement)
        {
            _monintoringCustomer = null;
            // SQLite's datetime(..., 'localtime') converts the stored time to local time before
            // sorting, and the newest answers come first.
            SetItemsOrder(new SortingDescription("datetime(MTA_DateTime,'localtime')",
                SortingDirection.Descending));
        }

        /// <summary>
        /// Constructor Method
        /// Defined Customer, any Definition and any user
        /// </summary>
        internal HistoricalMonitoringAnswerCollection(Customer customer)
            : base("MonitoringAns.MTA_ID", DataSourceStatement,
                   OnlyCustomerStatement + OnlyNotEditableAnswersStatement,
                   new DbIntParameter("cusId", customer.CustomerInternalId),
                   new DbIntParameter("statusClosed", (int)ActivityStatus.Closed))

        {
            // Answers loaded through this collection reuse this customer object instead of
            // building one each.
            _monintoringCustomer = customer;

            SetItemsOrder(new SortingDescription("datetime(MTA_DateTime,'localtime')",
               SortingDirection.Descending));
        }

        /// <summary>
        /// Constructor Method
        /// defined Customer, Definition and any user
        /// </summary>
        internal HistoricalMonitoringAnswerCollection(Customer customer, MonitoringDefinition definition)
            : base("MonitoringAns.MTA_ID", DataSourceStatement,
                   OnlyCustomerStatement + OnlyNotEditableAnswersStatement + OnlyDefinitionStatement,
                   new DbIntParameter("cusId", customer.CustomerInternalId),
                   new DbIntParameter("mtdId", definition.MonitoringDefinitionInternalId),
                   new DbIntParameter("statusClosed", (int)ActivityStatus.Closed))
        {
            _monintoringCustomer = customer;
            SetItemsOrder(new SortingDescription("datetime(MTA_DateTime,'localtime')",
                SortingDirection.Descending));
        }


        /// <summary>
        /// Constructor Method
        /// Undefined Customer, any Definition and defined user
        /// </summary>
        /// <param name="user">User who has replied the monitoring</param>
        internal HistoricalMonitoringAnswerCollection(User user)
            : base("MonitoringAns.MTA_ID", DataSourceStatement,
                   OnlyUserStatement,
                   new DbIntParameter("userId", user.UserInternalId))
        {
            // Not restricted to closed appointments, so the answers may include ones whose
            // appointment is still open.
            _monintoringCustomer = null;
            SetItemsOrder(new SortingDescription("datetime(MTA_DateTime,'localtime')",
               SortingDirection.Descending));
        }

        /// <summary>
        /// GetMonitoringAnswer
        /// </summary>
        /// <returns></returns>
        public HistoricalMonitoringAnswer GetMonitoringAnswer(int monitoringAnswerInternalId)
        {
            // Looks the answer up by its MTA_ID key through the base collection.
            return GetObjectByInternalId(monitoringAnswerInternalId);
        }

        /// <summary>
        /// GetMonitoringAnswer
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public HistoricalMonitoringAnswer GetMonitoringAnswerAtIndex(int index)
        {
            // Uses the position in the sorted order, where index 0 is the newest answer.
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// LoadItems
        /// </summary>
        public new IEnumerable<int> LoadItems(HistoricalMonitoringAnswerCollectionFilterBuilder filterBuilder)
        {
            // Forwards to the base LoadItems with the typed filter builder and returns the
            // matching keys.
            return base.LoadItems(filterBuilder);
        }

        /// <summary>
        /// Load
        /// </summary>
        protected override HistoricalMonitoringAnswer Load(int primaryKey)
        {
            // Each call runs the answer's row query and throws RecordNotFoundException if the key
            // has no row.
            return new HistoricalMonitoringAnswer(_monintoringCustomer, primaryKey);
        }
    }
}
