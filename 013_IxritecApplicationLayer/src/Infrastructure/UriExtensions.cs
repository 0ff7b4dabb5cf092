using System;
using System.Collections.Specialized;
using System.Web;

namespace Ixritec.ApplicationLayer.Infrastructure
{
    static class UriExtensions
    {
        /// <summary>
        /// Adds paramName or replaces its existing value; other query parameters are kept and the
        /// result is re-encoded.
        /// </summary>
        internal static Uri AddParameter(this Uri url, string paramName, string paramValue)
        {
            var uriBuilder = new UriBuilder(url);
            NameValueCollection query = HttpUtility.ParseQueryString(uriBuilder.Query);
            query[paramName] = paramValue;
            uriBuilder.Query = query.ToString();
            return uriBuilder.Uri;
        }
    }
}
