/*
 * Drives the on-site screen of a downloaded assessment and checks both what is shown and what
 * reaches the database. Each interaction goes through Do, which runs it on the main thread and
 * then waits for the app to go idle, so every assertion reads settled views. Open dialogs are
 * found through Dialog.Showing, and their buttons are pressed the same way. Whether something was
 * kept is checked through Reopen, which goes back to the jobs page and opens the first job again,
 * so forms are rebuilt from storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using AndroidX.ViewPager.Widget;
using CalbeRel;
using CustomUIElements;
using DorveMexView;
using SkiaSharp;
using Xunit;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentActivity = AndroidX.Fragment.App.FragmentActivity;
using Resource = DorveMexView.Resource;

namespace Tests
{
	// The on-site screen of assessment 101 "Harbour View Offices", as the device drives it: its
	// tabs and pages, key info, the site information and characteristics forms and the data tables
	public class OnSiteTests
	{
		// Report fields of assessment 101 (stubs/Server/Data/site.xml)
		const int STOREYS = 901, CONSTRUCTION = 902, DESCRIPTION = 903, HAS_LIFT = 904, LIFT_INSPECTION = 905, SLEEPING = 906, FIRE_SYSTEMS = 907;

		static string Str(int id)
		{
			// Resource ids become strings from the phone's context, so checks compare against
			// whatever the resources hold.
			return Phone.Context.GetString(id);
		}

		static ViewPager Pager(Activity onSite)
		{
			return onSite.FindViewById<ViewPager>(Resource.Id.tabContainer);
		}

		// The fragment of the page showing
		static Fragment Page(Activity onSite)
		{
			// On the main thread, finds the fragment whose view is the pager's current page view;
			// null when none matches.
			return App.Host.RunOnMainSync(() =>
			{
				View shown = Pager(onSite).CurrentPageView;
				return ((FragmentActivity)onSite).SupportFragmentManager.Fragments.FirstOrDefault(f => f.View != null && f.View == shown);
			});
		}

		static void Do(Action action)
		{
			App.Host.RunOnMainSync(action);
			App.Host.WaitForIdleSync();
		}

		static void Tap(View view)
		{
			Do(() => view.PerformClick());
		}

		static void SelectTab(Activity onSite, int iTab)
		{
			// Selects a tab through the action bar, as a tap on it would.
			Do(() => onSite.ActionBar.SelectTab(onSite.ActionBar.GetTabAt(iTab)));
		}

		static AlertDialog TopDialog()
		{
			// The last dialog in Dialog.Showing that is still showing; Last throws when none is,
			// and the cast fails if it isn't an AlertDialog.
			return (AlertDialog)Dialog.Showing.Last(d => d.IsShowing);
		}

		static void Press(int iWhich)
		{
			// iWhich is a DialogButtonType value cast to int.
			Do(() => TopDialog().GetButton(iWhich).PerformClick());
		}

		// Back to the jobs page, and the job opened again
		static Activity Reopen()
		{
			// Back from the on-site screen must land on the task list; the job at position 0 is
			// then opened through its open action.
			App.Host.SendBackKey();
			App.Host.WaitForIdleSync();
			Assert.IsType<ActivityTask>(App.Host.CurrentActivity);
			App.TaskAction(App.Host.CurrentActivity, 0, Resource.String.job_open);
			Assert.IsType<TabActivityOnSite>(App.Host.CurrentActivity);
			return App.Host.CurrentActivity;
		}

		// The site characteristics page, its forms built
		static View SiteCharacteristics(Activity onSite)
		{
			// Tab 1 is site characteristics; its forms are ready only once Update is enabled, so
			// App.Until waits for that before any field is read.
			SelectTab(onSite, 1);
			View page = Page(onSite).View;
			App.Until(() => page.FindViewById(Resource.Id.btnUpdate).Enabled);
			return page;
		}

		// A real picture, written by SkiaSharp
		static string Picture(string sName, SKColor colour)
		{
			// Writes a 640 by 480 image of one colour into the home folder, as PNG when the name
			// ends in .png and otherwise as JPEG at quality 90, so the camera and gallery are
			// answered with files that decode.
			string sPath = Path.Combine(Phone.HomeFolder, sName);
			using (var bitmap = new SKBitmap(640, 480))
			{
				bitmap.Erase(colour);
				using (var stream = File.Create(sPath))
				{
					bitmap.Encode(stream, sName.EndsWith(".png") ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90);
				}
			}
			return sPath;
		}

		[Fact]
		public async Task EachTabOpensItsPageAndEachPageItsTab()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			ActionBar bar = onSite.ActionBar;
			int[] aiTitles = { Resource.String.tab_keyinfo, Resource.String.tab_sitecharacteristics, Resource.String.tab_tables, Resource.String.tab_controls,
				Resource.String.tab_observations, Resource.String.tab_images, Resource.String.tab_comments };
			// The tab titles must be these seven, in this order.
			Assert.Equal(aiTitles.Select(Str), Enumerable.Range(0, bar.TabCount).Select(i => bar.GetTabAt(i).Text));

			// Assessment 101 has two data tables, so its pages are the seven and the two tables
			Type[] pages = { typeof(MainFragKeyInfo), typeof(MainFragSiteCharacteristics), typeof(MainFragTables), typeof(FragmentSiteTenantsTable),
				typeof(FragmentWaterSystemsTable), typeof(MainFragControls), typeof(MainFragObservations), typeof(MainFragFiles), typeof(MainFragComments) };
			// aiTabOfPage[i] is the tab of pager page i. The tables tab owns the index and both
			// table pages, so pages 2 to 4 map to tab 2, and page 6, observations, maps to tab 4.
			int[] aiTabOfPage = { 0, 1, 2, 2, 2, 3, 4, 5, 6 };
			// Going from last to first, each selection moves the pager to a different page.
			// Selecting tab 2 must show its index page, the first page Array.IndexOf finds for
			// that tab.
			foreach (int iTab in new[] { 6, 5, 4, 3, 2, 1, 0 })
			{
				SelectTab(onSite, iTab);
				Assert.Equal(iTab, aiTabOfPage[Pager(onSite).CurrentItem]);
				Assert.IsType(pages[Array.IndexOf(aiTabOfPage, iTab)], Page(onSite));
			}

			// Swiping page by page, there and back, keeps the tab in step
			foreach (int iPage in Enumerable.Range(0, pages.Length).Concat(Enumerable.Range(0, pages.Length).Reverse()))
			{
				Do(() => Pager(onSite).SetCurrentItem(iPage, true));
				Assert.Equal(iPage, Pager(onSite).CurrentItem);
				Assert.IsType(pages[iPage], Page(onSite));
				Assert.Equal(aiTabOfPage[iPage], bar.SelectedNavigationIndex);
			}
		}

		[Fact]
		public async Task KeyInfoShowsTheAssessmentAndTakesItsPhotoFromCameraAndGallery()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			View page = Page(onSite).View;
			Assert.Equal("Harbour View Offices", page.FindViewById<TextView>(Resource.Id.tvKeyInfoPropertyName).Text);
			Assert.StartsWith("12 Quay Street\nCastlefield\nManchester", page.FindViewById<TextView>(Resource.Id.tvKeyInfoAddress).Text);
			Assert.Contains("Northgate Estates", page.FindViewById<TextView>(Resource.Id.tvKeyInfoClient).Text);
			Assert.Contains("sam.hughes@northgate.example", page.FindViewById<TextView>(Resource.Id.tvKeyInfoEmployees).Text);
			// Controls verified of those included (an upload by another test may include WH-01)
			Assert.Matches(@"^\(1/[34]\)$", page.FindViewById<TextView>(Resource.Id.tvKeyInfoControlProgress).Text);
			// The client's logo, made from its downloaded picture
			Assert.Equal(300, page.FindViewById<ImageView>(Resource.Id.ivKeyInfoLogo).Drawable.IntrinsicWidth);

			// The camera is answered with a file from the host; the wait ends when the stored
			// photo path ends in .jpg.
			Tap(page.FindViewById(Resource.Id.ivPropertyPhotoCamera));
			App.Host.AnswerCamera(Picture("front.jpg", SKColors.SteelBlue));
			// The null-conditional with == true keeps waiting while the path is still null.
			App.Until(() => DatabaseInterface.GetAssessmentById(101).PropertyPhotoFilePath?.EndsWith(".jpg") == true);
			Assessment assessment = DatabaseInterface.GetAssessmentById(101);
			// The photo is copied under the assessment's file root. PropertyPhotoId must be the id
			// of the single file row with that path; Single fails if there is none or more than
			// one.
			Assert.StartsWith(DatabaseInterface.GetFileRoot(101), assessment.PropertyPhotoFilePath);
			Assert.True(File.Exists(assessment.PropertyPhotoFilePath));
			Assert.Equal(assessment.PropertyPhotoId, (await DatabaseInterface.Database.Table<AssessmentFile>().ToListAsync()).Single(f => f.FilePath == assessment.PropertyPhotoFilePath).Id);

			Tap(page.FindViewById(Resource.Id.ivPropertyPhotoGallery));
			App.Host.AnswerGallery(Picture("side.png", SKColors.OliveDrab));
			App.Until(() => DatabaseInterface.GetAssessmentById(101).PropertyPhotoFilePath.EndsWith("side.png"));
			assessment = DatabaseInterface.GetAssessmentById(101);
			Assert.StartsWith(DatabaseInterface.GetFileRoot(101), assessment.PropertyPhotoFilePath);
			Assert.True(File.Exists(assessment.PropertyPhotoFilePath));
			Assert.Equal(assessment.PropertyPhotoId, (await DatabaseInterface.Database.Table<AssessmentFile>().ToListAsync()).Single(f => f.FilePath == assessment.PropertyPhotoFilePath).Id);
		}

		[Fact]
		public async Task SiteAnswersOfEachTypeShowTheirChildrenAndAreKept()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			View page = SiteCharacteristics(onSite);
			// The downloaded answers: 4 storeys, a concrete frame, a lift inspected on 15/01/2025
			Assert.Equal("4", page.FindViewById<EditText>(STOREYS).Text);
			Assert.Equal(1, page.FindViewById<Spinner>(CONSTRUCTION).SelectedItemPosition);
			Assert.Equal("15/01/2025", page.FindViewById<TextView>(LIFT_INSPECTION).Text);

			Do(() => page.FindViewById<EditText>(STOREYS).Text = "6");
			// The options follow "-" by name: Concrete frame (1), Load-bearing masonry (4), Steel frame (2), ...
			Do(() => page.FindViewById<Spinner>(CONSTRUCTION).SetSelection(3));
			// The HTML field is typed into through its inner EditText, found by the custom
			// element's own resource id.
			Do(() => page.FindViewById<EditTextHtml>(DESCRIPTION).FindViewById<EditText>(CustomUIElements.Resource.Id.etText).Text = "Six storeys of offices.");

			// The toggle must show the svSiteChar section before its questions can be tapped.
			Tap(page.FindViewById(Resource.Id.toggleSiteChar));
			Assert.Equal(ViewStates.Visible, page.FindViewById(Resource.Id.svSiteChar).Visibility);
			// The inspection date is asked only while there is a lift
			View inspection = (View)page.FindViewById(LIFT_INSPECTION).Parent;
			// The HAS_LIFT group holds buttons with ids 0 and 1; choosing 0 hides the inspection
			// date's row and choosing 1 shows it.
			Tap(page.FindViewById(HAS_LIFT).FindViewById(0));
			Assert.Equal(ViewStates.Gone, inspection.Visibility);
			Tap(page.FindViewById(HAS_LIFT).FindViewById(1));
			Assert.Equal(ViewStates.Visible, inspection.Visibility);
			Tap(page.FindViewById(LIFT_INSPECTION));
			// The picker's date is set directly, then its positive button confirms it.
			Do(() => ((DatePickerDialog)TopDialog()).SetDate(new DateTime(2026, 2, 3)));
			Press((int)DialogButtonType.Positive);
			Tap(page.FindViewById(SLEEPING));
			// Options follow "-" by name: Emergency lighting (3), Smoke ventilation (2), Sprinklers (1)
			Tap(page.FindViewById(FIRE_SYSTEMS));
			// Positions 1 and 3 after "-" are Emergency lighting and Sprinklers, whose ids 3 and 1
			// are stored as "3,1" below.
			Do(() => TopDialog().PickItem(1));
			Do(() => TopDialog().PickItem(3));
			Press((int)DialogButtonType.Positive);

			// Reopening rebuilds the page from storage, so each value read below was saved.
			page = SiteCharacteristics(Reopen());
			Assert.Equal("6", page.FindViewById<EditText>(STOREYS).Text);
			Assert.Equal(3, page.FindViewById<Spinner>(CONSTRUCTION).SelectedItemPosition);
			Assert.Equal("Six storeys of offices.", page.FindViewById<EditTextHtml>(DESCRIPTION).Text);
			Assert.True(page.FindViewById<RadioButton>(1).Checked);
			Assert.Equal("03/02/2026", page.FindViewById<TextView>(LIFT_INSPECTION).Text);
			Assert.Equal(ViewStates.Visible, ((View)page.FindViewById(LIFT_INSPECTION).Parent).Visibility);
			Assert.True(page.FindViewById<CheckBox>(SLEEPING).Checked);
			Assert.Equal("Emergency lighting; Sprinklers", page.FindViewById<Button>(FIRE_SYSTEMS).Text);
			// Stored answers keyed by field name. The spinner keeps the option id, not its
			// position: position 3 is Steel frame, id 2. The date is kept as year-month-day with a
			// time, and the multi-choice as the picked ids in list order.
			var data = (await DatabaseInterface.Database.Table<ReportData>().ToListAsync()).Where(d => d.AssessmentId == 101).ToDictionary(d => d.Field, d => d.Value);
			Assert.Equal(("6", "2", "2026-02-03 00:00:00", "1", "3,1"), (data["storeys"], data["construction"], data["lift_inspection_date"], data["sleeping"], data["fire_systems"]));
		}

		// Presses Update and confirms it; returns the result dialog's message
		static string Update(View page)
		{
			Tap(page.FindViewById(Resource.Id.btnUpdate));
			Press((int)DialogButtonType.Positive);
			// The update has finished once Update is disabled again and a dialog titled with the
			// observations-returned string is showing.
			App.Until(() => !page.FindViewById(Resource.Id.btnUpdate).Enabled && Dialog.Showing.Any(d => d.IsShowing && d is AlertDialog a && a.Title == Str(Resource.String.site_info_observations_return)));
			string sMessage = TopDialog().Message;
			// The neutral button closes that result dialog.
			Press((int)DialogButtonType.Neutral);
			return sMessage;
		}

		[Fact]
		public async Task UpdateIncludesControlsAndAddsDynamicObservationsOnce()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			View page = SiteCharacteristics(onSite);
			// As seeded (an upload by another test may change it)
			Do(() => page.FindViewById<EditText>(STOREYS).Text = "4");

			// More than three storeys and a lift: two observations; no sleeping risk: FS-02 excluded
			Assert.Equal("2 " + Str(Resource.String.site_info_observations_added), Update(page));
			var controls = (await DatabaseInterface.GetReportControls(101)).ToDictionary(c => c.Code);
			Assert.Equal((true, false, true), (controls["FS-01"].Included, controls["FS-02"].Included, controls["FS-03"].Included));
			// New observations still have local negative ids; the two added belong to controls
			// 3011 and 3013, and both are Positive.
			var added = (await DatabaseInterface.Database.Table<ReportObservation>().ToListAsync()).Where(o => o.Id < 0).ToList();
			Assert.Equal(new[] { 3011, 3013 }, added.Select(o => o.ReportControlId).OrderBy(i => i));
			Assert.All(added, o => Assert.Equal("Positive", o.Type));

			// With a sleeping risk FS-02 comes back with its observation, and the others are not added again
			Tap(page.FindViewById(Resource.Id.toggleSiteChar));
			Tap(page.FindViewById(SLEEPING));
			// The count takes in the two observations updated
			Assert.Equal("3 " + Str(Resource.String.site_info_observations_added), Update(page));
			controls = (await DatabaseInterface.GetReportControls(101)).ToDictionary(c => c.Code);
			Assert.True(controls["FS-02"].Included);
			added = (await DatabaseInterface.Database.Table<ReportObservation>().ToListAsync()).Where(o => o.Id < 0).ToList();
			// Each control has a single added observation: 3012 joins, while 3011 and 3013 aren't
			// repeated, so FS-03's PositiveCount stays 1.
			Assert.Equal(new[] { 3011, 3012, 3013 }, added.Select(o => o.ReportControlId).OrderBy(i => i));
			Assert.Equal(1, controls["FS-03"].PositiveCount);
		}

		[Fact]
		public async Task ATextAnswerIsSavedAsAStockSentenceOnce()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			View page = SiteCharacteristics(onSite);
			var description = page.FindViewById<EditTextHtml>(DESCRIPTION);
			Do(() => description.FindViewById<EditText>(CustomUIElements.Resource.Id.etText).Text = "The roof is reached by a locked hatch.");

			// The first tap saves the text and toasts stock_sentence_save; a second tap with the
			// same text toasts duplicate_stock_sentence instead.
			Tap(description.FindViewById(CustomUIElements.Resource.Id.btnAddStockSentence));
			App.Until(() => App.Toasted(Resource.String.stock_sentence_save));
			Assert.True(App.Toasted(Resource.String.stock_sentence_save));
			Tap(description.FindViewById(CustomUIElements.Resource.Id.btnAddStockSentence));
			App.Until(() => App.Toasted(Resource.String.duplicate_stock_sentence));
			Assert.True(App.Toasted(Resource.String.duplicate_stock_sentence));
			var saved = (await DatabaseInterface.Database.Table<SiteInfoStockSentence>().ToListAsync()).Where(s => s.DetailHtml.Contains("locked hatch"));
			// Only one saved sentence holds the text, and it is tied to the description field.
			Assert.Equal(DESCRIPTION, Assert.Single(saved).ReportFieldId);
		}
			// A data table's rows, without its header and the margin row after them; each row as the
		// text or state of its cells
		static List<string[]> Rows(TableLayout table)
		{
			// Children 1 to ChildCount-2 are taken: with a header, two rows and the margin row,
			// ChildCount is 4, giving children 1 and 2. A cell reads as its checked state, its
			// spinner position, its HTML text, its radio buttons' states joined by "/", or
			// otherwise its text.
			return App.Host.RunOnMainSync(() => Enumerable.Range(1, table.ChildCount - 2).Select(r => (ViewGroup)table.GetChildAt(r))
				.Select(row => Enumerable.Range(0, row.ChildCount).Select(c => row.GetChildAt(c)).Select(cell =>
					cell is CompoundButton box ? box.Checked.ToString() : cell is Spinner spinner ? spinner.SelectedItemPosition.ToString()
					: cell is EditTextHtml html ? html.Text : cell is RadioGroup group ? string.Join("/", App.Views(group).OfType<RadioButton>().Select(b => b.Checked))
					: ((TextView)cell).Text).ToArray()).ToList());
		}

		// Opens a table from the index on the tables page
		static FragmentDataTables OpenTable(Activity onSite, int iTable)
		{
			// Tab 2 shows the index. Clicking its child at iTable replaces the index with that
			// table's fragment, and App.Until waits until the fragment's rows are built.
			SelectTab(onSite, 2);
			Assert.IsType<MainFragTables>(Page(onSite));
			ListView list = Page(onSite).View.FindViewById<ListView>(Resource.Id.dataTablesList);
			Do(() => list.PerformItemClick(list.GetChildAt(iTable), iTable, iTable));
			var table = (FragmentDataTables)Page(onSite);
			App.Until(() => Rows(table.View.FindViewById<TableLayout>(Resource.Id.control_tab_datatables_layout)).Count > 0);
			return table;
		}

		[Fact]
		public async Task DataTablesOpenFromTheIndexAndTheirRowsAreAddedEditedAndDeleted()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			SelectTab(onSite, 2);
			View index = Page(onSite).View;
			// The index lists the two table names in this order.
			Assert.Equal(new[] { "Site Tenants", "Water Systems" }, App.Texts(index.FindViewById(Resource.Id.dataTablesList)));
			Tap(index.FindViewById(Resource.Id.helpImageView));
			Assert.Equal(Str(Resource.String.help_datatablesmain), TopDialog().Message);
			Press((int)DialogButtonType.Positive);

			FragmentDataTables water = OpenTable(onSite, 1);
			Assert.IsType<FragmentWaterSystemsTable>(water);
			TableLayout table = water.View.FindViewById<TableLayout>(Resource.Id.control_tab_datatables_layout);
			// Column 1 holds each row's name; from column 2 on, the second row has a radio group
			// with its second button checked, a number and a note.
			Assert.Equal(new[] { "Cold water storage tank", "Calorifier" }, Rows(table).Select(r => r[1]));
			Assert.Equal(new[] { "False/True", "61", "Outlet temperature within range." }, Rows(table)[1][2..]);

			FragmentDataTables tenants = OpenTable(onSite, 0);
			Assert.IsType<FragmentSiteTenantsTable>(tenants);
			Tap(tenants.View.FindViewById(Resource.Id.help_imageView));
			Assert.Equal(Str(Resource.String.help_datatablespage), TopDialog().Message);
			Press((int)DialogButtonType.Positive);
			table = tenants.View.FindViewById<TableLayout>(Resource.Id.control_tab_datatables_layout);
			// From column 1 on, the first row holds a name, a spinner position, a date and a
			// ticked box.
			Assert.Equal(new[] { "Harbour Legal LLP", "1", "01/04/2019", "True" }, Rows(table)[0][1..]);

			// A new row, its cells edited
			Tap(tenants.View.FindViewById(Resource.Id.button_addRow));
			// The new row makes three, and it is child 3 because child 0 is the header.
			App.Until(() => Rows(table).Count == 3);
			var added = (ViewGroup)table.GetChildAt(3);
			Do(() => ((EditText)added.GetChildAt(1)).Text = "Quayside Coffee");
			Do(() => ((Spinner)added.GetChildAt(2)).SetSelection(3));
			// Cell 3 opens a date picker; the tap on cell 4 ticks its box.
			Tap(added.GetChildAt(3));
			Do(() => ((DatePickerDialog)TopDialog()).SetDate(new DateTime(2025, 6, 2)));
			Press((int)DialogButtonType.Positive);
			Tap(added.GetChildAt(4));

			// The first row deleted; a tick given up by leaving delete mode deletes nothing
			Tap(tenants.View.FindViewById(Resource.Id.button_deleteMode));
			// Delete mode adds a tick cell at index 5. The new row's tick is given up by leaving
			// and entering delete mode again, then only the first row is ticked and the delete
			// submitted.
			Tap(((ViewGroup)table.GetChildAt(3)).GetChildAt(5));
			Tap(tenants.View.FindViewById(Resource.Id.button_deleteMode));
			Tap(tenants.View.FindViewById(Resource.Id.button_deleteMode));
			Tap(((ViewGroup)table.GetChildAt(1)).GetChildAt(5));
			Tap(tenants.View.FindViewById(Resource.Id.datatables_submitDelete));
			// The submit button is hidden once the delete has finished.
			App.Until(() => tenants.View.FindViewById(Resource.Id.datatables_submitDelete).Visibility == ViewStates.Gone);
			Assert.Equal(new[] { "Blue Anchor Design", "Quayside Coffee" }, Rows(table).Select(r => r[1]));

			tenants = OpenTable(Reopen(), 0);
			List<string[]> rows = Rows(tenants.View.FindViewById<TableLayout>(Resource.Id.control_tab_datatables_layout));
			Assert.Equal(new[] { "Blue Anchor Design", "Quayside Coffee" }, rows.Select(r => r[1]));
			// After reopening, the new row reads back with spinner position 3, the picked date and
			// the ticked box.
			Assert.Equal(new[] { "3", "02/06/2025", "True" }, rows[1][2..]);
		}
	}
}
