using Ixritec.BusinessLayer.Customers;
using Ixritec.BusinessLayer.Infrastructure;
using Ixritec.BusinessLayer.Infrastructure.Database.DbWrappers;

namespace Ixritec.BusinessLayer.RouteTemplates
{
    /// <summary>
    /// Items of one template, keyed by RTI_ID.
    /// </summary>
    public class RouteTemplateItemCollection : BusinessObjectCollection<int, RouteTemplateItem>
    {
        private const string OnlyRouteTemplateStatement = @"
         and RouteTemplateItem.RT_ID = @routeTemplateId";

        private readonly RouteTemplate _routeTemplate;

        /// <summary>
        /// The filter captures the template's current internal ID, which is null for an unsaved
        /// template.
        /// </summary>
        internal RouteTemplateItemCollection(RouteTemplate routeTemplate)
            : base("RTI_ID", "RouteTemplateItem")
        {
            _routeTemplate = routeTemplate;
            SetDefaultCondition();
        }

        /// <summary>
        /// Vrati polozku sablony trasy mapovania v zozname podla interneho ID
        /// </summary>
        /// <param name="routeTemplateItem">interne ID</param>
        /// <returns>Polozka sablony trasy mapovania.</returns>
        public RouteTemplateItem GetRouteTemplateItem(int routeTemplateItem)
        {
            return GetObjectByInternalId(routeTemplateItem);
        }

        /// <summary>
        /// Vrati polozku sablony trasy mapovania na danej pozicii.
        /// </summary>
        /// <param name="index">Pozicia polozky v kolekcii.</param>
        /// <returns>Polozka sablony trasy mapovania na danej pozicii.</returns>
        public RouteTemplateItem GetRouteTemplateItemAtIndex(int index)
        {
            return GetObjectAtIndex(index);
        }

        /// <summary>
        /// Pridá polozku do sablony trasy mapovania.
        /// </summary>
        /// <returns>Nová polozka trasy mapovania.</returns>
        public RouteTemplateItem AddRouteTemplateItem(Customer customer)
        {         
            var routeTemplateItem = new RouteTemplateItem(customer);
            InsertItem(routeTemplateItem);
            return routeTemplateItem;
        }

        /// <summary>
        /// Odstráni polozku sablony trasy mapovania.
        /// </summary>
        /// <param name="routeTemplateItem">Polozka sablony trasy mapovania na odstranenie.</param>
        public void RemoveRouteTemplateItem(RouteTemplateItem routeTemplateItem)
        {
            DeleteItem(routeTemplateItem);
        }
        
        /// <summary>
        /// Must be called again when the template gets its internal ID, because the parameter value
        /// is fixed when the condition is added; Save does this for new templates.
        /// </summary>
        internal void SetDefaultCondition()
        {
            ClearDefaultCondition();
            AddDefaultCondition(OnlyRouteTemplateStatement,
                new DbIntParameter("routeTemplateId", _routeTemplate.RouteTemplateInternalId));
        }

        protected override RouteTemplateItem Load(int primaryKey)
        {
            return new RouteTemplateItem(_routeTemplate, primaryKey);
        }
    }
}
