// Stand-in for the activity calendar planning service (WebConsole/Addons/ActivityCalendarPlanningService/ActivityCalendarPlanningService.svc): the shared appointments in data/calendar/appointments.xml.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class ActivityCalendarPlanningService
    {
        private const string BasePath = "/WebConsole/Addons/ActivityCalendarPlanningService/ActivityCalendarPlanningService.svc";
        private static readonly XNamespace Namespace = "http://schemas.ixritec.com/ActivityPlanning/v42";
        private static readonly XNamespace SystemNamespace = "http://schemas.datacontract.org/2004/07/System";
        private static readonly XNamespace DtosNamespace = "http://schemas.datacontract.org/2004/07/ActivityCalendarPlanning.Web.Dtos";
        private static readonly XNamespace SerializationNamespace = "http://schemas.microsoft.com/2003/10/Serialization/";

        /// <summary>
        /// Elements the client reads without checking that they are there; a saved appointment
        /// gets the missing ones empty.
        /// </summary>
        private static readonly string[] CustomerActivityElements =
        {
            "ReservedInteger", "Type", "CustomerId", "CancelReason", "Codelist1", "Codelist2", "Codelist3", "Codelist4", "Codelist5", "Codelist6",
            "NoOrderReason", "Purpose", "TypeName", "CustomerInfo", "Description", "Note", "RealId", "ReservedText", "ReservedDecimal"
        };
        private static readonly string[] NonCustomerActivityElements = { "Type", "Purpose", "TypeName", "Description", "Note", "RealId" };

        private readonly string _dataFolder;
        private readonly string _appointmentsPath;

        public ActivityCalendarPlanningService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _appointmentsPath = Path.Combine(dataFolder, "calendar", "appointments.xml");
        }

        public void Map(WebApplication app)
        {
            app.MapPost(BasePath + "/SaveActivity", SaveActivityAsync);
            app.MapGet(BasePath + "/GetCustomerActivities", context => GetAppointmentsAsync(context, x => IsCustomerActivity(x) && IsOfUser(x, context) && IsInRange(x, context)));
            app.MapGet(BasePath + "/GetNonCustomerActivities", context => GetAppointmentsAsync(context, x => !IsCustomerActivity(x) && IsOfUser(x, context) && IsInRange(x, context)));
            app.MapGet(BasePath + "/GetNextAppointments", context => GetAppointmentsAsync(context, x => IsCustomerActivity(x) && IsOfUser(x, context)
                && (string)x.Element(Namespace + "CustomerId") == context.Request.Query["customerId"].ToString()
                && GetTime(x, "Start") >= GetQueryTime(context, "date")));
            app.MapDelete(BasePath + "/DeleteAppointments", DeleteAppointmentsAsync);
        }

        /// <summary>
        /// Creates (no or unknown Id) or replaces (known Id) the posted Appointment and answers its
        /// id as a serialized int.
        /// </summary>
        private async Task SaveActivityAsync(HttpContext context)
        {
            if (DataFiles.GetSession(_dataFolder, context) == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            var appointment = XElement.Parse(await new StreamReader(context.Request.Body).ReadToEndAsync());
            if (appointment.Name != Namespace + "Appointment" || appointment.Element(Namespace + "Start")?.Element(SystemNamespace + "DateTime") == null
                || appointment.Element(Namespace + "End")?.Element(SystemNamespace + "DateTime") == null || appointment.Element(Namespace + "UserId") == null)
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            foreach (var name in IsCustomerActivity(appointment) ? CustomerActivityElements : NonCustomerActivityElements)
            {
                if (appointment.Element(Namespace + name) == null)
                {
                    appointment.Add(new XElement(Namespace + name, string.Empty));
                }
            }
            if (!IsCustomerActivity(appointment) && appointment.Element(Namespace + "Attendees") == null)
            {
                appointment.Add(new XElement(Namespace + "Attendees", new XAttribute(XNamespace.Xmlns + "a", DtosNamespace)));
            }
            foreach (var name in new[] { "Flags", "Status", "Priority" })
            {
                if (string.IsNullOrEmpty((string)appointment.Element(Namespace + name)))
                {
                    appointment.SetElementValue(Namespace + name, 0);
                }
            }
            int id;
            lock (DataFiles.Lock)
            {
                var appointments = Load();
                if (!int.TryParse((string)appointment.Element(Namespace + "Id"), out id))
                {
                    id = appointments.Elements().Select(x => (int)x.Element(Namespace + "Id")).DefaultIfEmpty(0).Max() + 1;
                }
                appointment.SetElementValue(Namespace + "Id", id);
                appointments.Elements().Where(x => (int)x.Element(Namespace + "Id") == id).Remove();
                appointments.Add(appointment);
                Directory.CreateDirectory(Path.GetDirectoryName(_appointmentsPath));
                appointments.Save(_appointmentsPath);
            }
            context.Response.ContentType = "application/xml";
            await context.Response.WriteAsync(new XElement(SerializationNamespace + "int", id).ToString());
        }

        private async Task GetAppointmentsAsync(HttpContext context, Func<XElement, bool> filter)
        {
            if (DataFiles.GetSession(_dataFolder, context) == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            XElement result;
            lock (DataFiles.Lock)
            {
                result = new XElement(Namespace + "ArrayOfAppointment", Load().Elements().Where(filter).OrderBy(x => GetTime(x, "Start")));
            }
            context.Response.ContentType = "application/xml";
            await context.Response.WriteAsync(result.ToString());
        }

        private Task DeleteAppointmentsAsync(HttpContext context)
        {
            int id;
            if (DataFiles.GetSession(_dataFolder, context) == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
            }
            else if (!int.TryParse(context.Request.Query["appointmentId"], out id))
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
            }
            else
            {
                lock (DataFiles.Lock)
                {
                    var appointments = Load();
                    var found = appointments.Elements().Where(x => (int)x.Element(Namespace + "Id") == id).ToList();
                    if (found.Count == 0)
                    {
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                    }
                    else
                    {
                        found.Remove();
                        appointments.Save(_appointmentsPath);
                    }
                }
            }
            return Task.CompletedTask;
        }

        private XElement Load()
        {
            return File.Exists(_appointmentsPath) ? XElement.Load(_appointmentsPath) : new XElement(Namespace + "ArrayOfAppointment");
        }

        /// <summary>
        /// Non-customer appointments carry their organizer (OrganizedBy).
        /// </summary>
        private static bool IsCustomerActivity(XElement appointment)
        {
            return appointment.Element(Namespace + "OrganizedBy") == null;
        }

        /// <summary>
        /// The appointment's user, or for a non-customer appointment also its organizer or an attendee.
        /// </summary>
        private static bool IsOfUser(XElement appointment, HttpContext context)
        {
            string userId = context.Request.Query["userId"];
            return (string)appointment.Element(Namespace + "UserId") == userId
                || (!IsCustomerActivity(appointment) && ((string)appointment.Element(Namespace + "OrganizedBy") == userId
                    || appointment.Elements(Namespace + "Attendees").Elements(DtosNamespace + "Attendee").Any(x => (string)x.Element(DtosNamespace + "AttendeeId") == userId)));
        }

        /// <summary>
        /// Appointments overlapping the asked start..end (local times).
        /// </summary>
        private static bool IsInRange(XElement appointment, HttpContext context)
        {
            return GetTime(appointment, "Start") < GetQueryTime(context, "end") && GetTime(appointment, "End") > GetQueryTime(context, "start");
        }

        private static DateTime GetTime(XElement appointment, string name)
        {
            return DateTime.Parse((string)appointment.Element(Namespace + name).Element(SystemNamespace + "DateTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private static DateTime GetQueryTime(HttpContext context, string name)
        {
            DateTime time;
            return DateTime.TryParse(context.Request.Query[name], CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal | DateTimeStyles.AdjustToUniversal, out time) ? time : DateTime.MinValue;
        }
    }
}
