#pragma warning disable 1591

namespace DorveMexController {
	
	
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		
		/// <summary>
		/// Runs before Resource's own static members are first used. Each nested class repeats the
		/// call, because reading a nested class's field does not run the outer class's static
		/// constructor.
		/// </summary>
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		/// <summary>
		/// Public and empty; this declaration gives Resource no instance members, so the IDs are
		/// reached through the nested classes, never through an instance.
		/// </summary>
		public Resource() {
		}
		
		public partial class Animation {
			
			/// <summary>
			/// Animation resource IDs. The grow_ and shrink_ fields pair up by direction, for
			/// example grow_from_top with shrink_from_top, while rail and rotate stand alone.
			/// </summary>
			public static int grow_from_bottom = 2130771968;
			
			public static int grow_from_bottomleft_to_topright = 2130771969;
			
			public static int grow_from_bottomright_to_topleft = 2130771970;
			
			public static int grow_from_top = 2130771971;
			
			public static int grow_from_topleft_to_bottomright = 2130771972;
			
			public static int grow_from_topright_to_bottomleft = 2130771973;
			
			public static int rail = 2130771974;
			
			public static int rotate = 2130771975;
			
			public static int shrink_from_bottom = 2130771976;
			
			public static int shrink_from_bottomleft_to_topright = 2130771977;
			
			public static int shrink_from_bottomright_to_topleft = 2130771978;
			
			public static int shrink_from_top = 2130771979;
			
			public static int shrink_from_topleft_to_bottomright = 2130771980;
			
			public static int shrink_from_topright_to_bottomleft = 2130771981;
			
			/// <summary>
			/// Triggered by the first read of any Animation field, so that read already sees the
			/// refreshed value.
			/// </summary>
			static Animation() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// Private so Animation only holds static fields; every nested class below follows the
			/// same pattern.
			/// </summary>
			private Animation() {
			}
		}
		
		public partial class Attribute {
			
			/// <summary>
			/// Attribute declares no fields here, yet it still performs the same refresh when first
			/// touched.
			/// </summary>
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			/// <summary>
			/// Color IDs identify colour resources rather than holding ARGB values, so they have to
			/// be resolved through the app's resources before being used as a colour.
			/// </summary>
			public static int actionBarTextColor = 2130837504;
			
			public static int symetroBlueDark = 2130837505;
			
			public static int symetroBlueDisabled = 2130837506;
			
			public static int symetroButtonBlue = 2130837507;
			
			/// <summary>
			/// As in the other nested classes, the refresh runs before any Color field can be read.
			/// </summary>
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			/// <summary>
			/// Drawable IDs are listed by name, not by value: button_toggle holds a lower value
			/// than buttonpressed and buttonunpressed listed just above it, so field order says
			/// nothing about the numbers.
			/// </summary>
			public static int boldpressed = 2130903040;
			
			public static int boldunpressed = 2130903041;
			
			public static int btn_small = 2130903042;
			
			public static int btn_small_toggle = 2130903043;
			
			public static int bulletpressed = 2130903044;
			
			public static int bulletunpressed = 2130903045;
			
			public static int buttonpressed = 2130903047;
			
			public static int buttonunpressed = 2130903048;
			
			public static int button_toggle = 2130903046;
			
			public static int camera = 2130903049;
			
			public static int createstocksentencedark = 2130903050;
			
			public static int createstocksentencelight = 2130903051;
			
			public static int earth = 2130903052;
			
			public static int house = 2130903053;
			
			public static int ic_accept = 2130903054;
			
			public static int ic_add = 2130903055;
			
			public static int ic_list_more = 2130903056;
			
			public static int ic_list_more_selected = 2130903057;
			
			public static int ic_up = 2130903058;
			
			public static int insertstocksentencedark = 2130903059;
			
			public static int insertstocksentencelight = 2130903060;
			
			public static int italicpressed = 2130903061;
			
			public static int italicunpressed = 2130903062;
			
			public static int notepad = 2130903063;
			
			public static int numberedlistpressed = 2130903064;
			
			public static int numberedlistunpressed = 2130903065;
			
			public static int progressbarstates = 2130903066;
			
			public static int quickaction_arrow_down = 2130903067;
			
			public static int quickaction_arrow_up = 2130903068;
			
			public static int quickaction_bottom_frame = 2130903069;
			
			public static int quickaction_slider_background = 2130903070;
			
