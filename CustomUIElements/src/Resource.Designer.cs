#pragma warning disable 1591

namespace CustomUIElements {
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public class Resource {
		
		static Resource() {
			Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public Resource() {
		}
		
		public class Animation {
			
			// aapt resource value: 0x7f010006
			public static int rail = 2130771974;
			
			static Animation() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Animation() {
			}
		}
		
		public class Drawable {
			
			// aapt resource value: 0x7f03000c
			public static int earth = 2130903052;
			
			// aapt resource value: 0x7f030017
			public static int notepad = 2130903063;
			
			// aapt resource value: 0x7f03001a
			public static int progressbarstates = 2130903066;
			
			static Drawable() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public class Id {
			
			// aapt resource value: 0x7f040000
			public static int arrow_down = 2130968576;
			
			// aapt resource value: 0x7f040001
			public static int arrow_up = 2130968577;
			
			// aapt resource value: 0x7f040002
			public static int btnAddStockSentence = 2130968578;
			
			// aapt resource value: 0x7f040003
			public static int btnBold = 2130968579;
			
			// aapt resource value: 0x7f040004
			public static int btnBulletList = 2130968580;
			
			// aapt resource value: 0x7f040005
			public static int btnInsertStockSentence = 2130968581;
			
			// aapt resource value: 0x7f040006
			public static int btnItalic = 2130968582;
			
			// aapt resource value: 0x7f040007
			public static int btnNumberedList = 2130968583;
			
			// aapt resource value: 0x7f040008
			public static int btnSentenceList1 = 2130968584;
			
			// aapt resource value: 0x7f040009
			public static int btnSentenceList2 = 2130968585;
			
			// aapt resource value: 0x7f04000a
			public static int btnSubscript = 2130968586;
			
			// aapt resource value: 0x7f04000b
			public static int btnSuperscript = 2130968587;
			
			// aapt resource value: 0x7f04000d
			public static int editTextOneLine = 2130968589;
			
			// aapt resource value: 0x7f04000e
			public static int etText = 2130968590;
			
			// aapt resource value: 0x7f040011
			public static int iv_icon = 2130968593;
			
			// aapt resource value: 0x7f040014
			public static int tltable_tracks = 2130968596;
			
			// aapt resource value: 0x7f040015
			public static int tracks = 2130968597;
			
			// aapt resource value: 0x7f040017
			public static int tvText = 2130968599;
			
			// aapt resource value: 0x7f040018
			public static int tvTitle = 2130968600;
			
			// aapt resource value: 0x7f040019
			public static int tv_title = 2130968601;
			
			// aapt resource value: 0x7f04001a
			public static int widget_layout = 2130968602;
			
			static Id() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public class Layout {
			
			// aapt resource value: 0x7f050000
			public static int actionitem = 2131034112;
			
			// aapt resource value: 0x7f050001
			public static int activitycamera = 2131034113;
			
			// aapt resource value: 0x7f050002
			public static int adapstocksentence = 2131034114;
			
			// aapt resource value: 0x7f050003
			public static int data_tables_edittexthtml = 2131034115;
			
			// aapt resource value: 0x7f050004
			public static int edittexthtml = 2131034116;
			
			// aapt resource value: 0x7f050005
			public static int layoutonelineedittext = 2131034117;
			
			// aapt resource value: 0x7f050006
			public static int quickaction = 2131034118;
			
			// aapt resource value: 0x7f050007
			public static int quickactionimage = 2131034119;
			
			// aapt resource value: 0x7f050008
			public static int tablerowimageviewer = 2131034120;
			
			static Layout() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public class String {
			
			// aapt resource value: 0x7f060002
			public static int cancel = 2131099650;
			
			// aapt resource value: 0x7f060003
			public static int cantprocessimage = 2131099651;
			
			// aapt resource value: 0x7f06002f
			public static int nocamera = 2131099695;
			
			// aapt resource value: 0x7f060033
			public static int ok = 2131099699;
			
			static String() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
		
		public class Style {
			
			// aapt resource value: 0x7f070002
			public static int Animations_PopDownMenu_Center = 2131165186;
			
			// aapt resource value: 0x7f070003
			public static int Animations_PopDownMenu_Left = 2131165187;
			
			// aapt resource value: 0x7f070004
			public static int Animations_PopDownMenu_Right = 2131165188;
			
			// aapt resource value: 0x7f070006
			public static int Animations_PopUpMenu_Center = 2131165190;
			
			// aapt resource value: 0x7f070007
			public static int Animations_PopUpMenu_Left = 2131165191;
			
			// aapt resource value: 0x7f070008
			public static int Animations_PopUpMenu_Right = 2131165192;
			
			static Style() {
				Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
