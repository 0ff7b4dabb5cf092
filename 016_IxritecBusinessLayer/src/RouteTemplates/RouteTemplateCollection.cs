using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;
using Ixritec.BusinessLayer.Users;

namespace Ixritec.BusinessLayer.RouteTemplates
{
    /// <summary>
    /// Templates of one user, keyed by RT_ID and sorted by name.
    /// </summary>
    public class RouteTemplateCollection : BusinessObjectCollection<int, RouteTemplate>
    {
        /// <summary>
        /// Appended to the base query so that only templates owned by the user are listed.
        /// </summary>
        private const string OnlyUserStatement = @"
         and RouteTemplate.USR_ID = @userId";

        private readonly User _user;

        internal RouteTemplateCollection(User user)
            : base("RT_ID", "RouteTemplate", OnlyUserStatement,
            new DbIntParameter("userId", user.UserInternalId))
        {
            _user = user;
            SetItemsOrder(new SortingDescription("RouteTemplate.RT_Name", SortingDirection.Ascending));
        }

        /// <summary>
        /// Vrati sablonu trasy v zozname podla ID
        /// </summary>
        /// <param name="routeTemplate">interne ID</param>
        /// <returns>Sablona trasy mapovania.</returns>
        public RouteTemplate GetRouteTemplate(int routeTemplate)
        {
            return GetObjectByInternalId(routeTemplate);
        }

        /// <summary>
        /// Vrati sablonu trasy mapovania na danej pozicii.
        /// </summary>
        /// <param name="index">Pozicia polozky v kolekcii.</param>
        /// <returns>Sablona trasy mapovania na danej pozicii.</returns>
        public RouteTemplate GetRouteTemplateAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Pridá sablonu trasy mapovania.
        /// </summary>
        /// <returns>Nová sablona trasy mapovania</returns>
        public RouteTemplate AddRouteTemplate()
        {            
            // A new template is owned by and created by this collection's user; it is not saved
            // until Save is called.
            var routeTemplate = new RouteTemplate(_user);
            InsertItem(routeTemplate);
            return routeTemplate;
        }
        
        /// <summary>
        /// Odstráni z databazy zadanu sablonu trasy mapovania , ktora vlastni tento pouzivatel.
        /// </summary>
        /// <param name="routeTemplate">Sablona trasy mapovania na odstranenie.</param>
        public void RemoveRouteTemplate(RouteTemplate routeTemplate)
        {
            // Only templates owned by this collection's user may be removed; for any other owner
            // an ArgumentException is thrown before anything is deleted.
            if (routeTemplate.User.UserInternalId != _user.UserInternalId)
                throw new System.ArgumentException();
            
            // The database delete runs first. If it throws, for example because the user is not
            // the creator, the item stays in the collection.
            routeTemplate.Delete();
            DeleteItem(routeTemplate);
        }

        protected override RouteTemplate Load(int primaryKey)
        {
            return new RouteTemplate(primaryKey, _user);
        }
    }
}