			public static int quickaction_slider_btn = 2130903071;
			
			public static int quickaction_slider_btn_normal = 2130903072;
			
			public static int quickaction_slider_btn_on = 2130903073;
			
			public static int quickaction_slider_btn_pressed = 2130903074;
			
			public static int quickaction_slider_btn_selected = 2130903075;
			
			public static int quickaction_slider_grip_left = 2130903076;
			
			public static int quickaction_slider_grip_right = 2130903077;
			
			public static int quickaction_top_frame = 2130903078;
			
			public static int quickcontact_drop_shadow = 2130903079;
			
			public static int selector_small_button = 2130903080;
			
			public static int selectoraddsentence = 2130903081;
			
			public static int selectorbold = 2130903082;
			
			public static int selectorbulletlist = 2130903083;
			
			public static int selectorinsertsentence = 2130903084;
			
			public static int selectoritalic = 2130903085;
			
			public static int selectornumberedlist = 2130903086;
			
			public static int selectorsubscript = 2130903087;
			
			public static int selectorsuperscript = 2130903088;
			
			public static int small_button_disabled = 2130903089;
			
			public static int small_button_pressed = 2130903090;
			
			public static int small_button_unpressed = 2130903091;
			
			public static int subscriptpressed = 2130903092;
			
			public static int subscriptunpressed = 2130903093;
			
			public static int superscriptpressed = 2130903094;
			
			public static int superscriptunpressed = 2130903095;
			
			public static int textfield_default = 2130903096;
			
			/// <summary>
			/// Refreshes all the Drawable fields together on first use of the class.
			/// </summary>
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			/// <summary>
			/// View IDs for finding views in inflated layouts. tvTitle and tv_title are separate
			/// fields with different values, so the exact spelling matters.
			/// </summary>
			public static int arrow_down = 2130968576;
			
			public static int arrow_up = 2130968577;
			
			public static int btnAddStockSentence = 2130968578;
			
			public static int btnBold = 2130968579;
			
			public static int btnBulletList = 2130968580;
			
			public static int btnInsertStockSentence = 2130968581;
			
			public static int btnItalic = 2130968582;
			
			public static int btnNumberedList = 2130968583;
			
			public static int btnSentenceList1 = 2130968584;
			
			public static int btnSentenceList2 = 2130968585;
			
			public static int btnSubscript = 2130968586;
			
			public static int btnSuperscript = 2130968587;
			
			public static int btnTakePhoto = 2130968588;
			
			public static int editTextOneLine = 2130968589;
			
			public static int etText = 2130968590;
			
			public static int footer = 2130968591;
			
			public static int header2 = 2130968592;
			
			public static int iv_icon = 2130968593;
			
			public static int layoutButtons = 2130968594;
			
			public static int scroll = 2130968595;
			
			public static int tltable_tracks = 2130968596;
			
			public static int tracks = 2130968597;
			
			public static int tvMessage = 2130968598;
			
			public static int tvText = 2130968599;
			
			public static int tvTitle = 2130968600;
			
			public static int tv_title = 2130968601;
			
			public static int widget_layout = 2130968602;
			
			/// <summary>
			/// Id is refreshed separately from Layout, so reading a layout ID does not by itself
			/// update these view IDs.
			/// </summary>
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			/// <summary>
			/// Layout IDs, used when inflating a layout or setting a view's content.
			/// </summary>
			public static int actionitem = 2131034112;
			
			public static int activitycamera = 2131034113;
			
			public static int adapstocksentence = 2131034114;
			
			public static int data_tables_edittexthtml = 2131034115;
			
			public static int edittexthtml = 2131034116;
			
			public static int layoutonelineedittext = 2131034117;
			
			public static int quickaction = 2131034118;
			
			public static int quickactionimage = 2131034119;
			
			public static int tablerowimageviewer = 2131034120;
			
