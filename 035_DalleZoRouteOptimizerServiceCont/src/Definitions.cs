/*
 * Shared constants for the route service: the XML namespace given to the request and response
 * contracts, the creation path and verb, query-string fragments and media types.
 */
namespace DalleZo.RouteOptimizerService.Contract
{
    public class Definitions
    {
        public const string Namespace = "http://schemas.dallezo.com/DRALETO/v10";
        public const string CreateRouteUri = "/CreateRoute";
        public const string CreateRouteMethod = "POST";
        /// <summary>
        /// Joined in order after the path, the fragments give
        /// /CreateRoute?optimizeRoute={optimizeRoute}&amp;showPolyline={showPolyline}.
        /// </summary>
        public const string OptimizeRouteParameter = "?optimizeRoute=";
        public const string OptimizeRoutePlaceholder = "{optimizeRoute}";
        public const string ShowPolylineParameter = "&showPolyline=";
        public const string ShowPolylinePlaceholder = "{showPolyline}";
        public const string ResponseFormatJson = "application/json";
        public const string ResponseFormatXml = "application/xml";
    }
}
