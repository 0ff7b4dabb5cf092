// Stand-in for the sign-in service (WebConsole/api/PasswordPolicyManager) and the login report (WebConsole/IgnitionApi/Users/api/Users/LogUserLogin): users, password policy and sessions in data/security.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal class PasswordPolicyService
    {
        private const string BasePath = "/WebConsole/api/PasswordPolicyManager";
        private const string LogUserLoginPath = "/WebConsole/IgnitionApi/Users/api/Users/LogUserLogin";
        private const string ExpirationDateFormat = "yyyy-MM-ddTHH:mm:ss";

        public class User
        {
            public int UserInternalId { get; set; }
            public string LoginName { get; set; }
            public string Password { get; set; }
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public bool UserActive { get; set; } = true;
            public bool AccountActive { get; set; } = true;
            public bool FederatedLogin { get; set; }
            public DateTime? PasswordChanged { get; set; }
            /// <summary>
            /// Earlier passwords, newest first (the current one is not in it).
            /// </summary>
            public List<string> PasswordHistory { get; set; } = new List<string>();
            public int FailedAttempts { get; set; }
            public DateTime? LockedUntil { get; set; }
        }

        public class Policy
        {
            public bool PasswordPolicyActive { get; set; }
            public int PasswordValidityInDays { get; set; }
            public int NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew { get; set; }
            public int PasswordMinLength { get; set; }
            public bool PasswordHasToHaveMixedCaseOfLetters { get; set; }
            public bool PasswordHasToContainAtLeastOneNumber { get; set; }
            public bool PasswordHasToContainAtLeastOneSpecialCharacter { get; set; }
            /// <summary>
            /// Wrong passwords in a row before the account is locked; 0 never locks.
            /// </summary>
            public int MaxFailedAttempts { get; set; } = 5;
            public int AccountLockedSeconds { get; set; } = 600;
            /// <summary>
            /// False answers sign-in with 405 (configuration without password sign-in).
            /// </summary>
            public bool PasswordLoginSupported { get; set; } = true;
        }

        public class Session
        {
            public int UserInternalId { get; set; }
            public DateTime Created { get; set; }
        }

        private readonly string _dataFolder;
        private readonly string _usersPath;
        private readonly string _policyPath;

        public PasswordPolicyService(string dataFolder)
        {
            _dataFolder = dataFolder;
            _usersPath = Path.Combine(dataFolder, "security", "users.json");
            _policyPath = Path.Combine(dataFolder, "security", "policy.json");
        }

        public static string SessionsPath(string dataFolder)
        {
            return Path.Combine(dataFolder, "security", "sessions.json");
        }

        public void Map(WebApplication app)
        {
            app.MapGet(BasePath + "/GetPasswordPolicySettings", GetPasswordPolicySettingsAsync);
            app.MapPost(BasePath + "/Authenticate", AuthenticateAsync);
            app.MapGet(BasePath + "/GetToken", GetTokenAsync);
            app.MapPost(BasePath + "/ChangePassword", ChangePasswordAsync);
            app.MapPost(LogUserLoginPath, LogUserLoginAsync);
        }

        private Task GetPasswordPolicySettingsAsync(HttpContext context)
        {
            Policy policy;
            lock (DataFiles.Lock)
            {
                policy = DataFiles.Read<Policy>(_policyPath);
            }
            return WriteXmlAsync(context, new XElement("Configuration",
                new XElement("PasswordPolicyActive", policy.PasswordPolicyActive),
                new XElement("PasswordValidityInDays", policy.PasswordValidityInDays),
                new XElement("NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew", policy.NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew),
                new XElement("PasswordMinLength", policy.PasswordMinLength),
                new XElement("PasswordHasToHaveMixedCaseOfLetters", policy.PasswordHasToHaveMixedCaseOfLetters),
                new XElement("PasswordHasToContainAtLeastOneNumber", policy.PasswordHasToContainAtLeastOneNumber),
                new XElement("PasswordHasToContainAtLeastOneSpecialCharacter", policy.PasswordHasToContainAtLeastOneSpecialCharacter)));
        }

        /// <summary>
        /// LoginRequest { LoginName, Password } → Token; 403 with the reason headers, 405, 429.
        /// </summary>
        private async Task AuthenticateAsync(HttpContext context)
        {
            var request = XDocument.Parse(await ReadTextAsync(context)).Root;
            string login = (string)request.Element("LoginName");
            string password = (string)request.Element("Password");
            XElement token = null;
            lock (DataFiles.Lock)
            {
                var policy = DataFiles.Read<Policy>(_policyPath);
                var users = DataFiles.Read<List<User>>(_usersPath);
                var user = users.FirstOrDefault(x => string.Equals(x.LoginName, login, StringComparison.OrdinalIgnoreCase));
                if (!policy.PasswordLoginSupported)
                {
                    context.Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
                }
                else if (user == null)
                {
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                }
                else if (user.FederatedLogin)
                {
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                    context.Response.Headers["Ixritec-FederatedAuthenticationNeeded"] = "true";
                }
                else if (!IsLocked(context, user) && CheckPassword(context, policy, user, password))
                {
                    if (!user.UserActive)
                    {
                        context.Response.StatusCode = StatusCodes.Status403Forbidden;
                        context.Response.Headers["Ixritec-NotActiveUser"] = "true";
                        context.Response.Headers["Ixritec-NotActiveUserId"] = user.UserInternalId.ToString(CultureInfo.InvariantCulture);
                    }
                    else if (!user.AccountActive)
                    {
                        context.Response.StatusCode = StatusCodes.Status403Forbidden;
                        context.Response.Headers["Ixritec-NotActiveUserAccount"] = "true";
                    }
                    else
                    {
                        token = CreateSession(policy, user);
                    }
                }
                DataFiles.Write(_usersPath, users);
            }
            if (token != null)
            {
                await WriteXmlAsync(context, token);
            }
        }

        /// <summary>
        /// A new token for the session of the SessionId header: 403 for an unknown session or an
        /// inactive user, 410 when the password changed after the session began.
        /// </summary>
        private async Task GetTokenAsync(HttpContext context)
        {
            Guid sessionId;
            XElement token = null;
            lock (DataFiles.Lock)
            {
                var sessions = DataFiles.Read<Dictionary<Guid, Session>>(SessionsPath(_dataFolder));
                Session session;
                User user = null;
                if (Guid.TryParse(context.Request.Headers["SessionId"], out sessionId) && sessions.TryGetValue(sessionId, out session))
                {
                    user = DataFiles.Read<List<User>>(_usersPath).FirstOrDefault(x => x.UserInternalId == session.UserInternalId);
                    if (user != null && user.PasswordChanged > session.Created)
                    {
                        context.Response.StatusCode = StatusCodes.Status410Gone;
                        return;
                    }
                }
                if (user == null || !user.UserActive || !user.AccountActive)
                {
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                    if (user != null && !user.UserActive)
                    {
                        context.Response.Headers["Ixritec-NotActiveUser"] = "true";
                        context.Response.Headers["Ixritec-NotActiveUserId"] = user.UserInternalId.ToString(CultureInfo.InvariantCulture);
                    }
                    return;
                }
                token = CreateToken(sessionId, DataFiles.Read<Policy>(_policyPath), user);
            }
            await WriteXmlAsync(context, token);
        }

        /// <summary>
        /// ChangePasswordRequest { UserInternalId, OldPassword, NewPassword } → Token of a new
        /// session; 403/429 for a wrong old password, 422 with the broken policy rules.
        /// </summary>
        private async Task ChangePasswordAsync(HttpContext context)
        {
            var request = XDocument.Parse(await ReadTextAsync(context)).Root;
            int userInternalId = (int)request.Element("UserInternalId");
            string oldPassword = (string)request.Element("OldPassword");
            string newPassword = (string)request.Element("NewPassword") ?? string.Empty;
            XElement answer = null;
            lock (DataFiles.Lock)
            {
                var policy = DataFiles.Read<Policy>(_policyPath);
                var users = DataFiles.Read<List<User>>(_usersPath);
                var user = users.FirstOrDefault(x => x.UserInternalId == userInternalId);
                if (user == null)
                {
                    context.Response.StatusCode = StatusCodes.Status403Forbidden;
                }
                else if (!IsLocked(context, user) && CheckPassword(context, policy, user, oldPassword))
                {
                    var errors = GetPolicyErrors(policy, user, newPassword);
                    if (errors.HasElements)
                    {
                        context.Response.StatusCode = StatusCodes.Status422UnprocessableEntity;
                        answer = new XElement("ChangePasswordRequestFailure", errors);
                    }
                    else
                    {
                        user.PasswordHistory.Insert(0, user.Password);
                        user.PasswordHistory = user.PasswordHistory.Take(Math.Max(policy.NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew, 0)).ToList();
                        user.Password = newPassword;
                        user.PasswordChanged = DateTime.UtcNow;
                        answer = CreateSession(policy, user);
                    }
                }
                DataFiles.Write(_usersPath, users);
            }
            if (answer != null)
            {
                await WriteXmlAsync(context, answer);
            }
        }

        /// <summary>
        /// Keeps the login report (JSON body) of the session's user in data/security/logins.log, one line each.
        /// </summary>
        private async Task LogUserLoginAsync(HttpContext context)
        {
            var session = DataFiles.GetSession(_dataFolder, context);
            if (session == null)
            {
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                return;
            }
            var report = JsonDocument.Parse(await ReadTextAsync(context)).RootElement;
            var line = JsonSerializer.Serialize(new { session.UserInternalId, SessionId = context.Request.Headers["SessionId"].ToString(), Report = report });
            lock (DataFiles.Lock)
            {
                File.AppendAllText(Path.Combine(_dataFolder, "security", "logins.log"), line + Environment.NewLine);
            }
        }

        /// <summary>
        /// 429 with the seconds left (AccountLocked header) while the account is locked.
        /// </summary>
        private static bool IsLocked(HttpContext context, User user)
        {
            if (user.LockedUntil == null || user.LockedUntil <= DateTime.UtcNow)
            {
                return false;
            }
            context.Response.StatusCode = StatusCodes.Status429TooManyRequests;
            context.Response.Headers["AccountLocked"] = ((int)Math.Ceiling((user.LockedUntil.Value - DateTime.UtcNow).TotalSeconds)).ToString(CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// A wrong password counts an attempt: 403 with AttemptsLeft, or 429 when that was the last one.
        /// </summary>
        private static bool CheckPassword(HttpContext context, Policy policy, User user, string password)
        {
            if (user.Password == password)
            {
                user.FailedAttempts = 0;
                user.LockedUntil = null;
                return true;
            }
            user.FailedAttempts++;
            if (policy.MaxFailedAttempts > 0 && user.FailedAttempts >= policy.MaxFailedAttempts)
            {
                user.FailedAttempts = 0;
                user.LockedUntil = DateTime.UtcNow.AddSeconds(policy.AccountLockedSeconds);
                return !IsLocked(context, user);
            }
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            if (policy.MaxFailedAttempts > 0)
            {
                context.Response.Headers["AttemptsLeft"] = (policy.MaxFailedAttempts - user.FailedAttempts).ToString(CultureInfo.InvariantCulture);
            }
            return false;
        }

        private static XElement GetPolicyErrors(Policy policy, User user, string password)
        {
            var errors = new XElement("Errors");
            if (!policy.PasswordPolicyActive)
            {
                return errors;
            }
            var count = policy.NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew;
            if (count > 0 && new[] { user.Password }.Concat(user.PasswordHistory).Take(count).Contains(password))
            {
                errors.Add(new XElement("MatchingHistoricalPasswordFound", new XElement("NumberOfPreviousPasswordsThatHaveToBeDifferentThanNew", count)));
            }
            if (password.Length < policy.PasswordMinLength)
            {
                errors.Add(new XElement("PasswordTooShort", new XElement("MinLength", policy.PasswordMinLength)));
            }
            if (policy.PasswordHasToHaveMixedCaseOfLetters && !(password.Any(char.IsUpper) && password.Any(char.IsLower)))
            {
                errors.Add(new XElement("MissingLettersWithMixedCase"));
            }
            if (policy.PasswordHasToContainAtLeastOneNumber && !password.Any(char.IsDigit))
            {
                errors.Add(new XElement("MissingAtLeastOneNumber"));
            }
            if (policy.PasswordHasToContainAtLeastOneSpecialCharacter && password.All(char.IsLetterOrDigit))
            {
                errors.Add(new XElement("MissingAtLeastOneSpecialCharacter"));
            }
            return errors;
        }

        private XElement CreateSession(Policy policy, User user)
        {
            var sessionId = Guid.NewGuid();
            var path = SessionsPath(_dataFolder);
            var sessions = DataFiles.Read<Dictionary<Guid, Session>>(path);
            sessions[sessionId] = new Session { UserInternalId = user.UserInternalId, Created = DateTime.UtcNow };
            DataFiles.Write(path, sessions);
            return CreateToken(sessionId, policy, user);
        }

        /// <summary>
        /// The token expires with the password (policy validity days after its change), else never.
        /// </summary>
        private static XElement CreateToken(Guid sessionId, Policy policy, User user)
        {
            string expiration = policy.PasswordPolicyActive && policy.PasswordValidityInDays > 0
                ? (user.PasswordChanged ?? DateTime.UtcNow).AddDays(policy.PasswordValidityInDays).ToString(ExpirationDateFormat, CultureInfo.InvariantCulture)
                : string.Empty;
            return new XElement("Token",
                new XElement("SessionId", sessionId),
                new XElement("UserInternalId", user.UserInternalId),
                new XElement("ExpirationDate", expiration));
        }

        private static async Task<string> ReadTextAsync(HttpContext context)
        {
            using (var reader = new StreamReader(context.Request.Body))
            {
                return await reader.ReadToEndAsync();
            }
        }

        private static Task WriteXmlAsync(HttpContext context, XElement element)
        {
            context.Response.ContentType = "application/xml";
            return context.Response.WriteAsync(new XDeclaration("1.0", "UTF-8", null) + Environment.NewLine + element);
        }
    }
}
