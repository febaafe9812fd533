#pragma warning disable 1591

namespace CalbeRel {
	
	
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
			
			// aapt resource value: 0x7f0c0010
			public static int library_name = 2130771984;
			
			// aapt resource value: 0x7f0c0011
			public static int model_assessmentinvalid = 2130771985;
			
			// aapt resource value: 0x7f0c0012
			public static int model_assessmentvalidated = 2130771986;
			
			// aapt resource value: 0x7f0c0013
			public static int model_checkingservices = 2130771987;
			
			// aapt resource value: 0x7f0c0014
			public static int model_couldntdownload = 2130771988;
			
			// aapt resource value: 0x7f0c0015
			public static int model_downloadfailed = 2130771989;
			
			// aapt resource value: 0x7f0c0016
			public static int model_invalidxml = 2130771990;
			
			// aapt resource value: 0x7f0c0018
			public static int model_notfound = 2130771992;
			
			// aapt resource value: 0x7f0c0017
			public static int model_no_osbervation_records = 2130771991;
			
			// aapt resource value: 0x7f0c0019
			public static int model_propertyphotofailed = 2130771993;
			
			// aapt resource value: 0x7f0c001a
			public static int model_related_assessment_uploadunsuccessful = 2130771994;
			
			// aapt resource value: 0x7f0c001b
			public static int model_seelog = 2130771995;
			
			// aapt resource value: 0x7f0c001c
			public static int model_sessionexpired = 2130771996;
			
			// aapt resource value: 0x7f0c001d
			public static int model_unmatchedtag = 2130771997;
			
			// aapt resource value: 0x7f0c001e
			public static int model_uploadedsuccessfully = 2130771998;
			
			// aapt resource value: 0x7f0c001f
			public static int model_uploadfilesunsuccessful = 2130771999;
			
			// aapt resource value: 0x7f0c0020
			public static int model_uploadunsuccessful = 2130772000;
			
			// aapt resource value: 0x7f0c0021
			public static int model_urlnotfound = 2130772001;
			
			// aapt resource value: 0x7f0c0022
			public static int model_usernotfound = 2130772002;
			
			// aapt resource value: 0x7f0c0023
			public static int model_xmlnotsuccess = 2130772003;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
