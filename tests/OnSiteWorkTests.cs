/*
 * Drives the on-site pages of an assessment through their real views on the UI thread, and checks
 * both the screens and the local database after each step. Each test opens the on-site activity
 * and moves the pager to one of the four pages after the data tables. It then works through
 * touches, typing, popups, menu items and dialog answers made by the small helpers at the top.
 * Waits go through Until, which asserts its condition once more on the main thread after waiting.
 * Database reads block on the async table queries with Result, and every test ends by asserting
 * that no crash was recorded.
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
using DorveMexView;
using Resource = DorveMexView.Resource;
using Xunit;

namespace Tests
{
	// The on-site pages for controls, observations, files and comments, driven as the device does
	public class OnSiteWorkTests
	{
		// Does a touch on the UI thread and lets it settle
		private static void Ui(Action action)
		{
			App.Host.RunOnMainSync(action);
			// Waiting for idle lets the layouts, adapter updates and handlers that the action set
			// off finish before the next step reads any view.
			App.Host.WaitForIdleSync();
		}

		// Pages after the data tables: controls, observations, files, comments
		private static int Page(Activity onSite, int iAfterTables)
		{
			var pager = onSite.FindViewById<ViewPager>(Resource.Id.tabContainer);
			// The pages are counted from the end because the number of data-table pages in front
			// can vary. For example, with 7 pages, iAfterTables 0 gives page 3 (controls) and 3
			// gives page 6 (comments).
			int iPage = pager.Adapter.Count - 4 + iAfterTables;
			// Passing false to smoothScroll switches the page at once, with no animation left
			// running when the next step starts.
			Ui(() => pager.SetCurrentItem(iPage, false));
			return iPage;
		}

		private static void Until(Func<bool> condition)
		{
			// After App.Until returns, the condition is evaluated again on the main thread, so a
			// wait that ended without the condition holding fails at this step.
			App.Until(condition);
			// The message names the current activity and, for every ListView under its window, the
			// first text of each visible row, with lists separated by bars. Both arguments are
			// evaluated on every call, not only when the assertion fails.
			Assert.True(App.Host.RunOnMainSync(condition), App.Host.RunOnMainSync(() => App.Host.CurrentActivity + ": " + string.Join(" | ",
				App.Views(App.Host.CurrentActivity.Window.DecorView).OfType<ListView>().Select(l => string.Join(",", Codes(l))))));
		}

		private static void Tap(View view) => Ui(() => view.PerformClick());

		private static T Find<T>(int iId) where T : View => App.Host.RunOnMainSync(() => App.Host.CurrentActivity.FindViewById<T>(iId));

		/// <summary>
		/// i is used both as the index among the visible children and as the adapter position.
		/// These agree only while the list shows its first row at the top.
		/// </summary>
		private static void PickItem(AdapterView list, int i) => Ui(() => list.PerformItemClick(list.GetChildAt(i), i, list.GetItemIdAtPosition(i)));

		// Taps item n of the popup or quick action on top
		private static void Popup(int iItem)
		{
			var items = new List<View>();
			// Showing.Last() is the popup opened most recently. Only clickable views that are
			// currently visible count as candidate items.
			foreach (View view in App.Views(PopupWindow.Showing.Last().ContentView).Where(v => v.Clickable && v.Visibility == ViewStates.Visible))
			{
				// A clickable view is skipped when it lies inside one already taken, so a row with
				// a clickable icon counts as one item when App.Views gives the row first. With
				// rows A and B, Popup(1) taps B.
				if (!items.Any(i => App.Views(i).Contains(view)))
					items.Add(view);
			}
			Tap(items[iItem]);
		}

		/// <summary>
		/// iItem is a menu item id, looked up in the current activity's options menu, not a
		/// position.
		/// </summary>
		private static void Menu(int iItem) => Ui(() => App.Host.CurrentActivity.PerformOptionsItemSelected(App.Host.CurrentActivity.OptionsMenu.FindItem(iItem)));

		/// <summary>
		/// Hidden dialogs are passed over, so the positive button pressed belongs to the newest
		/// dialog still showing.
		/// </summary>
		private static void Answer() => Ui(() => ((AlertDialog)Dialog.Showing.Last(d => !d.IsHidden)).GetButton((int)DialogButtonType.Positive).PerformClick());

		// The first text of each row
		private static List<string> Codes(ListView list) =>
			App.Host.RunOnMainSync(() => Enumerable.Range(0, list.ChildCount).Select(i => App.Texts(list.GetChildAt(i)).FirstOrDefault(t => t.Length > 0)).ToList());

		private static void Type(View field, string sText)
		{
			// A container may be passed, such as a layout that wraps the field; its first EditText
			// is the one typed into.
			EditText edit = field as EditText ?? App.Views(field).OfType<EditText>().First();
			Ui(() => { edit.RequestFocus(); edit.Text = sText; });
		}

		/// <summary>
		/// Reads the control from the database each time, so a change the UI just saved is seen,
		/// not a copy held by the list.
		/// </summary>
		private static ReportControl Control(string sCode) => DatabaseInterface.Database.Table<ReportControl>().Where(c => c.Code == sCode).FirstAsync().Result;

		[Fact]
		public async Task ControlsAreListedSearchedBrowsedVerifiedAndIncluded()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 0);
			var list = Find<ListView>(Resource.Id.lstControls);
			// The seeded assessment starts with three included controls in this order.
			Assert.Equal(new[] { "FS-01", "FS-02", "FS-03" }, Codes(list));

			// Search, then close the search
			Tap(Find<View>(Resource.Id.btnSearch));
			Type(Find<EditText>(Resource.Id.etSearch), "alarm");
			Until(() => list.Adapter.Count == 1);
			Assert.Equal(new[] { "FS-02" }, Codes(list));
			// A second tap on the search button closes the search, and the list returns to all
			// three controls.
			Tap(Find<View>(Resource.Id.btnSearch));
			Until(() => list.Adapter.Count == 3);

			// Browse by group, then by tag
			Tap(Find<View>(Resource.Id.ivBrowse));
			Assert.IsType<ActivityBrowseControlGroups>(App.Host.CurrentActivity);
			var groups = Find<ListView>(Resource.Id.lvBrowse);
			Until(() => groups.Adapter.Count > 2);
			// The group row is found by its text among the visible rows, because PickItem needs a
			// child that is on screen.
			int iGroup = Enumerable.Range(0, groups.Adapter.Count).First(i => App.Texts(groups.GetChildAt(i)).Contains("Fire Safety"));
			PickItem(groups, iGroup);
			Assert.IsType<ActivityBrowseControlTags>(App.Host.CurrentActivity);
			var tags = Find<ListView>(Resource.Id.lvBrowse);
			Until(() => tags.Adapter.Count > 0);
			int iTag = Enumerable.Range(0, tags.Adapter.Count).First(i => App.Texts(tags.GetChildAt(i)).Contains("Fire detection and alarm"));
			PickItem(tags, iTag);
			// Picking a tag closes both browse screens and brings back the same on-site activity,
			// now filtered to that tag.
			Assert.Same(onSite, App.Host.CurrentActivity);
			Until(() => list.Adapter.Count == 1);
			Assert.Equal(new[] { "FS-02" }, Codes(list));
			Assert.Equal("Fire Safety: Fire detection and alarm", Find<TextView>(Resource.Id.tvBrowseControls).Text);
			Tap(Find<View>(Resource.Id.ivBrowseCancel));
			Until(() => list.Adapter.Count == 3);

			// Not yet verified (FS-03 is undetermined)
			Tap(Find<View>(Resource.Id.ivBrowse));
			// Row 1 of the browse screen is picked by position, not text. The list must then
			// settle to FS-02 alone.
			PickItem(Find<ListView>(Resource.Id.lvBrowse), 1);
			Until(() => Codes(list).SequenceEqual(new[] { "FS-02" }));
			Tap(Find<View>(Resource.Id.ivBrowseCancel));
			Until(() => list.Adapter.Count == 3);

			// Toggle one out of the report: it goes with WH-01, already out, until excluded
			// controls are shown
			Tap(App.Views(list.GetChildAt(2)).First(v => v.Id == Resource.Id.ivIncludeInReport));
			Assert.False(Control("FS-03").Included);
			// Each tap flips whether excluded controls are shown: first all four, then only the
			// two included, then all four again for the steps below.
			Tap(Find<View>(Resource.Id.ivShowExcluded));
			Until(() => Codes(list).SequenceEqual(new[] { "FS-01", "FS-02", "FS-03", "WH-01" }));
			Tap(Find<View>(Resource.Id.ivShowExcluded));
			Until(() => Codes(list).SequenceEqual(new[] { "FS-01", "FS-02" }));
			Tap(Find<View>(Resource.Id.ivShowExcluded));
			Until(() => list.Adapter.Count == 4);

			// Include all, verify all
			Tap(Find<View>(Resource.Id.btnMarkAllIncluded));
			// Both mark-all buttons ask first, and nothing is written until the dialog's positive
			// button is pressed.
			Answer();
			Assert.True(Control("FS-03").Included && Control("WH-01").Included);
			Tap(Find<View>(Resource.Id.btnMarkAllVerified));
			Answer();
			Assert.All(new[] { "FS-01", "FS-02", "FS-03", "WH-01" }, c => Assert.Equal("Verified", Control(c).Status));
			Assert.Empty(Instrumentation.Crashes);
		}

		// Picks child c of group g in an expandable list, as the device does
		private static void PickChild(ExpandableListView list, int iGroup, int iChild)
		{
			// The group must be expanded for its children to have rows. For group 0 expanded,
			// child 0 has flat position 1, because the group header is at 0.
			Ui(() => list.ExpandGroup(iGroup));
			PickItem(list, list.GetFlatListPosition(ExpandableListView.GetPackedPositionForChild(iGroup, iChild)));
		}

		// The quick action of a row of the controls list
		private static void ControlAction(string sCode, int iAction)
		{
			var list = Find<ListView>(Resource.Id.lstControls);
			// The code must be among the visible rows; IndexOf gives -1 otherwise. In these tests,
			// action 0 adds a positive observation, 1 a negative one, 2 edits the tags and 3
			// filters the observations.
			PickItem(list, Codes(list).IndexOf(sCode));
			Popup(iAction);
		}

		// Fills in and saves the observation screen on top
		private static void SaveObservation(int iPriority, string sPeriod, string sProblem)
		{
			Assert.IsType<ActivityAddObservation>(App.Host.CurrentActivity);
			// With sPeriod null, the priority and period already on the screen are kept; with
			// sProblem null, so is the problem text.
			if (sPeriod != null)
			{
				// iPriority is a spinner position. Position 0 was stored as priority id 701 and
				// position 1 as 702.
				Ui(() => Find<Spinner>(Resource.Id.spinnerReportActionPeriod).SetSelection(iPriority));
				Type(Find<EditText>(Resource.Id.editTextActionPeriod), sPeriod);
			}
			if (sProblem != null)
				Type(Find<View>(Resource.Id.linearLayoutProblem), sProblem);
			// Saving is a menu item. When the period is refused, the screen stays open, as the
			// first negative observation below shows.
			Menu(Resource.Id.ButtonOKAddObservation);
		}

		/// <summary>
		/// Each call queries afresh, so counts taken before and after a step can be compared.
		/// </summary>
		private static List<ReportObservation> Observations() => DatabaseInterface.Database.Table<ReportObservation>().Where(o => o.AssessmentId == 101).ToListAsync().Result;

		[Fact]
		public async Task ACustomControlIsAddedWithTagsAndItsTagsEdited()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 0);
			// The add button opens the custom control screen on top of the on-site activity.
			Tap(Find<View>(Resource.Id.ivAdd));
			Assert.IsType<ActivityAddCustomControl>(App.Host.CurrentActivity);
			Type(Find<View>(Resource.Id.ethControlDetail), "Roof access hatches are kept locked.");
			var available = Find<ExpandableListView>(Resource.Id.lvAvailableTags);
			// The tag lists load after the screen opens, so picking waits until the adapter has
			// groups.
			Until(() => available.ExpandableListAdapter != null && available.ExpandableListAdapter.GroupCount > 0);
			PickChild(available, 0, 0);
			Menu(Resource.Id.itemSave);
			Assert.Same(onSite, App.Host.CurrentActivity);
			var list = Find<ListView>(Resource.Id.lstControls);
			Until(() => list.Adapter.Count == 4);
			// Each row shows its own text, parsed one at a time
			Until(() => App.Texts(list).Count(t => t == "Roof access hatches are kept locked." || t == "The fire alarm is tested weekly and each test is recorded.") == 2);
			ReportControl custom = DatabaseInterface.Database.Table<ReportControl>().Where(c => c.Custom && c.AssessmentId == 101).FirstAsync().Result;
			// The typed detail is stored as HTML, wrapped in a paragraph.
			Assert.Equal("<p>Roof access hatches are kept locked.</p>", custom.DetailHtml);
			// One mapping is stored for each tag picked.
			Assert.Equal(1, DatabaseInterface.Database.Table<ControlMapping>().Where(m => m.ReportControlId == custom.Id).CountAsync().Result);

			// Its tags edited: one more
			ControlAction(custom.Code, 2);
			Assert.IsType<ActivityAddCustomControl>(App.Host.CurrentActivity);
			available = Find<ExpandableListView>(Resource.Id.lvAvailableTags);
			Until(() => available.ExpandableListAdapter != null && available.ExpandableListAdapter.GroupCount > 0);
			PickChild(available, 0, 1);
			// The pick is confirmed on screen before saving, so the save does not run ahead of the
			// tag being associated.
			Until(() => Find<ListView>(Resource.Id.lvAssociatedTags).Adapter.Count == 2);
			Menu(Resource.Id.itemSave);
			Assert.Same(onSite, App.Host.CurrentActivity);
			Assert.Equal(2, DatabaseInterface.Database.Table<ControlMapping>().Where(m => m.ReportControlId == custom.Id).CountAsync().Result);
			Assert.Empty(Instrumentation.Crashes);
		}

		[Fact]
		public async Task ObservationsAreAddedEditedAndDeleted()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 0);
			// The seeded assessment already has observations, so counts are checked relative to
			// this.
			int iBefore = Observations().Count;

			// A negative one: High gives 7 days, so 10 is refused
			ControlAction("FS-03", 1);
			// Priority position 0 with a period of 10 is refused with a toast and the screen stays
			// open. Period 5 is then accepted, and the problem typed before is kept.
			SaveObservation(0, "10", "The lift has no fire sign.");
			Assert.True(App.Toasted(Resource.String.Actionperiod));
			Assert.IsType<ActivityAddObservation>(App.Host.CurrentActivity);
			SaveObservation(0, "5", null);
			Assert.Same(onSite, App.Host.CurrentActivity);
			Assert.Equal(1, Control("FS-03").NegativeCount);
			ReportObservation negative = Observations().Single(o => o.Problem == "<p>The lift has no fire sign.</p>");
			// Position 0 was stored as priority 701, together with the 5-day period.
			Assert.Equal((701, 5), (negative.ActionPriorityId, negative.ActionPeriod));

			// A positive one
			ControlAction("FS-03", 0);
			// A positive observation has no period or problem; only its comments are typed before
			// the save.
			Type(Find<View>(Resource.Id.linearLayoutComments), "The lift is signed at every floor.");
			Menu(Resource.Id.ButtonOKAddObservation);
			Assert.Equal(1, Control("FS-03").PositiveCount);
			Assert.Equal(iBefore + 2, Observations().Count);

			// Edit the negative one from the observations page
			Page(onSite, 1);
			// Each observations frame holds its list inside; the first ListView under the negative
			// frame is used.
			var lists = App.Views(onSite.FindViewById(Resource.Id.flNegativeObservations)).OfType<ListView>().First();
			Until(() => Codes(lists).Contains("FS-03"));
			PickItem(lists, Codes(lists).IndexOf("FS-03"));
			// Quick action 0 on an observation row edits it. Below, action 1 deletes it with no
			// confirming dialog.
			Popup(0);
			SaveObservation(0, null, "The lift has no fire sign at ground floor.");
			Assert.Same(onSite, App.Host.CurrentActivity);
			Assert.Equal("<p>The lift has no fire sign at ground floor.</p>", Observations().Single(o => o.Id == negative.Id).Problem);

			// Delete the positive one: the control's count follows
			var positives = App.Views(onSite.FindViewById(Resource.Id.flPositiveObservations)).OfType<ListView>().First();
			Until(() => Codes(positives).Contains("FS-03"));
			PickItem(positives, Codes(positives).IndexOf("FS-03"));
			Popup(1);
			Until(() => !Codes(positives).Contains("FS-03"));
			Assert.Equal(0, Control("FS-03").PositiveCount);
			Assert.Equal(iBefore + 1, Observations().Count);
			Page(onSite, 0);
			var controls = Find<ListView>(Resource.Id.lstControls);
			// The control row's count text reads 0/1 after the delete, matching PositiveCount 0
			// and NegativeCount 1 asserted above.
			Until(() => App.Texts(controls.GetChildAt(Codes(controls).IndexOf("FS-03"))).Contains("0/1"));
			Assert.Empty(Instrumentation.Crashes);
		}

		[Fact]
		public async Task ObservationsAreFilteredByAControlAndNoLonger()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			int iControls = Page(onSite, 0);
			ControlAction("FS-02", 3);
			var pager = onSite.FindViewById<ViewPager>(Resource.Id.tabContainer);
			// The filter action moves the pager straight to the observations page, the one after
			// the controls.
			Assert.Equal(iControls + 1, pager.CurrentItem);
			var negatives = App.Views(onSite.FindViewById(Resource.Id.flNegativeObservations)).OfType<ListView>().First();
			var positives = App.Views(onSite.FindViewById(Resource.Id.flPositiveObservations)).OfType<ListView>().First();
			// While filtered, only FS-02's observations show: its one negative and no positives.
			Until(() => positives.Adapter.Count == 0 && Codes(negatives).SequenceEqual(new[] { "FS-02" }));
			Assert.Equal(ViewStates.Visible, onSite.FindViewById(Resource.Id.llFilter).Visibility);
			Assert.Equal("FS-02", onSite.FindViewById<TextView>(Resource.Id.tvControlId).Text);

			Tap(onSite.FindViewById(Resource.Id.ivRemoveControlId));
			Until(() => Codes(positives).SequenceEqual(new[] { "FS-01" }) && Codes(negatives).SequenceEqual(new[] { "FS-02" }));
			Assert.Equal(ViewStates.Gone, onSite.FindViewById(Resource.Id.llFilter).Visibility);
			// Removing the filter also clears it in the assessment controller, not only on screen.
			Assert.Null(DorveMexController.Controllers.AssessmentController.ReportControlFilterBy);
			Assert.Empty(Instrumentation.Crashes);
		}

		[Fact]
		public async Task HistoricObservationsAreDownloadedAndImported()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 1);
			Tap(onSite.FindViewById(Resource.Id.historicToggleButton));
			Tap(onSite.FindViewById(Resource.Id.downloadHistoricButton));
			Activity picker = App.Host.CurrentActivity;
			Assert.IsType<ActivityRelatedAssessments>(picker);
			var related = picker.FindViewById<ListView>(Resource.Id.relatedAssessmentItem);
			foreach (int i in new[] { 0, 1 })
				Tap(App.Views(related.GetChildAt(i)).First(v => v.Id == Resource.Id.adapterCheckBox));
			Menu(Resource.Id.action_add_related);
			Assert.Same(onSite, App.Host.CurrentActivity);
			var historic = App.Views(onSite.FindViewById(Resource.Id.flHistoricalNegativeObservations)).OfType<ListView>().First();
			// Besides the two rows, the wait holds until every progress fragment has been removed,
			// so the download has ended before the table is counted.
			Until(() => historic.Adapter != null && historic.Adapter.Count == 2 && FragmentsOf(onSite).OfType<FragProgressBar>().All(f => !f.IsAdded));
			Assert.Equal(2, DatabaseInterface.Database.Table<PreviousNegativeObservation>().CountAsync().Result);

			// Import one, to the add screen
			int iBefore = Observations().Count;
			Tap(App.Views(historic.GetChildAt(0)).First(v => v.Id == Resource.Id.tickBox));
			Tap(onSite.FindViewById(Resource.Id.importButton));
			// A single ticked observation opens the one-observation add screen. Priority position
			// 1 and a period of 20 are set there.
			SaveObservation(1, "20", null);
			Assert.Same(onSite, App.Host.CurrentActivity);
			Assert.Equal(iBefore + 1, Observations().Count);

			// Import both (the ticks were cleared), then save them all
			foreach (int i in new[] { 0, 1 })
				Tap(App.Views(historic.GetChildAt(i)).First(v => v.Id == Resource.Id.tickBox));
			Tap(onSite.FindViewById(Resource.Id.importButton));
			Assert.IsType<ActivityAddMultiObservations>(App.Host.CurrentActivity);
			var added = Find<ListView>(Resource.Id.list_multihistoric_added);
			Assert.Equal(2, added.Adapter.Count);
			Menu(Resource.Id.action_save);
			Assert.Same(onSite, App.Host.CurrentActivity);
			Assert.Equal(iBefore + 3, Observations().Count);
			Assert.Empty(Instrumentation.Crashes);
		}

		/// <summary>
		/// The cast throws if the activity is not an AndroidX FragmentActivity.
		/// </summary>
		private static IEnumerable<AndroidX.Fragment.App.Fragment> FragmentsOf(Activity activity) => ((AndroidX.Fragment.App.FragmentActivity)activity).SupportFragmentManager.Fragments;

		// A real picture, as a camera or gallery gives
		private static string Picture(string sName)
		{
			string sPath = Path.Combine(Phone.HomeFolder, sName);
			// A 1600 by 1200 JPEG at quality 90, so the width reduced on import can be checked.
			using var bitmap = new SkiaSharp.SKBitmap(1600, 1200);
			using (var canvas = new SkiaSharp.SKCanvas(bitmap))
				canvas.Clear(SkiaSharp.SKColors.SteelBlue);
			// The using declarations close the stream, and with it the file, when the method
			// returns, so the file is complete before the caller hands the path on.
			using var stream = File.Create(sPath);
			bitmap.Encode(stream, SkiaSharp.SKEncodedImageFormat.Jpeg, 90);
			return sPath;
		}

		[Fact]
		public async Task FilesAreAddedOpenedAndDeletedUnlessInUse()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 2);
			var grid = Find<GridView>(Resource.Id.FilesView);
			Assert.Equal(1, grid.Adapter.Count);

			Tap(onSite.FindViewById(Resource.Id.btnCamera));
			// The app's camera request is answered only once it is pending, as a camera app would
			// answer it.
			Until(() => App.Host.PendingRequest?.Kind == DeviceRequestKind.Camera);
			App.Host.AnswerCamera(Picture("camera.jpg"));
			Until(() => grid.Adapter.Count == 2);
			Tap(onSite.FindViewById(Resource.Id.btnGallery));
			Until(() => App.Host.PendingRequest?.Kind == DeviceRequestKind.Gallery);
			App.Host.AnswerGallery(Picture("gallery.jpg"));
			Until(() => grid.Adapter.Count == 3);
			var files = DatabaseInterface.Database.Table<AssessmentFile>().ToListAsync().Result;
			AssessmentFile fromGallery = files.Single(f => f.FilePath.EndsWith("gallery.jpg"));
			using (var resized = SkiaSharp.SKBitmap.Decode(fromGallery.FilePath))
				Assert.Equal(800, resized.Width);
			// The camera picture is kept as a separate file that exists on disk.
			Assert.Contains(files, f => f.FilePath.EndsWith(".jpg") && f != fromGallery && File.Exists(f.FilePath));

			// Open one
			int iGallery = Enumerable.Range(0, grid.ChildCount).First(i => App.Texts(grid.GetChildAt(i)).Contains("gallery.jpg"));
			PickItem(grid, iGallery);
			// Action 0 opens the file; the intent is queued rather than started, and its type is
			// checked.
			Popup(0);
			Assert.True(App.Host.Opened.TryDequeue(out Intent opened));
			Assert.Equal("image/*", opened.Type);

			// The one in use by FS-02's observation is refused
			int iInUse = Enumerable.Range(0, grid.ChildCount).First(i => App.Texts(grid.GetChildAt(i)).Contains("fire-alarm-panel.png"));
			PickItem(grid, iInUse);
			Popup(1);
			// The file used by an observation is refused with a dialog naming the control.
			// Answering only dismisses it, and the grid keeps all three tiles.
			Assert.Contains("FS-02", ((AlertDialog)Dialog.Showing.Last()).Message);
			Answer();
			Assert.Equal(3, grid.Adapter.Count);

			// The new one goes
			PickItem(grid, iGallery);
			Popup(1);
			Answer();
			Until(() => grid.Adapter.Count == 2);
			// Deleting removes the file from disk as well as its tile.
			Assert.False(File.Exists(fromGallery.FilePath));
			Assert.Empty(Instrumentation.Crashes);
		}

		// The rich-text field of the comment dialog on top
		private static EditText CommentField()
		{
			var dialog = (AlertDialog)Dialog.Showing.Last(d => !d.IsHidden);
			// The field is the first EditText inside the newest dialog still showing.
			return App.Views(dialog.View).OfType<EditText>().First();
		}

		[Fact]
		public async Task CommentsAreAddedWithFormattingEditedAndDeleted()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 3);
			var list = Find<ListView>(Resource.Id.lvComments);
			int iBefore = list.Adapter.Count;

			Tap(onSite.FindViewById(Resource.Id.imageViewCommentAdd));
			EditText field = CommentField();
			View editor = (View)field.Parent;
			// The parents are climbed up to the rich-text editor, whose toolbar holds the format
			// buttons.
			while (!(editor is CustomUIElements.EditTextHtml))
				editor = (View)editor.Parent;
			Type(field, "Roof access");
			// Selecting the whole text makes the bold button format all of it.
			App.Host.RunOnMainSync(() => field.SetSelection(0, field.Text.Length));
			Tap(editor.FindViewById(CustomUIElements.Resource.Id.btnBold));
			App.Host.RunOnMainSync(() => field.SetSelection(field.Text.Length, field.Text.Length));
			// With the caret at the end, bold is tapped again so the text typed afterwards is not
			// bold.
			Tap(editor.FindViewById(CustomUIElements.Resource.Id.btnBold));
			App.Host.RunOnMainSync(() => field.EditableText.Insert(field.Text.Length, "\n"));
			// The bullet button starts a list on the new empty line, so the text inserted next
			// becomes a list item.
			Tap(editor.FindViewById(CustomUIElements.Resource.Id.btnBulletList));
			Ui(() => field.EditableText.Insert(field.Text.Length, "Hatch locked"));
			Answer();
			Until(() => list.Adapter.Count == iBefore + 1);
			// The last row of the comment table is taken as the new one.
			Comment added = DatabaseInterface.Database.Table<Comment>().ToListAsync().Result.Last();
			Assert.True(added.CommentHtml.Contains("<strong>Roof access</strong>"), added.CommentHtml);
			Assert.Contains("<ul><li>Hatch locked", added.CommentHtml);

			// Edited: the dialog comes back with the formatting
			int iRow = Enumerable.Range(0, list.ChildCount).First(i => App.Texts(list.GetChildAt(i)).Any(t => t.Contains("Hatch locked")));
			PickItem(list, iRow);
			Popup(0);
			field = CommentField();
			// In the edit dialog, a list item comes back as a tab, a bullet and a tab before its
			// text.
			Assert.Contains("\t•\tHatch locked", field.Text);
			Ui(() => field.EditableText.Insert(field.Text.Length, " and alarmed"));
			Answer();
			Until(() => DatabaseInterface.Database.Table<Comment>().Where(c => c.Id == added.Id).FirstAsync().Result.CommentHtml.Contains("Hatch locked and alarmed"));
			// The bold kept from the first save must survive the edit.
			Assert.Contains("<strong>Roof access</strong>", DatabaseInterface.Database.Table<Comment>().Where(c => c.Id == added.Id).FirstAsync().Result.CommentHtml);

			// Deleted
			PickItem(list, iRow);
			// Action 1 deletes the comment at once, with no dialog to answer.
			Popup(1);
			Until(() => list.Adapter.Count == iBefore);
			// The table and the list hold the same number of comments.
			Assert.Equal(iBefore, DatabaseInterface.Database.Table<Comment>().CountAsync().Result);
			Assert.Empty(Instrumentation.Crashes);
		}

		[Fact]
		public async Task TheWorkIsUploadedAndComesBack()
		{
			Activity onSite = await App.OpenOnSiteAsync();
			Page(onSite, 0);
			ControlAction("FS-03", 1);
			// Priority position 1 with a 25-day period, checked as 702 and 25 after the round
			// trip.
			SaveObservation(1, "25", "The lift lobby door does not close.");
			Page(onSite, 3);
			Tap(onSite.FindViewById(Resource.Id.imageViewCommentAdd));
			// The lines starting with a tab, a bullet and a tab are saved as list items, which the
			// wait below checks through their <li> tags.
			Type(CommentField(), "Lift lobby checked\n\t•\tDoor 2F-03\n\t•\tDoor 2F-07");
			Answer();
			Until(() => DatabaseInterface.Database.Table<Comment>().ToListAsync().Result.Any(c => c.CommentHtml.Contains("<li>Door 2F-07")));
			List<Comment> lstComments = DatabaseInterface.Database.Table<Comment>().ToListAsync().Result;
			// The comment is rendered from its HTML now, so the text shown after the download can
			// be compared with it.
			string sShown = CustomUIElements.HtmlText.FromHtml(lstComments.Single(c => c.CommentHtml.Contains("<li>Door 2F-07")).CommentHtml).ToString();

			// Back to the jobs page, upload, then download again
			App.Host.SendBackKey();
			App.Host.WaitForIdleSync();
			Activity jobs = App.Host.CurrentActivity;
			Assert.IsType<ActivityTask>(jobs);
			// Comments go up only with this preference on, so it is set before the upload.
			ViewUtility.SetUserPreference(ViewUtility.PREF_UPLOADCOMMENTS, Phone.Context, true);
			App.TaskAction(jobs, 0, Resource.String.job_upload);
			Until(() => App.Toasted(Resource.String.job_uploaded));
			// Deleting the job after the upload removes its local observations, so those found
			// later must have come back from the download.
			App.TaskAction(jobs, 0, Resource.String.job_delete);
			Answer();
			Assert.Empty(Observations());
			// The toast queue is emptied, so what is queued afterwards comes from the download.
			while (Toast.Shown.TryDequeue(out _))
			{
			}
			App.Download(jobs, 0, Resource.String.job_download);
			Until(() => App.Toasted(Resource.String.job_downloaded));
			Assert.Contains(Observations(), o => o.Problem == "<p>The lift lobby door does not close.</p>" && o.ActionPeriod == 25 && o.ActionPriorityId == 702);
			// The comment with a list comes back as one, and shows as it did
			Assert.Equal(lstComments.Count, DatabaseInterface.Database.Table<Comment>().CountAsync().Result);
			Assert.Contains(DatabaseInterface.Database.Table<Comment>().ToListAsync().Result, c => CustomUIElements.HtmlText.FromHtml(c.CommentHtml).ToString() == sShown);
			Assert.Empty(Instrumentation.Crashes);
		}
	}
}
