/*
 * Plain mutable data holder for one cookie: its name, domain, path and value, plus the HttpOnly
 * and Secure flags.
 */
namespace Ixritec.ApplicationLayer.Monitorings.Data
{
    public class CookieInfo
    {
        public string Name { get; set; }
        public string Domain { get; set; }
        public string Path { get; set; }
        public bool HttpOnly { get; set; }
        public bool Secure { get; set; }
        public string Value { get; set; }
    }
}
