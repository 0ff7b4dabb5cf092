/*
 * Talks to the calendar planning web service over HTTP and turns its XML answers into activities.
 * Each call builds a URL from the base address, the operation name and any query parameters, then
 * goes through SendAsync. SendAsync checks connectivity, opens a network client from the session's
 * factory, adds the session id and an XML Accept header, and either returns the body or throws on
 * a failure status. Reads parse the body as one root element whose children are the appointments,
 * and each child goes to its activity type's own XML parser. The client keeps only its base URL,
 * and each call creates and disposes its own network client.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

using DalleZo.Core.Implementations.NetworkCommunication;
using DalleZo.Core.Interfaces.NetworkCommunication;
using Ixritec.ApplicationLayer.Core;
using Ixritec.ApplicationLayer.NetworkCommunication;

namespace Ixritec.ApplicationLayer.Activities.ActivityCalendarPlanningService
{
    /// <summary>
    /// Client of the activity calendar planning service, which holds the calendars of the user's
    /// subordinates. Appointments travel as the XML that CustomerActivityFromService and
    /// NonCustomerActivityFromService write and read.
    /// </summary>
    internal class ActivityCalendarPlanningWebServiceClient
    {
        /// <summary>
        /// Slot 0 takes the base URL with its trailing slashes removed, and slot 1 takes the
        /// operation name, so a base ending in "/" still gives exactly one slash before WebConsole.
        /// </summary>
        private const string ServicePath = "{0}/WebConsole/Addons/ActivityCalendarPlanningService/ActivityCalendarPlanningService.svc/{1}";

        private readonly string _baseUrl;

        internal ActivityCalendarPlanningWebServiceClient(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        /// <summary>
        /// Creates or updates one appointment and returns the id the service holds it under.
        /// </summary>
        internal async Task<int> SaveActivity(Guid sessionId, string activityXml)
        {
            // This one URL is both the request target and the address reported in a
            // NetworkCommunicationException.
            var url = GetUrl("SaveActivity");
            var content = await SendAsync(sessionId, url, client =>
                client.PostAsync(url, new NetworkClientStringContent(activityXml) { ContentType = "application/xml" }));
            // The id is the root element's text, parsed with the invariant culture; text that is
            // empty or not numeric throws FormatException.
            return Convert.ToInt32(XElement.Parse(content).Value, CultureInfo.InvariantCulture);
        }

        internal async Task<IEnumerable<CustomerActivity>> GetCustomerActivities(Guid sessionId, DateTime start, DateTime end, ActivitySubordinateSource subordinate)
        {
            var result = new List<CustomerActivity>();
            // The query carries the subordinate's internal user id and both bounds, with the dates
            // written by FormatDate.
            var url = GetUrl("GetCustomerActivities") + $"?userId={subordinate.UserInternalId}&start={FormatDate(start)}&end={FormatDate(end)}";
            foreach (var element in await GetAppointmentsAsync(sessionId, url))
            {
                // Each child element is one appointment, and its own namespace is handed to the
                // parser together with it.
                result.Add(CustomerActivity.ParseActivityFromXml(element, element.Name.Namespace));
            }
            return result;
        }

        internal async Task<IEnumerable<NonCustomerActivity>> GetNonCustomerActivities(Guid sessionId, DateTime start, DateTime end, ActivitySubordinateSource subordinate)
        {
            var result = new List<NonCustomerActivity>();
            var url = GetUrl("GetNonCustomerActivities") + $"?userId={subordinate.UserInternalId}&start={FormatDate(start)}&end={FormatDate(end)}";
            foreach (var element in await GetAppointmentsAsync(sessionId, url))
            {
                // Unlike the customer parser, the non-customer parser also receives the
                // subordinate whose calendar the appointments come from.
                result.Add(NonCustomerActivity.ParseActivityFromXml(element, element.Name.Namespace, subordinate));
            }
            return result;
        }

        /// <summary>
        /// The customer's appointments of the user from the given date on.
        /// </summary>
        internal async Task<IEnumerable<CustomerActivity>> GetNextAppointmentsAsync(Guid sessionId, Users.User user, Customers.Customer customer, DateTime fromDate)
        {
            var result = new List<CustomerActivity>();
            var url = GetUrl("GetNextAppointments") + $"?userId={user.UserInternalId}&customerId={customer.CustomerInternalId}&date={FormatDate(fromDate)}";
            foreach (var element in await GetAppointmentsAsync(sessionId, url))
            {
                result.Add(CustomerActivity.ParseActivityFromXml(element, element.Name.Namespace));
            }
            return result;
        }

        /// <summary>
        /// Deletes the appointment from the calendars of all its attendees.
        /// </summary>
        internal async Task DeleteAppointmentsAsync(Guid sessionId, Activity activity)
        {
            var url = GetUrl("DeleteAppointments") + $"?appointmentId={activity.ActivityInternalId}";
            // The response body is read and discarded, so only a failure status has any effect
            // here.
            await SendAsync(sessionId, url, client => client.DeleteAsync(url));
        }

        private async Task<IEnumerable<XElement>> GetAppointmentsAsync(Guid sessionId, string url)
        {
            // Elements() yields only the root's direct children, so an empty root gives no
            // appointments; a body that is not XML throws XmlException.
            return XElement.Parse(await SendAsync(sessionId, url, client => client.GetAsync(url))).Elements();
        }

        /// <summary>
        /// Throws InternetNotAvailableException without a network, and NetworkCommunicationException
        /// with the status code when the service answers with an error. Returns the response body,
        /// read while the network client is still open.
        /// </summary>
        private async Task<string> SendAsync(Guid sessionId, string requestUri, Func<INetworkClient, Task<IHttpResponseMessage>> send)
        {
            // This is checked before any client is created, so an offline call fails without using
            // the factory.
            if (!NetworkConnectivityRepository.GetIsNetworkAvailable())
            {
                throw new InternetNotAvailableException();
            }

            // Both factory arguments are null, and the client stays open until the body has been
            // read.
            using (var httpClient = ApplicationSessionContext.Instance.NetworkClientFactory.Create(null, null))
            {
                httpClient.AddSessionIdToRequestHeader(sessionId.ToString());
                httpClient.AddDefaultRequestHeader("Accept", "application/xml");
                // The lambda picks the HTTP verb, so GET, POST and DELETE all share the same
                // headers and error handling.
                using (var response = await send(httpClient))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        // The error body becomes the inner exception's message, while the outer
                        // exception carries the status code and the request URI.
                        throw new NetworkCommunicationException(new HttpRequestException(await response.ReadAsStringAsync()),
                                                                (int)response.StatusCode,
                                                                requestUri);
                    }
                    // The body has to be read inside both using blocks, because the response and
                    // the client are disposed as soon as they end.
                    return await response.ReadAsStringAsync();
                }
            }
        }

        private string GetUrl(string method)
        {
            // TrimEnd removes every trailing slash, so a base ending in "//" loses both slashes
            // before the path is added.
            return string.Format(ServicePath, _baseUrl.TrimEnd('/'), method);
        }

        private static string FormatDate(DateTime date)
        {
            // The "s" pattern writes yyyy-MM-ddTHH:mm:ss with no offset, so 14:05 becomes
            // T14:05:00; escaping then turns each colon into %3A.
            return Uri.EscapeDataString(date.ToString("s", CultureInfo.InvariantCulture));
        }
    }
}
