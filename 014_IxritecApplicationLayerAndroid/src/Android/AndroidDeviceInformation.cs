/*
 * Reports device facts for the app. The Android ID from secure settings serves as the serial
 * number. A readable device name is built from the build manufacturer and model and, from API
 * level 25, the user-set device name. The OS text gives the release and the SDK level.
 */
using Ixritec.ApplicationLayer.Core;
using Android.Provider;
using Android.App;
using System.Runtime.CompilerServices;
using Java.Lang;

namespace Ixritec.ApplicationLayer.Android.Android
{
    public class AndroidDeviceInformation : IDeviceInformation
    {
        public string DeviceSerialNumber
        {
            get => Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId);
        }

        public string DeviceType
        {
            get
            {
                string manufacturer = global::Android.OS.Build.Manufacturer;
                string model = global::Android.OS.Build.Model;
                string device = null;

                // The global device_name setting is read only from API level 25, and its first
                // letter is upper-cased.
                if ((int)global::Android.OS.Build.VERSION.SdkInt >= 25)
                {
                    var deviceName = Settings.Global.GetString(Application.Context.ContentResolver, "device_name");
                    device = (deviceName != null) ? deviceName[0].ToString().ToUpper() + deviceName.Substring(1) : null;
                }

                var sb = new StringBuilder();
                if (manufacturer == null || model == null)
                {
                    // With no manufacturer, the result is the device name followed by the model in
                    // parentheses. With no model, it is the manufacturer followed by the device
                    // name.
                    if (manufacturer == null)
                    {
                        if (device != null && !string.IsNullOrEmpty(device))
                        {
                            sb.Append(device).Append(" ");
                        }

                        sb.Append("(").Append(model).Append(")");
                    }
                    else
                    {
                        sb.Append(manufacturer);

                        if (device != null && !string.IsNullOrEmpty(device))
                        {
                            sb.Append(" ").Append(device);
                        }
                    }
                }
                else
                {
                    // When the model already starts with the manufacturer, the manufacturer is not
                    // repeated. For example, manufacturer "Maker", model "Maker M1" and device
                    // name "Desk" give "Maker M1 Desk ", with a trailing space. Otherwise the
                    // model goes last in parentheses, as in "Maker Desk (M1)".
                    if (model.StartsWith(manufacturer))
                    {
                        sb.Append(model).Append(" ");

                        if (device != null && !string.IsNullOrEmpty(device))
                        {
                            sb.Append(device).Append(" ");
                        }
                    }
                    else
                    {
                        sb.Append(manufacturer).Append(" ");                      

                        if (device != null && !string.IsNullOrEmpty(device))
                        {
                            sb.Append(device).Append(" ");
                        }
                        sb.Append("(").Append(model).Append(")");
                    }

                }

                // Set first letter to upper case.
                return sb.ToString()[0]
                  .ToString().ToUpper()[0] + sb.ToString().Substring(1);
            }
        }

        public string DeviceOperationSystem
        {
            get
            {
                var device = global::Android.OS.Build.VERSION.Release ?? "?";
                var api = global::Android.OS.Build.VERSION.SdkInt;
                
                // An unknown release shows as "?", for example "Android ? (SDK 30)".
                return string.Format("Android {0} (SDK {1})", device, (int)api);
            }
        }
    }
}
