/*
 * Represents one store rating for a customer and sales team. It is either loaded from an activity
 * and its history, or created empty without an activity. Loading reads the activity's start, its
 * status and the team's history row in one query. A missing activity throws
 * RecordNotFoundException. Both constructors give the loaded rating to a StoreRatingRepository.
 * That repository then supplies Description, Rating and Note and performs saves. Sales drivers and
 * the customer activity are built only on first access.
 */
using System;
using Ixritec.BusinessLayer.Activities;
using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.SalesTeams;
using Ixritec.BusinessLayer.StoreRatings.Repository;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.StoreRatings
{
   public class StoreRating
   {
      /// <summary>
      /// The left outer join keeps the appointment row even when this team has no history for it,
      /// so the rating and XML columns come back null.
      /// </summary>
      private const string StoreRatingHistoryStatement =
         @"
         select Appointment.APP_Start as Date,
                Appointment.APP_Status as ActivityStatus,
                StoreRatingHistory.SRH_StoreRating as Rating,
                StoreRatingHistory.SRH_AchievementData as HistoricalXmlData
         from Appointment
            left outer join StoreRatingHistory
              on StoreRatingHistory.APP_ID = Appointment.APP_ID
             and StoreRatingHistory.ST_ID = @salesTeam
         where Appointment.APP_ID = @activityId";

      private readonly Lazy<SalesDriverCollection> _salesDriverCollection;

      private readonly StoreRatingRepository _storeRatingRepository;

      private CustomerActivity _customerActivity;
      private decimal? _rating;

      internal StoreRating(int activityInternalId, User user, Customer customer, SalesTeam salesTeam,
         IStoreRatingFormater storeRatingFormater)
      {
         var database = DatabaseContext.Current.Database;

         ActivityInternalId = activityInternalId;
         User = user;
         Customer = customer;
         SalesTeam = salesTeam;

         // A null row means no appointment has that id.
         using (var dataReaderRow = database.ExecuteQueryTopOne(StoreRatingHistoryStatement, true,
            new DbIntParameter("salesTeam", SalesTeam.SalesTeamInternalId),
            new DbIntParameter("activityId", activityInternalId)))
         {
            if (dataReaderRow == null) throw new RecordNotFoundException();
            FillFieldsFromDataReader(dataReaderRow);
         }

         _salesDriverCollection = new Lazy<SalesDriverCollection>(() => new SalesDriverCollection(this));
         // _rating is passed by value here, so this line must come after FillFieldsFromDataReader,
         // or the repository would see null.
         _storeRatingRepository = new StoreRatingRepository(this, _rating, storeRatingFormater);
      }

      /// <summary>
      /// Builds a rating with no activity. ActivityInternalId stays null, so
      /// SaveInProgressStoreRating does nothing and CustomerActivity returns null.
      /// </summary>
      internal StoreRating(User user, Customer customer, SalesTeam salesTeam, IStoreRatingFormater storeRatingFormater)
      {
         User = user;
         Customer = customer;
         SalesTeam = salesTeam;

         HistoricalXmlData = null;
         ActivityInternalId = null;
         Date = null;
         _rating = null;

         _salesDriverCollection = new Lazy<SalesDriverCollection>(() => new SalesDriverCollection(this));
         _storeRatingRepository = new StoreRatingRepository(this, _rating, storeRatingFormater);
      }

      public string Description => _storeRatingRepository.GetStoreRatingDescription();

      /// <summary>
      /// Reads through the repository, which received _rating at construction.
      /// </summary>
      public decimal? Rating => _storeRatingRepository.GetStoreRatingRating();

      public DateTime? Date { get; private set; }

      public SalesDriverCollection SalesDrivers => _salesDriverCollection.Value;

      public string Note => _storeRatingRepository.GetStoreRatingNote();

      internal bool IsDefaultConfiguration => _storeRatingRepository.GetIsDefaultConfiguration();

      internal StoreRatingRepository StoreRatingRepository => _storeRatingRepository;

      internal int? ActivityInternalId { get; private set; }

      internal CustomerActivity CustomerActivity
      {
         get
         {
            // The activity is built once and cached. Without an activity id, each call returns
            // null.
            if (ActivityInternalId.HasValue && _customerActivity == null)
               _customerActivity = new CustomerActivity(ActivityInternalId.Value);
            return _customerActivity;
         }
      }

      internal string HistoricalXmlData { get; private set; }

      internal User User { get; }

      internal Customer Customer { get; }

      internal SalesTeam SalesTeam { get; }

      internal void SaveInProgressStoreRating()
      {
         if (ActivityInternalId.HasValue)
            StoreRatingRepository.Save();
      }

      private void FillFieldsFromDataReader(DbDataReaderRow dataReaderRow)
      {
         Date = dataReaderRow.GetDateTimeValue("Date");

         // A null status becomes 0 before the cast to ActivityStatus.
         var activityStatus = (ActivityStatus) dataReaderRow.GetIntValue("ActivityStatus").GetValueOrDefault();

         // Rating and XML are kept only for closed activities. For other statuses both stay null
         // even if a history row holds values.
         _rating = activityStatus.Equals(ActivityStatus.Closed) ? dataReaderRow.GetDecimalValue("Rating") : null;
         HistoricalXmlData = activityStatus.Equals(ActivityStatus.Closed)
            ? dataReaderRow.GetStringValue("HistoricalXmlData", true)
            : null;
      }
   }
}
