/*
 * Reads SQL scripts embedded as manifest resources in this assembly. Two scripts have fixed names,
 * and GetScript takes any full resource name. Every read goes through GetResourceStream, which
 * turns a missing resource into a FileNotFoundException that carries the requested name. Each
 * reader is disposed once the whole text has been read.
 */
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Reads the SQL scripts embedded in this assembly.
    /// </summary>
    internal class ScriptGetter
    {
        private const string CreateSyncTablesScriptName = "Ixritec.ApplicationLayer.DB.createSyncTables.sql";
        private const string BeforeUpgradeScriptName = "Ixritec.ApplicationLayer.DB.beforeUpgrade.sql";

        internal async Task<string> GetCreateSyncTableScriptAsync()
        {
            // Only the sync-table script is read asynchronously; GetScript blocks until its script
            // is read.
            using (var reader = new StreamReader(GetResourceStream(CreateSyncTablesScriptName)))
            {
                return await reader.ReadToEndAsync();
            }
        }

        internal string GetBeforeUpgradeScript()
        {
            return GetScript(BeforeUpgradeScriptName);
        }

        /// <summary>
        /// scriptName is the full manifest resource name.
        /// </summary>
        internal string GetScript(string scriptName)
        {
            using (var reader = new StreamReader(GetResourceStream(scriptName)))
            {
                return reader.ReadToEnd();
            }
        }

        private Stream GetResourceStream(string resourceName)
        {
            // The manifest lookup is case-sensitive and needs the full name, namespace prefix
            // included, as in the constants above.
            var stream = typeof(ScriptGetter).GetTypeInfo().Assembly.GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new FileNotFoundException("Embedded script not found.", resourceName);
            }
            return stream;
        }
    }
}
