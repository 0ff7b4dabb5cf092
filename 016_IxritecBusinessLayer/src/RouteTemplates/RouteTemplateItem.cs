/*
 * Holds one stop of a route template: a day, a sequence number within that day, an optional start
 * time and duration, an optional activity type and a customer. An item is either read from its
 * RouteTemplateItem row by template id and item id, or created in memory for a customer with no id
 * until the template is saved. Time and duration are stored as whole minutes and turned back into
 * DateTime and TimeSpan values when read. The activity type and customer are resolved lazily from
 * their ids.
 */
using System;
using Ixritec.BusinessLayer.Codelists;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.RouteTemplates
{
    /// <summary>
    /// Polozka sablony mapovania trasy
    /// </summary>
    public class RouteTemplateItem
    {
        /// <summary>
        /// Matches on both keys because RTI_ID values repeat across templates and are unique only
        /// within one.
        /// </summary>
        private const string RouteTemplateItemStatement = @"
         select RouteTemplateItem.RT_ID as RouteTemplateInternalId,
                RouteTemplateItem.RTI_ID as RouteTemplateItemInternalId,
                RouteTemplateItem.RTI_Day as Day,
                RouteTemplateItem.RTI_SeqNo as SeqNo,
                RouteTemplateItem.RTI_Time as Time,
                RouteTemplateItem.RTI_Duration as Duration,
                RouteTemplateItem.RTI_AppType as AppType,
                RouteTemplateItem.CUS_ID as CustomerId
           from RouteTemplateItem
          where RouteTemplateItem.RT_ID = @routeTemplateId
            and RouteTemplateItem.RTI_ID = @routeTemplateItemId";

        /// <summary>
        /// Static, so the activity type list is built once and shared by every item.
        /// </summary>
        private static readonly Lazy<CodelistItemCollection> _typeCollection = new Lazy<CodelistItemCollection>(() => new CodelistItemCollection(CodelistItemId.ActivityType));
        private Lazy<Customer> _customer;
        private Lazy<CodelistItem> _activityType;

        /// <summary>
        /// Throws RecordNotFoundException when the template has no item with this id.
        /// </summary>
        internal RouteTemplateItem(RouteTemplate routeTemplate, int routeTemplateItemInternalId)
        {
            using (var dataReaderRow = DatabaseContext.Current.Database.ExecuteQueryTopOne(RouteTemplateItemStatement, true,
                new DbIntParameter("routeTemplateId", routeTemplate.RouteTemplateInternalId),
                new DbIntParameter("routeTemplateItemId", routeTemplateItemInternalId)))
            {
                if (dataReaderRow == null)
                    throw new RecordNotFoundException();

                FillFieldsFromDataReader(dataReaderRow);
            }
        }

        /// <summary>
        /// RouteTemplateItemInternalId stays null, and Day and Seqno stay 0 until they are set; the
        /// repository assigns the id when the template is saved.
        /// </summary>
        internal RouteTemplateItem(Customer customer)
        {
            _customer = new Lazy<Customer>(() => customer);
            _activityType = new Lazy<CodelistItem>(() => null);
        }

        /// <summary>
        /// Interny ID polozky sablony trasy mapovania - pouziva sa interne v BL
        /// </summary>
        public int? RouteTemplateItemInternalId { get; internal set; }

        /// <summary>
        /// Zakaznik pridelený k polozke. Tato informácia pouze urcuje typickeho zakaznika v cykle mapovania.
        /// </summary>
        public Customer Customer
        {
            get { return _customer.Value; }
        }

        /// <summary>
        /// Den v mape trasy mapovania.
        /// </summary>
        [MandatoryField]
        public int Day { get; set; }

        /// <summary>
        /// Sekvencne cislo v ramci skupiny poloziek rovnakeho dna.
        /// </summary>
        [MandatoryField]
        public int Seqno { get; set; }

        /// <summary>
        /// Planovany cas zahajenia aktivity.
        /// </summary>
        public DateTime? Time { get; set; }

        /// <summary>
        /// Planovany cas trvania aktivity
        /// </summary>
        public TimeSpan? Duration { get; set; }

        /// <summary>
        /// Typ planovanej aktivity na tejto polozke mapy trasy.
        /// </summary>
        public CodelistItem ActivityType
        {
            get { return _activityType.Value; }
            // Wrapping the value replaces the lazy lookup, so the assigned item is returned as is
            // and the id read from the row is no longer resolved.
            set { _activityType = new Lazy<CodelistItem>(() => value); }
        }

        /// <summary>
        /// Vsetky povolené hodnoty typu aktivity
        /// </summary>
        public static CodelistItemCollection ActivityTypePossibleValues
        {
            get { return _typeCollection.Value; }
        }

        private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
        {
            RouteTemplateItemInternalId = dataReaderRow.GetIntValue("RouteTemplateItemInternalId");
            // A null Day or SeqNo in the row becomes 1.
            Day = dataReaderRow.GetIntValue("Day") ?? 1;
            Seqno = dataReaderRow.GetIntValue("SeqNo") ?? 1;


            var minutes = dataReaderRow.GetIntValue("Time");
            // Minutes are counted from DateTime's default value, so the date part is 0001-01-01. A
            // value of 570 gives 09:30 on that day, while 1500 gives 01:00 on the following day,
            // which a later Save writes back as 60.
            Time = minutes == null ? (DateTime?)null : new DateTime().AddMinutes(minutes.Value);

            var durationMinutes = dataReaderRow.GetIntValue("Duration");
            // The four-argument TimeSpan constructor takes days, hours, minutes and seconds, so
            // the value goes into the minutes: 90 gives 1:30:00.
            Duration = durationMinutes == null ? (TimeSpan?)null : new TimeSpan(0, 0, durationMinutes.Value,0);   
 
            // The ids are captured here and resolved lazily, so no codelist or customer query runs
            // until ActivityType or Customer is read.
            var activityTypeId = dataReaderRow.GetIntValue("AppType");
            var customerId = dataReaderRow.GetIntValue("CustomerId");

            _activityType = new Lazy<CodelistItem>(() =>
                                                       {
                                                           if (!activityTypeId.HasValue)
                                                               return null;

                                                           // Looks up the stored id in the activity type
                                                           // codelist.
                                                           return
                                                               CodelistItemCollection.
                                                                   GetCodelistItem(
                                                                       CodelistItemId.ActivityType,
                                                                       activityTypeId.Value);

                                                       });

            _customer = new Lazy<Customer>(() =>
                                               {
                                                   if (!customerId.HasValue)
                                                       return null;

                                                   // Loads the customer by its internal id on first
                                                   // access to Customer.
                                                   return new Customer(customerId.Value);
                                               });

        }
    }
}
