// Stand-in helpers: JSON state files in the data folder, and the user a request's SessionId header belongs to (sessions kept by the sign-in stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    internal static class DataFiles
    {
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { WriteIndented = true, PropertyNameCaseInsensitive = true };

        /// <summary>
        /// Guards every read-modify-write of the files here, across the services.
        /// </summary>
        public static readonly object Lock = new object();

        public static T Read<T>(string path) where T : new()
        {
            return File.Exists(path) ? JsonSerializer.Deserialize<T>(File.ReadAllText(path), Options) ?? new T() : new T();
        }

        public static void Write<T>(string path, T value)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonSerializer.Serialize(value, Options));
        }

        /// <summary>
        /// The session of the request's SessionId header, or null when there is none or it is unknown.
        /// </summary>
        public static PasswordPolicyService.Session GetSession(string dataFolder, HttpContext context)
        {
            return GetSession(dataFolder, context.Request.Headers["SessionId"].ToString());
        }

        public static PasswordPolicyService.Session GetSession(string dataFolder, string sessionIdText)
        {
            Guid sessionId;
            if (!Guid.TryParse(sessionIdText, out sessionId))
            {
                return null;
            }
            Dictionary<Guid, PasswordPolicyService.Session> sessions;
            lock (Lock)
            {
                sessions = Read<Dictionary<Guid, PasswordPolicyService.Session>>(PasswordPolicyService.SessionsPath(dataFolder));
            }
            PasswordPolicyService.Session session;
            return sessions.TryGetValue(sessionId, out session) ? session : null;
        }
    }
}
