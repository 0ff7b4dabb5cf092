#pragma warning disable 1591

namespace IntermecPrintingApp
{
	
	/// <summary>
	///  Контейнер для роботи з ресурсами
	/// Container to work with resources
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}	
		
		public partial class Xml
		{
			// aapt resource value: 0x7f140000
			public static int file_provider_paths = 2131820544;
			
			// aapt resource value: 0x7f140001
			public static int image_share_filepaths = 2131820545;
			
			// aapt resource value: 0x7f140002
			public static int network_security_config = 2131820546;
			
			// aapt resource value: 0x7f140003
			public static int network_security_config_ocb = 2131820547;
			
			// aapt resource value: 0x7f140004
			public static int remui_file_paths = 2131820548;
			
			// aapt resource value: 0x7f140005
			public static int standalone_badge = 2131820549;
			
			// aapt resource value: 0x7f140006
			public static int standalone_badge_gravity_bottom_end = 2131820550;
			
			// aapt resource value: 0x7f140007
			public static int standalone_badge_gravity_bottom_start = 2131820551;
			
			// aapt resource value: 0x7f140008
			public static int standalone_badge_gravity_top_start = 2131820552;
			
			// aapt resource value: 0x7f140009
			public static int standalone_badge_offset = 2131820553;
			
			// aapt resource value: 0x7f14000a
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
