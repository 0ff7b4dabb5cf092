/*
 * Duplicates a stored route template and its items in the database under a newly generated
 * template id, then returns the copy read back from its new row. Both inserts are INSERT ...
 * SELECT statements run inside one ExecuteWithinTransaction call, so the copy reflects what is
 * stored, not unsaved in-memory changes of the source object.
 */
using Ixritec.BusinessLayer.Infrastructure.Database;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Infrastructure.Database.IdGenerator;

namespace Ixritec.BusinessLayer.RouteTemplates.Repository
{
    internal class CopyRouteTemplateRepository
    {
        private const string CopyRouteTemplateStatement = @"
         insert into RouteTemplate (
            RT_ID,
            RT_RealID,
            RT_Name,
            RT_TReserved,
            RT_LReserved,
            RT_NReserved,
            USR_ID,
            RT_Creator)
         select
            @newRouteTemplateId,
            RouteTemplate.RT_RealID,
            RouteTemplate.RT_Name,
            RouteTemplate.RT_TReserved,
            RouteTemplate.RT_LReserved,
            RouteTemplate.RT_NReserved,
            RouteTemplate.USR_ID,
            @creatorId
         from RouteTemplate
         where RouteTemplate.RT_ID = @routeTemplateId";

        /// <summary>
        /// Items keep their RTI_ID values; they do not collide because each copied row is scoped by
        /// the new RT_ID.
        /// </summary>
        private const string CopyRouteTemplateItemStatement = @"
         insert into RouteTemplateItem (
            RT_ID,
            RTI_ID,
            RTI_Day,
            RTI_SeqNo,
            RTI_Time,
            RTI_Duration,
            RTI_AppType,
            CUS_ID)
         select
            @newRouteTemplateId,
            RouteTemplateItem.RTI_ID,
            RouteTemplateItem.RTI_Day,
            RouteTemplateItem.RTI_SeqNo,
            RouteTemplateItem.RTI_Time,
            RouteTemplateItem.RTI_Duration,
            RouteTemplateItem.RTI_AppType,
            RouteTemplateItem.CUS_ID
         from RouteTemplateItem
         where RouteTemplateItem.RT_ID = @routeTemplateId";

        internal RouteTemplate Copy(RouteTemplate routeTemplate)
        {
            RouteTemplate result = null;

            DatabaseContext.Current.Database.ExecuteWithinTransaction(() =>
            {
                // The new id comes from the owner's device id generator, the same way
                // RouteTemplateRepository.Save assigns ids.
                var idGenerator = new DatabaseIdGenerator(routeTemplate.User.Device);
                var newRouteTemplateId = idGenerator.GenerateTabId(DatabaseTable.RouteTemplate);

                DatabaseContext.Current.Database.ExecuteNonQuery(CopyRouteTemplateStatement, true,
                        new DbIntParameter("@newRouteTemplateId", newRouteTemplateId),
                        new DbIntParameter("@routeTemplateId", routeTemplate.RouteTemplateInternalId),
                        new DbIntParameter("@creatorId", routeTemplate.User.UserInternalId));


                DatabaseContext.Current.Database.ExecuteNonQuery(CopyRouteTemplateItemStatement, true,
                        new DbIntParameter("@newRouteTemplateId", newRouteTemplateId),
                        new DbIntParameter("@routeTemplateId", routeTemplate.RouteTemplateInternalId));

                // Reads the new header back through the RouteTemplate constructor; if the source
                // id matched no row, nothing was inserted and this throws RecordNotFoundException.
                result = new RouteTemplate(newRouteTemplateId, routeTemplate.User);
            });

            return result;
        }
    }
}
