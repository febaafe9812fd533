#pragma warning disable 1591

namespace DatabaseUtility {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public class Attribute {
			
			static Attribute() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f0c0000
			public static int dbu_connectionfailure = 2130771968;
			
			// aapt resource value: 0x7f0c0001
			public static int dbu_couldntgetxmldocument = 2130771969;
			
			// aapt resource value: 0x7f0c0002
			public static int dbu_couldntinsertrecords = 2130771970;
			
			// aapt resource value: 0x7f0c0003
			public static int dbu_couldntresolvewebaddress = 2130771971;
			
			// aapt resource value: 0x7f0c0004
			public static int dbu_couldntuploadfile = 2130771972;
			
			// aapt resource value: 0x7f0c0005
			public static int dbu_downloaded = 2130771973;
			
			// aapt resource value: 0x7f0c0006
			public static int dbu_emptyfilenamefound = 2130771974;
			
			// aapt resource value: 0x7f0c0007
			public static int dbu_finisheddownloading = 2130771975;
			
			// aapt resource value: 0x7f0c0008
			public static int dbu_givingup = 2130771976;
			
			// aapt resource value: 0x7f0c0009
			public static int dbu_invalidxmlreceived = 2130771977;
			
			// aapt resource value: 0x7f0c000a
			public static int dbu_norecordsfound = 2130771978;
			
			// aapt resource value: 0x7f0c000b
			public static int dbu_noresponsefrom = 2130771979;
			
			// aapt resource value: 0x7f0c000c
			public static int dbu_retrying = 2130771980;
			
			// aapt resource value: 0x7f0c000d
			public static int dbu_urlnotfound = 2130771981;
			
			// aapt resource value: 0x7f0c000e
			public static int dbu_whiledownloading = 2130771982;
			
			// aapt resource value: 0x7f0c000f
			public static int dbu_whileuploadingto = 2130771983;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