			public static int toastmultiline = 2131034121;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class String {
			
			/// <summary>
			/// String IDs, resolved to text through GetString. UserAccountController compares the
			/// server's login message with the text of welcomemessage, builds its replace-user
			/// prompt from validcredentials and newuserwilldelete, and titles and labels that
			/// dialog with warning, yes and no.
			/// </summary>
			public static int button_labels = 2131099648;
			
			public static int cameraunavailable = 2131099649;
			
			public static int cancel = 2131099650;
			
			public static int cantprocessimage = 2131099651;
			
			public static int couldntloadimage = 2131099652;
			
			public static int dbu_connectionfailure = 2131099653;
			
			public static int dbu_couldntgetxmldocument = 2131099654;
			
			public static int dbu_couldntinsertrecords = 2131099655;
			
			public static int dbu_couldntresolvewebaddress = 2131099656;
			
			public static int dbu_couldntuploadfile = 2131099657;
			
			public static int dbu_downloaded = 2131099658;
			
			public static int dbu_emptyfilenamefound = 2131099659;
			
			public static int dbu_finisheddownloading = 2131099660;
			
			public static int dbu_givingup = 2131099661;
			
			public static int dbu_invalidxmlreceived = 2131099662;
			
			public static int dbu_norecordsfound = 2131099663;
			
			public static int dbu_noresponsefrom = 2131099664;
			
			public static int dbu_retrying = 2131099665;
			
			public static int dbu_urlnotfound = 2131099666;
			
			public static int dbu_whiledownloading = 2131099667;
			
			public static int dbu_whileuploadingto = 2131099668;
			
			public static int filealreadyinlist = 2131099669;
			
			public static int invalidusermessage = 2131099670;
			
			public static int library_name = 2131099671;
			
			public static int list1 = 2131099672;
			
			public static int list2 = 2131099673;
			
			public static int model_assessmentinvalid = 2131099674;
			
			public static int model_assessmentvalidated = 2131099675;
			
			public static int model_checkingservices = 2131099676;
			
			public static int model_couldntdownload = 2131099677;
			
			public static int model_downloadfailed = 2131099678;
			
			public static int model_invalidxml = 2131099679;
			
			public static int model_no_osbervation_records = 2131099680;
			
			public static int model_notfound = 2131099681;
			
			public static int model_propertyphotofailed = 2131099682;
			
			public static int model_related_assessment_uploadunsuccessful = 2131099683;
			
			public static int model_seelog = 2131099684;
			
			public static int model_sessionexpired = 2131099685;
			
			public static int model_unmatchedtag = 2131099686;
			
			public static int model_uploadedsuccessfully = 2131099687;
			
			public static int model_uploadfilesunsuccessful = 2131099688;
			
			public static int model_uploadunsuccessful = 2131099689;
			
			public static int model_urlnotfound = 2131099690;
			
			public static int model_usernotfound = 2131099691;
			
			public static int model_xmlnotsuccess = 2131099692;
			
			public static int newuserwilldelete = 2131099693;
			
			public static int no = 2131099694;
			
			public static int nocamera = 2131099695;
			
			/// <summary>
			/// UserAccountController stores these three texts per weekday: nonworkingafternoon when
			/// only a morning period exists, nonworkingmorning when only an afternoon exists, and
			/// nonworkingday when neither does.
			/// </summary>
			public static int nonworkingafternoon = 2131099696;
			
			public static int nonworkingday = 2131099697;
			
			public static int nonworkingmorning = 2131099698;
			
			public static int ok = 2131099699;
			
			public static int validcredentials = 2131099700;
			
			public static int warning = 2131099701;
			
			public static int welcomemessage = 2131099702;
			
			public static int yes = 2131099703;
			
			/// <summary>
			/// Refreshed like the other classes, so string lookups read the updated IDs.
			/// </summary>
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			/// <summary>
			/// String has only static members; the private constructor keeps code from creating an
			/// instance of it.
			/// </summary>
			private String() {
			}
		}

		public partial class Style
		{
			/// <summary>
			/// Style IDs. Android turns the dots of a style name into underscores, so
			/// Animations_PopUpMenu_Left is the field for the style named
			/// Animations.PopUpMenu.Left. Center, Left and Right variants exist for both the pop-up
			/// and the pop-down menus.
			/// </summary>
			public static int Animations = 2131165184;

			public static int Animations_PopDownMenu = 2131165185;

			public static int Animations_PopDownMenu_Center = 2131165186;

			public static int Animations_PopDownMenu_Left = 2131165187;

			public static int Animations_PopDownMenu_Right = 2131165188;

			public static int Animations_PopUpMenu = 2131165189;

			public static int Animations_PopUpMenu_Center = 2131165190;

			public static int Animations_PopUpMenu_Left = 2131165191;

			public static int Animations_PopUpMenu_Right = 2131165192;
			
			/// <summary>
			/// Same on-first-use refresh as every other nested class.
			/// </summary>
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
