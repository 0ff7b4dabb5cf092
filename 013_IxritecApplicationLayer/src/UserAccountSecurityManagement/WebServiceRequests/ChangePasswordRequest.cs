/*
 * Holds the user id plus the old and new passwords, and serializes them as the XML body that
 * ChangePassword posts to the service.
 */
using System;

using System.Xml.Linq;

namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement.WebServiceRequests
{
    internal class ChangePasswordRequest
    {
        internal ChangePasswordRequest(int userInternalId,
                                       string oldPassword,
                                       string newPassword)
        {
            UserInternalId = userInternalId;
            OldPassword = oldPassword;
            NewPassword = newPassword;
        }

        internal int UserInternalId { get; private set; }

        internal string OldPassword { get; private set; }

        internal string NewPassword { get; private set; }

        internal string ToXmlString()
        {
            XDocument document = new XDocument(new XElement("ChangePasswordRequest",
                                                             new XElement("UserInternalId", UserInternalId),
                                                             new XElement("OldPassword", OldPassword),
                                                             new XElement("NewPassword", NewPassword)));
            // The declaration is prepended as text because XDocument.ToString leaves it out; LINQ
            // to XML escapes markup characters in the password values.
            return new XDeclaration("1.0",
                                    "UTF-8",
                                    null).ToString() + Environment.NewLine + document;
        }
    }
}
