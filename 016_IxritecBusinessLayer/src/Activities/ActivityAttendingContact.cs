/*
 * Represents one contact's attendance at an activity, stored as a row of the AppointmentContact
 * table. An instance is either read by its row id, which copies the presence flag, three generic
 * reserved values and the related ids from the row, or built in memory for an activity and
 * contact, with no id. The related CustomerContact and CustomerActivity are each wrapped in a
 * Lazy, which builds a new object from the stored id the first time the matching property is read.
 */
namespace Ixritec.BusinessLayer.Activities
{
   using System;

   using Ixritec.BusinessLayer.Codelists;
   using Ixritec.BusinessLayer.Customers;
   using Ixritec.BusinessLayer.Infrastructure;
   using Ixritec.BusinessLayer.Infrastructure.Database;
   using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

   public class ActivityAttendingContact
   {
      /// <summary>
      /// Reads one attendance row by id. The aliases are the names FillFieldsFromDataReader uses to
      /// look up the columns.
      /// </summary>
      private const string SqlStatement =
                           @"
         select AppointmentContact.ACO_ID as InternalId,
                AppointmentContact.ACO_Present as Present, 
                AppointmentContact.ACO_TReserved as TReserved, 
                AppointmentContact.ACO_LReserved as LReserved, 
                AppointmentContact.ACO_NReserved as NReserved, 
                AppointmentContact.APP_ID as ActivityId, 
                AppointmentContact.CUS_ID as CustomerId      
         from AppointmentContact
         where AppointmentContact.ACO_ID = @aco_id limit 1";

      private int? _internalId;
      private Lazy<Customers.CustomerContact> _customerContact;
      private Lazy<CustomerActivity> _activity;

      /// <summary>
      /// Loads a stored attendance through the current DatabaseContext. Throws
      /// RecordNotFoundException when no row has the given id.
      /// </summary>
      internal ActivityAttendingContact(int activityAttendingContactInternalId)
      {
         Database database = DatabaseContext.Current.Database;

         this.IsPresent = true;

         using (DbDataReaderRow dataReaderRow =
                     database.ExecuteQueryTopOne(SqlStatement, true, new DbIntParameter("aco_id", activityAttendingContactInternalId)))
         {
            if (dataReaderRow == null)
            {
               throw new RecordNotFoundException();
            }

            this.FillFieldsFromDataReader(dataReaderRow);
         }
      }

      /// <summary>
      /// Builds an attendance that is not yet stored, so its id stays null and IsPresent starts
      /// true. The passed objects are not kept. A new CustomerContact is built from the contact's
      /// id, or 0 if it has none. A new CustomerActivity is built only when the activity has an id;
      /// otherwise the field stays null.
      /// </summary>
      internal ActivityAttendingContact(CustomerActivity activity, CustomerContact customerContact)
      {
         this.IsPresent = true;
         _customerContact = new Lazy<CustomerContact>(() => new CustomerContact(customerContact.ContactInternalId.GetValueOrDefault()));
         _activity = activity.ActivityInternalId.HasValue ? new Lazy<CustomerActivity>(() => new CustomerActivity(activity.ActivityInternalId.Value)) : null;
      }

      public CustomerActivity Activity
      {
         get
         {
            return _activity.Value;
         }
      }

      public CustomerContact CustomerContact
      {
         get
         {
            return _customerContact.Value;
         }
      }

      public int? ActivityAttendingContactInternalId
      {
         get
         {
            return _internalId;
         }

         internal set
         {
            _internalId = value;
         }
      }

      public bool IsPresent { get; set; }

      /// <summary>
      /// Captions for the three generic fields are fetched from CustomLabelLoader on every read.
      /// TextField, IntegerField and DecimalField hold the TReserved, LReserved and NReserved
      /// columns.
      /// </summary>
      public static string TextFieldLabel
      {
         get
         {
            return CustomLabelLoader.GetLabel(CustomLabel.ActivityAttendingContactText);
         }
      }

      public static string IntegerFieldLabel
      {
         get
         {
            return CustomLabelLoader.GetLabel(CustomLabel.ActivityAttendingContactInteger);
         }
      }

      public static string DecimalFieldLabel
      {
         get
         {
            return CustomLabelLoader.GetLabel(CustomLabel.ActivityAttendingContactDecimal);
         }
      }

      public string TextField { get; set; }

      public int? IntegerField { get; set; }

      public decimal? DecimalField { get; set; }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         // A null id column becomes 0. Present is read with .Value, so that column must hold a
         // value, while the three reserved columns may be null.
         this._internalId = dataReaderRow.GetIntValue("InternalId").GetValueOrDefault();
         this.IsPresent = dataReaderRow.GetBoolValue("Present").Value;
         this.TextField = dataReaderRow.GetStringValue("TReserved", true); //// optional - allow null values
         this.IntegerField = dataReaderRow.GetIntValue("LReserved"); //// optional - allow null values
         this.DecimalField = dataReaderRow.GetDecimalValue("NReserved"); //// optional - allow null values
         var customerId = dataReaderRow.GetIntValue("CustomerId");
         // A Lazy is created only when the id column is non-null; otherwise the field is left
         // null.
         this._customerContact = customerId.HasValue ? new Lazy<CustomerContact>(() => new CustomerContact(customerId.Value)) : null;
         var activityId = dataReaderRow.GetIntValue("ActivityId");
         this._activity = activityId.HasValue ? new Lazy<CustomerActivity>(() => new CustomerActivity(activityId.Value)) : null;
      }
   }
}
