#pragma warning disable 1591

namespace AndroidRemuiService
{
	public partial class Resource
	{
		public partial class Styleable
		{
			/// <summary>
			/// The private constructor leaves Styleable as a holder for generated static members
			/// only; no instance is ever created.
			/// </summary>
			Styleable()
			{
			}
		}
		
		public partial class Xml
		{
			
			// aapt resource value: 0x7f130000
			public static int file_provider_paths = 2131820544;
			
			// aapt resource value: 0x7f130001
			public static int image_share_filepaths = 2131820545;
			
			// aapt resource value: 0x7f130002
			public static int network_security_config = 2131820546;
			
			// aapt resource value: 0x7f130003
			public static int network_security_config_ocb = 2131820547;
			
			// aapt resource value: 0x7f130004
			public static int remui_file_paths = 2131820548;
			
			// aapt resource value: 0x7f130005
			public static int standalone_badge = 2131820549;
			
			// aapt resource value: 0x7f130006
			public static int standalone_badge_gravity_bottom_end = 2131820550;
			
			// aapt resource value: 0x7f130007
			public static int standalone_badge_gravity_bottom_start = 2131820551;
			
			// aapt resource value: 0x7f130008
			public static int standalone_badge_gravity_top_start = 2131820552;
			
			// aapt resource value: 0x7f130009
			public static int standalone_badge_offset = 2131820553;
			
			// aapt resource value: 0x7f13000a
			public static int xamarin_essentials_fileprovider_file_paths = 2131820554;
			
			/// <summary>
			/// The static constructor runs before any field here is first read, so every ID is
			/// refreshed by then.
			/// </summary>
			static Xml()
			{
				// Rewrites these fields with the IDs from the final app package, since library
				// resources can be renumbered at build time.
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// The private constructor keeps Xml from being instantiated, so only its static ID
			/// fields are used.
			/// </summary>
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
