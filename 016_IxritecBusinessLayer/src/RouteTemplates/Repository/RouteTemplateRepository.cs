/*
 * Writes route templates and their items to the RouteTemplate and RouteTemplateItem tables, and
 * deletes them. Save has no UPDATE path. An unsaved template gets a new id from the owner's device
 * id generator. A stored one first has its existing item and header rows deleted. In both cases
 * the header and every item in memory are then inserted. Item ids are renumbered from 1 on each
 * save. Save and Delete each run their statements inside one ExecuteWithinTransaction call, and
 * both remove rows through DeleteRouteTemplate.
 */
using System;
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.RouteTemplates.Repository
{
    internal class RouteTemplateRepository
    {
        /// <summary>
        /// Plain insert of the header. Save uses it for new templates and also for stored ones
        /// after their old rows are deleted, so a stored template keeps its existing RT_ID.
        /// </summary>
        private const string InsertRouteTemplateStatement = @"
         insert into RouteTemplate (
            RT_ID,
            RT_RealID,
            RT_Name,
            RT_TReserved,
            RT_LReserved,
            RT_NReserved,
            USR_ID,
            RT_Creator)
         values (
            @routeTemplateId,
            @id,
            @name,
            @textReserved,
            @integerReserved,
            @decimalReserved,
            @userId,
            @creatorId)";

        /// <summary>
        /// One row per item; RTI_ID comes from the numbering in Save, not from an id generator.
        /// </summary>
        private const string InsertRouteTemplateItemStatement = @"
         insert into  RouteTemplateItem (
            RT_ID,
            RTI_ID,
            RTI_Day,
            RTI_SeqNo,
            RTI_Time,
            RTI_Duration,
            RTI_AppType,
            CUS_ID)
         values (
            @routeTemplateId,
            @routeTemplateItemId,
            @itemDay,
            @itemSeqNo,
            @itemTime,
            @itemDuration,
            @appType,
            @customerId)";

        /// <summary>
        /// Removes only the header row; DeleteRouteTemplate removes the item rows before running
        /// this.
        /// </summary>
        private const string DeleteRouteTemplateStatement = @"
         delete from RouteTemplate
          where RouteTemplate.RT_ID = @routeTemplateId";

        /// <summary>
        /// Deletes a single item by template id and item id together, since the same RTI_ID value
        /// repeats across templates.
        /// </summary>
        private const string DeleteRouteTemplateItemStatement = @"
         delete from RouteTemplateItem
          where RouteTemplateItem.RT_ID = @routeTemplateId
            and RouteTemplateItem.RTI_ID = @routeTemplateItemId";

     
        /// <summary>
        /// Saves by replacing: a stored template's rows are deleted and then inserted again with
        /// the current values, all inside one ExecuteWithinTransaction call. When called from
        /// RouteTemplate.Save, permissions and mandatory fields have already been checked.
        /// </summary>
        internal void Save(RouteTemplate routeTemplate)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                                                                          {
                                                                              // A null id means the template has never been saved,
                                                                              // so there are no rows to delete.
                                                                              if (routeTemplate.RouteTemplateInternalId == null)
                                                                              {
                                                                                  var idGenerator = new DatabaseIdGenerator(routeTemplate.User.Device);
                                                                                  // The id is written back to the object, so a second
                                                                                  // Save on it takes the else branch.
                                                                                  routeTemplate.RouteTemplateInternalId =
                                                                                      idGenerator.GenerateTabId(DatabaseTable.RouteTemplate);
                                                                                  // The item collection built its filter when it was
                                                                                  // created, using the then null id; resetting the
                                                                                  // condition makes it filter by the newly assigned
                                                                                  // id.
                                                                                  routeTemplate.RouteTemplateItems.SetDefaultCondition();
                                                                              }
                                                                              else
                                                                              {
                                                                                  // Deletes the rows as currently stored, using a
                                                                                  // fresh collection read from the database, so item
                                                                                  // rows removed from the in-memory collection are
                                                                                  // deleted as well.
                                                                                  DeleteRouteTemplate(routeTemplate);
                                                                              }


                                                                              // Both USR_ID and RT_Creator are set to the owner's
                                                                              // id, so after any save the stored creator is the
                                                                              // owner. This also applies to a template that was
                                                                              // previously copied.
                                                                              DatabaseContext.Current.Database.ExecuteNonQuery(InsertRouteTemplateStatement, true,
                                                                                                                       new DbIntParameter("@routeTemplateId",
                                                                                                                                          routeTemplate.RouteTemplateInternalId),
                                                                                                                       new DbStringParameter("@id", routeTemplate.Id, true),
                                                                                                                       new DbStringParameter("@name",
                                                                                                                                     routeTemplate.Name, true),
                                                                                                                       new DbStringParameter("@textReserved",
                                                                                                                                     routeTemplate.TextField, true),
                                                                                                                       new DbIntParameter("@integerReserved",
                                                                                                                                          routeTemplate.IntegerField),
                                                                                                                       new DbDecimalParameter("@decimalReserved",
                                                                                                                                              routeTemplate.DecimalField),
                                                                                                                       new DbIntParameter("@userId",
                                                                                                                                          routeTemplate.User
                                                                                                                                                       .
                                                                                                                                                       UserInternalId),
                                                                                                                       new DbIntParameter("@creatorId",
                                                                                                                                          routeTemplate.User
                                                                                                                                                       .
                                                                                                                                                       UserInternalId));

                                                                              // When reached through RouteTemplate.Save, the
                                                                              // mandatory-field check has already loaded the
                                                                              // items.
                                                                              if (routeTemplate.RouteTemplateItems.IsLoaded == false)
                                                                                  routeTemplate.RouteTemplateItems.LoadItems();

                                                                              // Item ids restart at 1 on every save and follow the
                                                                              // collection's enumeration order: three items get 1,
                                                                              // 2 and 3. The new ids are also written back to the
                                                                              // item objects, so the in-memory ids match the rows.
                                                                              var internalItemId = 0;
                                                                              foreach (var routeTemplateItem in routeTemplate.RouteTemplateItems)
                                                                              {
                                                                                  internalItemId++;

                                                                                  routeTemplateItem.RouteTemplateItemInternalId = internalItemId;

                                                                                  // Time keeps only its time of day, converted to
                                                                                  // minutes (09:30 becomes 570), while Duration keeps
                                                                                  // its full length in minutes. A missing time,
                                                                                  // duration or activity type is written as null. The
                                                                                  // activity type is stored by its codelist internal
                                                                                  // id.
                                                                                  DatabaseContext.Current.Database.ExecuteNonQuery(InsertRouteTemplateItemStatement, true,
                                                                                                                           new DbIntParameter("@routeTemplateId",
                                                                                                                                              routeTemplate.
                                                                                                                                                            RouteTemplateInternalId),
                                                                                                                           new DbIntParameter("@routeTemplateItemId",
                                                                                                                                              routeTemplateItem
                                                                                                                                                  .
                                                                                                                                                  RouteTemplateItemInternalId),
                                                                                                                           new DbIntParameter("@itemDay",
                                                                                                                                              routeTemplateItem
                                                                                                                                                  .Day),
                                                                                                                           new DbIntParameter("@itemSeqNo",
                                                                                                                                              routeTemplateItem.Seqno),
                                                                                                                           new DbIntParameter("@itemTime",
                                                                                                                                              routeTemplateItem.Time !=
                                                                                                                                              null
                                                                                                                                                  ? GetTotalMinutes(routeTemplateItem.Time.Value.TimeOfDay)
                                                                                                                                                  : (int?) null),
                                                                                                                           new DbIntParameter("@itemDuration",
                                                                                                                                              GetTotalMinutes(routeTemplateItem.Duration)),
                                                                                                                           new DbIntParameter("@appType",
                                                                                                                                              routeTemplateItem
                                                                                                                                                  .
                                                                                                                                                  ActivityType !=
                                                                                                                                              null
                                                                                                                                                  ? routeTemplateItem.ActivityType.CodelistItemInternalId
                                                                                                                                                  : (int?) null),
                                                                                                                           new DbIntParameter("@customerId",
                                                                                                                                              routeTemplateItem
                                                                                                                                                  .
                                                                                                                                                  Customer.
                                                                                                                                                  CustomerInternalId)
                                                                                      );
                                                                              }
                                                                          });
        }

        /// <summary>
        /// Removes the template's item and header rows in one ExecuteWithinTransaction call.
        /// RouteTemplate.Delete calls it only for a template that has an id.
        /// </summary>
        internal void Delete(RouteTemplate routeTemplate)
        {
            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
                                                                          {
                                                                              DeleteRouteTemplate(routeTemplate);
                                                                          });
        }

        /// <summary>
        /// Deletes every stored item row one statement at a time, then the header, so no item rows
        /// remain under a removed template id. It opens no transaction of its own and runs inside
        /// whichever ExecuteWithinTransaction call invokes it.
        /// </summary>
        private void DeleteRouteTemplate(RouteTemplate routeTemplate)
        {
            //ZMAZANIE POLOZIEK SABLONY
            var routeTemplateItemCollection = new RouteTemplateItemCollection(routeTemplate);
            // The collection is built for this template, so it lists the item rows stored under
            // its RouteTemplateInternalId.
            routeTemplateItemCollection.LoadItems();

            foreach (var routeTemplateItem in routeTemplateItemCollection)
            {
                DatabaseContext.Current.Database.ExecuteNonQuery(DeleteRouteTemplateItemStatement, true,
                                                   new DbIntParameter("@routeTemplateId", routeTemplate.RouteTemplateInternalId),
                                                   new DbIntParameter("@routeTemplateItemId", routeTemplateItem.RouteTemplateItemInternalId));
            }

            //ZMAZANIE SABLONY
            DatabaseContext.Current.Database.ExecuteNonQuery(DeleteRouteTemplateStatement, true,
                                               new DbIntParameter("@routeTemplateId", routeTemplate.RouteTemplateInternalId));
        }


        /// <summary>
        /// Vrati pocet minut z intervalu Timespan.
        /// (Hodiny a dni sa implicitne prevedu na minuty !!!)
        /// </summary>
        private int? GetTotalMinutes(TimeSpan? duration)
        {
            // A missing duration or time stays null, so the column is written as null.
            if (duration == null)
                return null;

            // TotalMinutes includes days and hours and is rounded half away from zero: 1 day, 2
            // hours and 30.5 minutes give 1590.5 and so 1591. A total beyond the Int32 range makes
            // Convert.ToInt32 throw OverflowException.
            return System.Convert.ToInt32(System.Math.Round(duration.Value.TotalMinutes, 0, System.MidpointRounding.AwayFromZero));
        }
    }
}
