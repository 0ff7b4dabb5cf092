// Stand-in for the Zebra SDK's SGD settings commands (a device): SET sends the setvar command and keeps
// the value; GET answers from the printer's settings, read from the file ZEBRA_PRINTER_SETTINGS names
// (name=value lines), or "?" for a setting the printer does not have.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Zebra.Sdk.Comm;

namespace Zebra.Sdk.Printer
{
    public static class SGD
    {
        private static Dictionary<string, string> _settings;

        private static Dictionary<string, string> Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    var path = Environment.GetEnvironmentVariable("ZEBRA_PRINTER_SETTINGS");
                    if (!string.IsNullOrEmpty(path) && File.Exists(path))
                    {
                        foreach (var line in File.ReadAllLines(path))
                        {
                            int split = line.IndexOf('=');
                            if (split > 0)
                            {
                                _settings[line.Substring(0, split).Trim()] = line.Substring(split + 1).Trim();
                            }
                        }
                    }
                }
                return _settings;
            }
        }

        public static void SET(string setting, string value, Connection printerConnection)
        {
            printerConnection.Write(Encoding.ASCII.GetBytes($"! U1 setvar \"{setting}\" \"{value}\"\r\n"));
            lock (Settings)
            {
                Settings[setting] = value;
            }
        }

        public static string GET(string setting, Connection printerConnection)
        {
            lock (Settings)
            {
                return Settings.TryGetValue(setting, out var value) ? value : "?";
            }
        }
    }
}
