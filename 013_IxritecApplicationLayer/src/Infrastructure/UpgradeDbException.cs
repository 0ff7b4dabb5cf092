using System;

namespace Ixritec.ApplicationLayer.Infrastructure
{
    /// <summary>
    /// Database upgrade failed; FileName names the script or phase that was running.
    /// </summary>
    public class UpgradeDbException : Exception
    {
        public UpgradeDbException(string fileName, Exception innerException)
            : base(string.Format("Database upgrade failed in {0}.", fileName), innerException)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }
    }
}
