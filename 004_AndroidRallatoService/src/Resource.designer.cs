#pragma warning disable 1591

namespace AndroidRallatoService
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
					// aapt resource value: 0x7f110000
			public static int file_provider_paths = 2131820544;
					// aapt resource value: 0x7f110001
			public static int image_share_filepaths = 2131820545;
					// aapt resource value: 0x7f110002
			public static int network_security_config = 2131820546;
					// aapt resource value: 0x7f110003
			public static int network_security_config_ocb = 2131820547;
					// aapt resource value: 0x7f110004
			public static int remui_file_paths = 2131820548;
					// aapt resource value: 0x7f110005
			public static int standalone_badge = 2131820549;
					// aapt resource value: 0x7f110006
			public static int standalone_badge_gravity_bottom_end = 2131820550;
					// aapt resource value: 0x7f110007
			public static int standalone_badge_gravity_bottom_start = 2131820551;
					// aapt resource value: 0x7f110008
			public static int standalone_badge_gravity_top_start = 2131820552;
					// aapt resource value: 0x7f110009
			public static int standalone_badge_offset = 2131820553;
					// aapt resource value: 0x7f11000a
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
#pragma warning restore 1591
