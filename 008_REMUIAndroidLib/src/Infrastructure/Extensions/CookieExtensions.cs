using REMUI.Common.Infrastructure.Web.Data.Cookies;
using System.Text;

namespace REMUI.Android.Lib.Infrastructure.Extensions;

public static class CookieExtensions
{
    /// <summary>
    /// Builds a Set-Cookie style string, for example "a=1; Path=/; Secure; SameSite=Lax". There is
    /// no Domain or Expires, so the cookie is kept only for the session.
    /// </summary>
    public static string ToPlatform(this RemuiCookie cookie)
    {
        var cookieValue = new StringBuilder();

        // Add the mandatory name=value pair
        cookieValue.Append(cookie.Name + "=" + cookie.Value);

        // Add the Path attribute
        cookieValue.Append("; Path=" + cookie.Path);

        // Add the Secure attribute if applicable
        if (cookie.Secure)
        {
            cookieValue.Append("; Secure");
        }

        // Add the SameSite attribute
        cookieValue.Append($"; SameSite={cookie.SameSite}");

        if (cookie.Partitioned)
        {
            cookieValue.Append($"; Partitioned");
        }

        return cookieValue.ToString();
    }
}
