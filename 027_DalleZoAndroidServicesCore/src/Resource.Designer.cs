#pragma warning disable 1591

namespace DalleZo.AndroidServices.Core {
	
	public partial class Resource {
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f080000
			public static int ic_syrinex_spark = 2131230720;
			
			private Drawable() {
			}
		}
		
		public partial class Style {
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
