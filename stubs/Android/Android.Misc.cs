// Stand-in for the small Android namespaces (Content.PM, Content.Res, Views, Util, Runtime, Security) and Xamarin.Android.Net: enums, attributes, logging to the console, and the key chain read from PKCS12 files under the root folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Android.Content;

namespace Android.Content.PM
{
    [Flags]
    public enum ForegroundService
    {
        None = 0,
        TypeDataSync = 1,
        DataSync = 1,
        TypeLocation = 8,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 16,
        KeyboardHidden = 32,
        Orientation = 128,
        ScreenLayout = 256,
        ScreenSize = 1024,
        Density = 4096,
        FontScale = 1073741824,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// The launcher's intent for a package: the MAIN action aimed at that package.
        /// </summary>
        public Intent GetLaunchIntentForPackage(string packageName)
        {
            // Android gives null when the package is not installed or has no launcher activity.
            // Here an intent comes back for any name.
            return new Intent(Intent.ActionMain).SetPackage(packageName);
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
    }

    /// <summary>
    /// The host's display; it has no system bars, so their dimensions are not found.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        public Configuration Configuration
        {
            get { return new Configuration(); }
        }

        public Android.Util.DisplayMetrics DisplayMetrics
        {
            get { return new Android.Util.DisplayMetrics(); }
        }

        /// <summary>
        /// Every name gives 0, the value Android also returns when no such resource exists.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            return 0;
        }

        public int GetDimensionPixelSize(int id)
        {
            throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : Java.Lang.Exception
        {
            public NotFoundException(string message)
                : base(message)
            {
            }
        }
    }
}

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32,
    }
}

namespace Android.Util
{
    /// <summary>
    /// Logcat is the console's error output.
    /// </summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            return Write("D", tag, msg);
        }

        public static int Info(string tag, string msg)
        {
            return Write("I", tag, msg);
        }

        public static int Warn(string tag, string msg)
        {
            return Write("W", tag, msg);
        }

        public static int Error(string tag, string msg)
        {
            return Write("E", tag, msg);
        }

        private static int Write(string priority, string tag, string msg)
        {
            string line = priority + "/" + tag + ": " + msg;
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    [Flags]
    public enum Base64Flags
    {
        Default = 0,
        NoPadding = 1,
        NoWrap = 2,
    }

    public static class Base64
    {
        public static string EncodeToString(byte[] input, Base64Flags flags)
        {
            // Without NoWrap, Android breaks the output into lines of 76 characters. Here the text
            // stays on one line, with only a single newline at the end.
            string result = Convert.ToBase64String(input);
            if ((flags & Base64Flags.NoPadding) != 0)
            {
                result = result.TrimEnd('=');
            }

            return (flags & Base64Flags.NoWrap) != 0 ? result : result + "\n";
        }

        public static byte[] Decode(string input, Base64Flags flags)
        {
            // The flags are ignored, and Convert.FromBase64String throws a FormatException for
            // input whose '=' padding was stripped. Android decodes such input, so text made with
            // NoPadding does not round-trip here.
            return Convert.FromBase64String(input.Trim());
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    /// <summary>
    /// Resource ids are fixed at build time on the host; there is nothing to update.
    /// </summary>
    public static class ResourceIdManager
    {
        public static void UpdateIdValues()
        {
        }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        internal static void Raise(Exception exception)
        {
            UnhandledExceptionRaiser?.Invoke(null, new RaiseThrowableEventArgs(exception));
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }

        public bool Handled { get; set; }
    }
}

namespace Android.Security
{
    /// <summary>
    /// The device's key chain: keychain/&lt;alias&gt;.p12 under the root folder (no password).
    /// </summary>
    public static class KeyChain
    {
        public static Java.Security.IPrivateKey GetPrivateKey(Context context, string alias)
        {
            X509Certificate2Collection collection = Load(alias);
            if (collection == null)
            {
                return null;
            }

            foreach (X509Certificate2 certificate in collection)
            {
                if (certificate.HasPrivateKey)
                {
                    return new Java.Security.PrivateKey(certificate);
                }
            }

            return null;
        }

        /// <summary>
        /// The chain starts with the certificate that has the key.
        /// </summary>
        public static Java.Security.Cert.X509Certificate[] GetCertificateChain(Context context, string alias)
        {
            X509Certificate2Collection collection = Load(alias);
            if (collection == null)
            {
                return null;
            }

            var result = new List<Java.Security.Cert.X509Certificate>();
            foreach (X509Certificate2 certificate in collection)
            {
                var item = new Java.Security.Cert.X509Certificate(certificate);
                if (certificate.HasPrivateKey)
                {
                    result.Insert(0, item);
                }
                else
                {
                    result.Add(item);
                }
            }

            return result.ToArray();
        }

        private static X509Certificate2Collection Load(string alias)
        {
            string path = Path.Combine(Android.App.Application.RootFolder, "keychain", alias + ".p12");
            if (!File.Exists(path))
            {
                return null;
            }

            return X509CertificateLoader.LoadPkcs12CollectionFromFile(path, null, X509KeyStorageFlags.Exportable);
        }
    }
}

namespace Xamarin.Android.Net
{
    /// <summary>
    /// The platform's HttpClient handler: the .NET one.
    /// </summary>
    public class AndroidClientHandler : System.Net.Http.HttpClientHandler
    {
    }
}
