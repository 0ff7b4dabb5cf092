/*
 * Represents a session token from the service with an optional expiration, and converts it to and
 * from XML. FromXmlString and ToXmlString share element names and the format yyyy-MM-ddTHH:mm:ss,
 * so a written token reads back with its sub-second precision dropped. Both IsValid and
 * DaysUntilExpiration treat the stored expiration as UTC.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml.Linq;

using Ixritec.ApplicationLayer.Core;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement
{
    internal class Token
    {
        private DateTime? _expirationDate;
        private const string RootElementName = "Token";
        private const string UserInternalIdElementName = "UserInternalId";
        private const string SessionIdElementName = "SessionId";
        private const string ExpirationDateElementName = "ExpirationDate";
        private const string ExpirationDateFormat = "yyyy-MM-ddTHH:mm:ss";

        private Token(Guid sessionId,
                      int userInternalId,
                      DateTime? expirationDate)
        {
            SessionId = sessionId;
            UserInternalId = userInternalId;
            _expirationDate = expirationDate;
        }

        internal Guid SessionId { get; private set; }

        internal int UserInternalId { get; private set; }

        internal DateTime? ExpirationDate
        {
            get
            {
                return _expirationDate;
            }

            // Only the setter is guarded: it throws InvalidOperationException unless federated
            // login is on in the application session, while the constructor sets the backing field
            // without that check.
            set
            {
                if (!ApplicationSessionContext.Instance.IsFederatedLoginOn)
                {
                    throw new InvalidOperationException("This operation is allowed only for FederatedLogin.");
                }

                _expirationDate = value;
            }
        }

        /// <summary>
        /// Counts whole calendar days between the local date of the expiration and the date from
        /// CurrentDateTime, or gives null without an expiration. An expiration on the next local
        /// day gives 1 even if only an hour remains; a past date gives a negative count.
        /// </summary>
        internal int? DaysUntilExpiration
        {
            get
            {
                int? daysUntilExpiration = null;

                if (ExpirationDate.HasValue)
                {
                    var utcTime = DateTime.SpecifyKind(ExpirationDate.Value, DateTimeKind.Utc);
                    daysUntilExpiration = (utcTime.ToLocalTime().Date - CurrentDateTime.Instance.Get().Date).Days; 
                }

                return daysUntilExpiration;
            }
        }

        /// <summary>
        /// A token without an expiration is always valid; otherwise the stored value is compared
        /// directly with DateTime.UtcNow.
        /// </summary>
        internal bool IsValid()
        {
            if (ExpirationDate.HasValue)
                return ExpirationDate.Value > DateTime.UtcNow;
            else
                return true;
        }

        internal static Token FromXmlString(string xml)
        {
            XElement rootElement = XDocument.Load(new StringReader(xml))
                                            .Element(RootElementName);
            int userInternalId = int.Parse(rootElement.Element(UserInternalIdElementName).Value);
            Guid sessionId = Guid.Parse(rootElement.Element(SessionIdElementName).Value);
            // A missing or empty element yields null, which matches the empty element ToXmlString
            // writes for null. Any other text must match the format exactly, or ParseExact throws
            // FormatException.
            DateTime? expirationDate = (rootElement.Element(ExpirationDateElementName) != null && !string.IsNullOrEmpty(rootElement.Element(ExpirationDateElementName).Value))
                                       ? (DateTime?)DateTime.ParseExact(rootElement.Element(ExpirationDateElementName).Value, ExpirationDateFormat, CultureInfo.InvariantCulture)
                                       : null;

            return new Token(sessionId,
                             userInternalId,
                             expirationDate);
        }

        internal string ToXmlString()
        {
            XDocument document = new XDocument(new XElement(RootElementName,
                                                             new XElement(SessionIdElementName, SessionId.ToString()),
                                                             new XElement(UserInternalIdElementName, UserInternalId.ToString(CultureInfo.InvariantCulture)),
                                                             new XElement(ExpirationDateElementName, !ExpirationDate.HasValue ? string.Empty : ExpirationDate.Value.ToString(ExpirationDateFormat, CultureInfo.InvariantCulture))));
            // XDocument.ToString omits the declaration, so it is prepended by hand.
            return new XDeclaration("1.0",
                                    "UTF-8",
                                    null).ToString() + Environment.NewLine + document;
        }
    }
}
