/*
 * Shows a list of report observations that arrive as a JSON string in the launching intent, lets
 * the user open any one of them in ActivityAddObservation for editing, and saves the whole list on
 * request. OnCreate loads the action priorities before it builds the adapter, then deserializes
 * the list and copies it into the adapter. The adapter calls ReportButtonPressed when a row's edit
 * button is pressed. The edited copy comes back through OnActivityResult and replaces the entry
 * with the same Id in mListAddedObservations, and the adapter is then refilled. Saving writes each
 * observation and its linked control in list order, and the screen closes only if every write
 * succeeds.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using static DorveMexController.Controllers;
using CalbeRel;
using Console = System.Console;

namespace DorveMexView
{
    [Activity(Label = "ActivityAddMultiObservations")]
    public class ActivityAddMultiObservations : Activity, IReportAdapterCallBack
    {
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewUtility.InitialiseActivity(this);
            SetContentView(Resource.Layout.layout_multihistoric);
            var listViewObservations = FindViewById(Resource.Id.list_multihistoric_added) as ListView;

            // The priorities are awaited before the adapter is created because each row's spinner
            // is filled from this list, and spinner positions are mapped straight back onto it.
            var actionPriorities = await AssessmentController.GetRiskActionPrioritiesAsync();

            mAdapter = new AdapterMultiObservations(this, actionPriorities);
            listViewObservations.Adapter = mAdapter;

            ActionBar.SetTitle(Resource.String.activity_title_add_observation);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            string jsonStringList = Intent.GetStringExtra(INTENT_ADDLIST);
            // mListAddedObservations is the list that UpdateList copies into the adapter and that
            // SaveObservations writes out, so it must be set before either runs.
            mListAddedObservations = JsonConvert.DeserializeObject<List<ReportObservation>>(jsonStringList);
            UpdateList();
            Console.WriteLine("Break");
        }

        private void UpdateList()
        {
            // The adapter is cleared before AddAll so that refilling it after an edit does not
            // show every observation twice.
            mAdapter.Clear();
            mAdapter.AddAll(mListAddedObservations);
            mAdapter.NotifyDataSetChanged();
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.actionbar_save_cancel, menu);
            return true;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
                case Resource.Id.action_save:
                    // The result is set before saving because SaveObservations can return early on
                    // a failed record, which leaves the screen open; otherwise it closes it.
                    SetResult(Result.Ok);
                    SaveObservations();
                    return true;
                // Cancel writes nothing, reports Canceled to the caller, and closes with the
                // downward transition.
                case Resource.Id.action_cancel:
                    SetResult(Result.Canceled);
                    Finish();
                    ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
                    return true;
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        //IReportAdapterCallBack
        public void ReportButtonPressed(ReportObservation observation)
        {
            // The observation is remembered here, and OnActivityResult then replaces it with the
            // edited copy that comes back.
            mCurrentObservationEdited = observation;
            Intent intent = new Intent(this, typeof(ActivityAddObservation));
            // The edit screen receives the observation as JSON under "AddFromMultiHistoric", and
            // the edited copy is read back under the same key in OnActivityResult.
            string json = JsonConvert.SerializeObject(observation);
            intent.PutExtra("AddFromMultiHistoric", json);
            intent.PutExtra("AddMultiHistoric", true);
            StartActivityForResult(intent, REQUEST_EDIT_MULTI_HISTORIC_OBS);
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_UP, this);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Results that are not Ok, such as a cancelled edit, leave the list as it was.
            if (resultCode == Result.Ok)
            {
                switch (requestCode)
                {
                    case REQUEST_EDIT_MULTI_HISTORIC_OBS:
                        string jsonString = data.GetStringExtra("AddFromMultiHistoric");
                        // Only the Id of the returned copy is used to find which entry to replace,
                        // so the edit screen must keep it unchanged.
                        mCurrentObservationEdited = JsonConvert.DeserializeObject<ReportObservation>(jsonString);
                        UpdateObservationList();
                        UpdateList();
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces the entry whose Id matches the edited copy. For example, with Ids [5, 8, 9] and
        /// a returned Id of 8, FindIndex gives 1 and entry 1 is replaced. An Id not in the list
        /// gives -1, and the edit is dropped.
        /// </summary>
        private void UpdateObservationList()
        {
            var index = mListAddedObservations.FindIndex(obs => obs.Id == mCurrentObservationEdited.Id);
            if (index > -1)
            {
                mListAddedObservations[index] = mCurrentObservationEdited;
            }
        }

        /// <summary>
        /// Writes are not rolled back. If the third of five records fails, the first two
        /// observations and their controls stay saved, the last three are not tried, and the screen
        /// stays open after the toast.
        /// </summary>
        private void SaveObservations()
        {
            foreach (var observation in mListAddedObservations)
            {
                // The linked control is read before the record is written so that the failure
                // message can name its code.
                var control = observation.LinkReportControl;
                var success = AssessmentController.UpdateOrCreateRecord(observation);
                if (!success)
                {
                    var message = "Observation for Control " + control.Code + " cannot be saved";
                    Toast.MakeText(this, message, ToastLength.Short).Show();
                    return;
                }
                // Each saved observation raises its control's NegativeCount by one, for example
                // from 3 to 4. The control's Status follows that observation's verify checkbox,
                // and the control is then written as a separate record.
                control.NegativeCount += 1;
                control.Status = observation.ControlVerified ? "Verified" : "Unverified";
                AssessmentController.UpdateRecord(control);
            }

            Finish();
            ViewUtility.SetTransitionAnimation(ViewUtility.TransitionDirection.TRANS_DOWN, this);
        }

        /// <summary>
        /// Intent extra key under which the caller passes the JSON list of observations.
        /// </summary>
        public const string INTENT_ADDLIST = "intent_addlist";

        private List<ReportObservation> mListAddedObservations;
        private AdapterMultiObservations mAdapter;

        private ReportObservation mCurrentObservationEdited;
        /// <summary>
        /// Request code used to match the edit screen's result in OnActivityResult.
        /// </summary>
        public const int REQUEST_EDIT_MULTI_HISTORIC_OBS = 1;
    }
}
