namespace Ixritec.ApplicationLayer.ShelfAudits
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Threading.Tasks;

    using Ixritec.ApplicationLayer.Monitorings.Data;
    using Ixritec.BusinessLayer.Activities;
    using Ixritec.BusinessLayer.Monitorings;

    /// <summary>
    ///     A data class of <see cref="ShelfAudit"/> that is used to display the Realogram page in the Realogram application.
    /// </summary>
    public class RealogramScreenUrlData
    {
        #region Constants

        /// <summary>
        ///     The web console url path to the Realogram page.
        /// </summary>
        private const string RealogramScreenUrl =
            @"{0}/WebConsole/ClientPortal/app/cpMonitorings.html#/filled-monitorings/edit/{1}/Realogram/embedded";

        /// <summary>
        ///     The name of the session cookie.
        /// </summary>
        private const string CookieSessionName = "_session";

        /// <summary>
        ///     The name of the culture cookie.
        /// </summary>
        private const string CookieCultureName = "_culture";

        /// <summary>
        ///     The name of the client region cookie.
        /// </summary>
        private const string CookieClientRegionName = "_clientregion";

        /// <summary>
        ///     The delimiter used to delimit answer ids passed to the realogram url.
        /// </summary>
        private const char Delimiter = ';';

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RealogramScreenUrlData"/> class. 
        /// </summary>
        /// <param name="monitoringAnswersIdList">
        /// A list of monitoring answers ids to analyze in the Realogram Application.
        /// </param>
        /// <param name="sessionId">
        /// The current session id.
        /// </param>
        /// <param name="language">
        /// The name of the current language. Example: es-ES.
        /// </param>
        internal RealogramScreenUrlData(List<string> monitoringAnswersIdList, string sessionId, string language)
        {
            // Each id is written with a trailing ';' and the last one is trimmed afterwards, so
            // ids "a" and "b" give "a;b". An empty list gives an empty id segment in the url.
            var monitoringAnswersIdListStringBuilder = new StringBuilder();
            foreach (var monitoringAnswerId in monitoringAnswersIdList)
            {
                monitoringAnswersIdListStringBuilder.Append($"{monitoringAnswerId}{Delimiter}");
            }

            // TrimEnd removes every trailing ';', so an id that itself ends with ';' also loses
            // that character.
            var monitoringAnswersIdListString = monitoringAnswersIdListStringBuilder.ToString().TrimEnd(Delimiter);
            this.Url = string.Format(
                                     RealogramScreenUrl,
                                     ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/'),
                                     monitoringAnswersIdListString);
            // The cookies use the same session id and language as the url, so the embedded page
            // opens under the caller's session.
            this.Cookies = GetCookies(sessionId, language);
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the list of Cookies that are used across to Realogram Application.
        /// </summary>
        public List<CookieInfo> Cookies { get; }

        /// <summary>
        ///     Gets a url path the Realogram page.
        /// </summary>
        public string Url { get; }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// The get cookies.
        /// </summary>
        /// <returns>
        /// The <see cref="Task"/>.
        /// </returns>
        public static async Task<IEnumerable<CookieInfo>> GetCookiesAsync()
        {
            // The session comes from the stored token rather than a caller-supplied value, so this
            // overload needs a token to be present in the token storage.
            var sessionId = (await ApplicationSessionContext.Instance.TokenStorage.GetTokenAsync()).SessionId;
            var language = ApplicationSessionContext.Instance.DefaultLanguage;
            // The session id is turned into a string here because the shared cookie builder takes
            // string values.
            return GetCookies(sessionId.ToString(), language);
        }

        #endregion

        #region Methods

        /// <summary>
        /// The get cookies.
        /// </summary>
        /// <param name="sessionId">
        /// The session id.
        /// </param>
        /// <param name="language">
        /// The language.
        /// </param>
        /// <returns>
        /// The <see cref="CookieInfo"/>.
        /// </returns>
        private static List<CookieInfo> GetCookies(string sessionId, string language)
        {
            var uri = new Uri(ApplicationSessionContext.Instance.ServerBasePath.TrimEnd('/'));
            return new List<CookieInfo>
                       {
                           new CookieInfo
                               {
                                   // Both the culture cookie and the client region cookie carry
                                   // the language name, for example "es-ES"; no separate region
                                   // value is used.
                                   Value = sessionId, 
                                   Name = CookieSessionName, 
                                   Domain = uri.Host, 
                                   Path = uri.AbsolutePath
                               }, 
                           new CookieInfo
                               {
                                   Value = language, 
                                   Name = CookieCultureName, 
                                   Domain = uri.Host, 
                                   Path = uri.AbsolutePath
                               }, 
                           new CookieInfo
                               {
                                   Value = language, 
                                   Name = CookieClientRegionName, 
                                   Domain = uri.Host, 
                                   Path = uri.AbsolutePath
                               }
                       };
        }

        #endregion

    }
}
