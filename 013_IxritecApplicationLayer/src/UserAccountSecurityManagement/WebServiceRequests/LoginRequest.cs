namespace Ixritec.ApplicationLayer.UserAccountSecurityManagement.WebServiceRequests
{
    using System;
    using System.Xml.Linq;

    /// <summary>
    /// Reprezentuje požadavek na přihlášení uživatele.
    /// </summary>
    internal class LoginRequest
    {
        /// <summary>
        /// Inicializuje novou instanci <see cref="LoginRequest"/>.
        /// </summary>
        /// <param name="login">Obsahuje uživatelské jméno.</param>
        /// <param name="password">Obsahuje přístupové heslo.</param>
        internal LoginRequest(string login, string password)
        {
            this.Login = login;
            this.Password = password;
        }

        /// <summary>
        /// Získá uživatelské jméno.
        /// </summary>
        internal string Login { get; private set; }

        /// <summary>
        /// Získá přístupové heslo.
        /// </summary>
        internal string Password { get; private set; }

        /// <summary>
        /// Převede požadavek na XML řetězec.
        /// </summary>
        /// <returns>Vrací XML řetězec.</returns>
        internal string ToXmlString()
        {
            // XElement escapes the login and password as text content, so characters such as < or
            // & in a password do not break the XML.
            var xdocument = new XDocument(new XElement("LoginRequest", new XElement("LoginName", this.Login), new XElement("Password", this.Password)));
            // XDocument.ToString() omits the declaration, so it is built separately and prepended;
            // the encoding attribute only labels the text and does not encode anything here.
            string declaration = new XDeclaration("1.0", "UTF-8", null).ToString();

            // The declaration and the document are separated by a platform-dependent newline.
            return declaration + Environment.NewLine + xdocument;
        }
    }
}
