#pragma warning disable 1591

namespace AndroidPushNotificationService {
	
	
	/// <summary>
	///  Wrapper class for the resources directory. It will not be regenerated unless you run the "Clean project" command in Visual Studio
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource {
		
		public partial class Style {
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
