namespace AndroidPushNotificationService
{
    public partial class Resource
    {
        public partial class Styleable
        {
            private Styleable()
            {
            }
        }
        public class Xml
        {
            public static int file_provider_paths = 2131820544;

            public static int image_share_filepaths = 2131820545;

            public static int network_security_config = 2131820546;

            public static int network_security_config_ocb = 2131820547;

            public static int remui_file_paths = 2131820548;

            public static int standalone_badge = 2131820549;

            public static int standalone_badge_gravity_bottom_end = 2131820550;

            public static int standalone_badge_gravity_bottom_start = 2131820551;

            public static int standalone_badge_gravity_top_start = 2131820552;

            public static int standalone_badge_offset = 2131820553;

            public static int xamarin_essentials_fileprovider_file_paths = 2131820554;
            
            static Xml()
            {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Xml()
            {
            }
        }
    }
}
