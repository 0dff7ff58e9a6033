#pragma warning disable 1591

namespace ObvaVex.Commissioning.Mobile.Droid {
	
	
	/// <summary>
	///  Aapt compiled XML resource file.
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		public partial class Styleable {
			
			private Styleable() {
			}
		}
		
		public class Xml {
			
			// aapt resource value: 0x7f100000
			public static int image_share_filepaths = 2131689472;
			
			// aapt resource value: 0x7f100001
			public static int provider_paths = 2131689473;
			
			// aapt resource value: 0x7f100002
			public static int xamarin_essentials_fileprovider_file_paths = 2131689474;
			
			static Xml() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml() {
			}
		}
	}
}
#pragma warning restore 1591
