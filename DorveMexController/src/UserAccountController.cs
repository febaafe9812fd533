/*
 * Signs a user in, either against the server or against the user record already stored on the
 * device, and answers questions about that user's active task, assessment and stock sentences. A
 * network login posts the credentials together with device storage and model details.
 * LogInDataReturnAsync then checks the reply, syncs the static tables, replaces the stored User
 * row and builds the per-weekday non-working texts that GetNonWorkingDayString later returns.
 * Results and progress reach the caller through the OnDataReturn delegate held in
 * m_delLogInReturn, not through return values. NetworkLoginAsync and VersionCheck both replace
 * that delegate and the cancellation source, so the most recent call decides where messages go and
 * what LoginCancelled stops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using DatabaseUtility;
using CalbeRel;

namespace DorveMexController
{
    public class UserAccountController
    {
        //Internal logon form parameters
        private Constants.OnDataReturn m_delLogInReturn;         //Delegate method to call when logon returns
        private string m_sLogInUsername;                            //User name parameter sent for network logon
        private string m_sLogInPassword;                            //Password parameter sent for network logon
        private CancellationTokenSource m_cancelTokenSource;        //Cancellation token source to stop data access threads
        private CancellationToken m_cancelToken;                    //Cancellation token to stop data access threads
        private XmlHttpCommunicator m_httpLogInCommunicator;        //XmlHttpCommunicator instance for all logon ancitvities
        /// <summary>
        /// Set by NetworkLoginAsync and used for the confirmation dialog and resource strings; it
        /// stays null until the first network login.
        /// </summary>
        private Context m_context;
        /// <summary>
        /// True only between a successful LocalLogin and the next LogInDataReturnAsync, which
        /// clears it at its start.
        /// </summary>
        private bool m_isLocalLogin;

        //Response Message Constants
        public const string NONETWORK = "NoNetwork";
        /// <summary>
        /// Payloads passed as the delegate's second argument: LOGINSUCCESS and DOWNLOADINGDATA go
        /// with MSG, USERNOTRECOGNISED and NOUSERSINDATABASE with FAILURE.
        /// </summary>
        public const string LOGINSUCCESS = "LogInSuccess";
        public const string USERNOTRECOGNISED = "UserNotRecognised";
        public const string DOWNLOADINGDATA = "DownloadingData";
        public const string NOUSERSINDATABASE = "NoUsersInDatabase";

        /// <summary>
        /// One entry per weekday, indexed by DayOfWeek with Sunday as 0. A null entry means either
        /// a full working day or that no network login has filled the array yet.
        /// </summary>
        private string[] m_asHolidayDay = new string[7];

        public UserAccountController()
        {
            m_isLocalLogin = false;
        }

        //This function returns if user data exists in database
        public async Task<bool> UserDataExists(string sUsername, string sPassword)
        {
            // Both names are lowercased and trailing-trimmed before comparison.
            sUsername = sUsername.ToLower();
            sUsername = sUsername.TrimEnd();

            // Returns true only when a different user is already stored and at least one
            // downloaded task exists; the same user, no stored user, or no tasks all give false.
            // For example, a stored "Alice " and an input of "alice" both become "alice", so the
            // result is false.
            var existingUser = GetUser();
            if (existingUser != null)
            {
                if (existingUser.Username.ToLower().TrimEnd() != sUsername)
                {
                    // Awaits the task list from the shared SymetroTasksController, so
                    // Controllers.CreateControllers must already have run.
                    List<TaskDetails> downloadedTasks = await Controllers.SymetroTasksController.GetAllDownloadTasksAsync();
                    if (downloadedTasks.Count > 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        //Network login (logs in remote, not persistent)
        public async Task<bool> NetworkLoginAsync(string sUsername, string sPassword, Constants.OnDataReturn delDataReturn, bool bForce, Context context)
        {
            m_context = context;

            // Ok, we'll tell the server what we want
            JsonObject loginDetails = new JsonObject();
            // The body sent is {"Application":{"username":…,"password":…},"DeviceStatus":{…}},
            // posted as a JSON string.
            JsonObject credentials = new JsonObject();
            credentials.Add("username", sUsername);
            credentials.Add("password", sPassword);

            loginDetails.Add("Application", credentials);
            JsonObject deviceStatus = GetDeviceStatus();

            loginDetails.Add("DeviceStatus", deviceStatus);


            //Set logon paramaters and send login communication
            m_delLogInReturn = delDataReturn;
            // Kept in fields because LogInDataReturnAsync and the dialog handler run after this
            // method's locals are gone; the plain password is later hashed into the User record.
            m_sLogInUsername = sUsername;
            m_sLogInPassword = sPassword;

            // login
            m_httpLogInCommunicator = new XmlHttpCommunicator(LogInMessage, URLConsts.LOGIN, 5);
            m_httpLogInCommunicator.PostParameters = loginDetails.ToString();
            // Each login gets a fresh source. m_cancelToken is copied from it, and that token is
            // what LogInDataReturnAsync checks.
            m_cancelTokenSource = new CancellationTokenSource();
            m_cancelToken = m_cancelTokenSource.Token;

            var bUserRecognised = false;

            var args = await m_httpLogInCommunicator.StartAsync(m_cancelTokenSource, "User");
            string sResult = XmlParser.GetFirstItemByTag(args.XmlDocumentRead, "message");
            if (sResult != null)
            {
                // The user counts as recognised only when the reply's first message element
                // exactly equals the localised welcomemessage text; a missing element leaves it
                // false.
                bUserRecognised = sResult.Equals(m_context.Resources.GetString(Resource.String.welcomemessage));
            }

            // The dialog appears only when the code is 0, the server recognised the user and
            // bForce is set. In every other case the reply goes straight to LogInDataReturnAsync.
            if ((args.Code == 0) & bUserRecognised & bForce)
            {
                //Ask user if they want to update the user as well
                AlertDialog.Builder alert = new AlertDialog.Builder(m_context);
                var user = Controllers.UserAccountController.GetUser();
                // GetUser may return null here, and then no username is named.
                var msg = m_context.Resources.GetString(Resource.String.validcredentials) + " Username " + user?.Username + " " + m_context.Resources.GetString(Resource.String.newuserwilldelete);
                alert.SetMessage(msg);
                alert.SetTitle(Resource.String.warning);
                // Inside the handler, the stored tables and file root are wiped before the login
                // request is sent again, so the fresh reply repopulates an empty database. If
                // UserDataExists is false, nothing is wiped and the reply logs in as it is.
                alert.SetPositiveButton(Resource.String.yes, async (s, a) =>
                {
                    // Checks again with the stored login name and password, so the wipe happens
                    // only when a different user is stored and has downloaded tasks.
                    var updateUser = await UserDataExists(m_sLogInUsername, m_sLogInPassword);
                  
                    if (updateUser)
                    {
                        // bForce is already true on this path, because the dialog is only built
                        // when it is set.
                        if (bForce)
                        {
                            // Tables are dropped before the file tree is deleted and the database
                            // is rebuilt. An IOException from the delete is reported as MSG, and
                            // the rebuild still goes ahead.
                            await DatabaseInterface.DropAllTablesAsync();

                            try
                            {
                                DirectoryInfo dir = new DirectoryInfo(DatabaseInterface.GetFileRoot());
                                dir.Delete(true);
                            }
                            catch (IOException e)
                            {
                                if (m_delLogInReturn != null)
                                {
                                    m_delLogInReturn(Constants.MSG, e.Message);
                                }
                            }
                    
                            await DatabaseInterface.InitialiseDatabaseAsync();

                            
                            // Reuses the stored communicator and cancellation source and replaces
                            // args, so the handler below sees the post-wipe reply.
                            args = await m_httpLogInCommunicator.StartAsync(m_cancelTokenSource, "User");
                            
                            await LogInDataReturnAsync(args, bForce);
                            
                        }
                    }
                    else
                    {
                        await LogInDataReturnAsync(args, bForce);
                    }
                });
                // The caller receives CANCELLED when the user declines the wipe.
                alert.SetNegativeButton(Resource.String.no, (s, a) => { m_delLogInReturn(Constants.CANCELLED, null); });
                // Show returns at once, so NetworkLoginAsync finishes before the user answers; the
                // outcome reaches the caller only through the delegate.
                alert.Show();
            }
            else
            {
                await LogInDataReturnAsync(args, bForce);
            }
            // Returns true whatever happened; success or failure is reported through
            // m_delLogInReturn.
            return true;
        }

        /// <summary>
        /// Handed to the communicator so that its progress text is forwarded to the caller as MSG.
        /// </summary>
        private void LogInMessage(string sMessage)
        {
            m_delLogInReturn(Constants.MSG, sMessage);
        }

        private JsonObject GetDeviceStatus()
        {
            JsonObject result = new JsonObject();
            // Reads block counts for external storage. Used space is total blocks minus available
            // blocks, and both totals are multiplied by the block size.
            var path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath;
            StatFs stats = new StatFs(path);
            long Total = stats.BlockCountLong;
            long Used = stats.BlockCountLong - stats.AvailableBlocksLong;
            long BlockSize = stats.BlockSizeLong;
            long lTotal = Total * BlockSize;
            long lUsed = Used * BlockSize;
            // With 1,000,000 blocks, 400,000 available and 4096-byte blocks, used is 2,457,600,000
            // bytes and total is 4,096,000,000 bytes, giving "2.3 GB/3.8 GB used".
            string used = ConvertToGigabytes(lUsed) + "/" + ConvertToGigabytes(lTotal) + " used";
            result.Add("storageused", used);
            // Manufacturer and model, followed by the release name with the SDK level in brackets.
            result.Add("device", Build.Manufacturer + " " + Build.Model);
            result.Add("androidversion", Build.VERSION.Release + " (" + Build.VERSION.SdkInt + ")");
            return result;
        }

        private string ConvertToGigabytes(long lBytes)
        {
            // Divides by 1024³ and formats to one decimal place in the current culture, so
            // 1,610,612,736 bytes gives "1.5 GB".
            double fGb = lBytes / 1073741824.0;
            return fGb.ToString("N1") + " GB";
        }


        public void LoginCancelled()
        {
            // Cancels whichever source the latest NetworkLoginAsync or VersionCheck created;
            // before either has run, the field is null.
            m_cancelTokenSource.Cancel();
        }

        private async Task LogInDataReturnAsync(XmlHttpCommunicator.XmlHttpCommunicatorReturnArgs args, bool bForce)
        {
            // Cleared first, so any network reply, successful or not, ends the local-login flag.
            m_isLocalLogin = false;

            switch (args.Code)
            {
                case Constants.SUCCESS:
                        // On a cancelled login this throws OperationCanceledException out of the
                        // method instead of calling the delegate.
                        if (m_cancelToken.IsCancellationRequested)
                        {
                            m_cancelToken.ThrowIfCancellationRequested();
                        }

                        if (args.XmlDocumentRead == null)
                        {
                            m_delLogInReturn(Constants.FAILURE, USERNOTRECOGNISED);
                            Logger.Error("Login failed - User not recognised (return arguments XmlDocument is null)");
                            return;
                        }

                        User user;
                        try
                        {
                            // The ExcludedStockSentenceField rows are deleted before the user is
                            // parsed, so they are gone even when parsing then fails. An exception
                            // from either step leads to the not-recognised failure below.
                            await DatabaseInterface.Database.DeleteAllAsync<ExcludedStockSentenceField>();
                            user = User.CreateRecord(args.XmlDocumentRead) as User;
                        }
                        catch
                        {
                            user = null;
                        }


                        if (user == null)
                        {
                            m_delLogInReturn(Constants.FAILURE, USERNOTRECOGNISED);
                            Logger.Error("Login failed - User not recognised (user key in XmlDocument is null)");
                            return;
                        }

                        m_delLogInReturn(Constants.MSG, LOGINSUCCESS);
                        m_delLogInReturn(Constants.MSG, DOWNLOADINGDATA);
                        // Stores a hash of the password typed for this login, which LocalLogin
                        // later checks with PasswordHash.ValidatePassword.
                        user.Password = PasswordHash.CreateHash(m_sLogInPassword);
                               

                        //Data tables need to be downloaded first - this is a requirement of a number of them 
                        // synchronously pull all the domestic config tables
                        var result = await DatabaseInterface.SyncStaticTablesAsync(DownloadTablesMessageReturn, m_cancelTokenSource, user.Id, false);
                        // A failed sync reports FAILURE and ends the login; the user is not stored.
                        if (!result)
                        {
                            // The previously stored User row is kept, because the delete below is
                            // not reached.
                            m_delLogInReturn(Constants.FAILURE, null);
                            return;
                        }
                        // The sync was given the same cancellation source that LoginCancelled
                        // cancels; a cancel during the sync throws here, before the stored user is
                        // replaced.
                        m_cancelToken.ThrowIfCancellationRequested();
                        //The user has logged in - delete all existing user data and create new entry in database
                        await DatabaseInterface.Database.DeleteAllAsync<User>();
                        // Every User row is deleted before this insert, so at most one User row
                        // exists after a network login.
                        DatabaseInterface.InsertRecord(user);
                        // The weekday texts are built from the freshly synced UserHour table, so
                        // this step must come after the sync.
                        await SetupNonWorkingDayStringsAsync();
                        m_delLogInReturn(Constants.SUCCESS, null);
                
                    break;

                case Constants.FAILURE:
                    m_delLogInReturn(Constants.FAILURE, args.Message);
                    break;

                case Constants.CANCELLED:
                    // A cancelled request is reported as FAILURE with no message. Codes other than
                    // these three produce no callback at all.
                    m_delLogInReturn(Constants.FAILURE, null);
                    break;
            }
        }

        private async Task SetupNonWorkingDayStringsAsync()
        {
        

            // For each weekday, finds UserHour names that start with the lowercase English day
            // name and end in morning or afternoon. Both present leaves the entry null, only
            // afternoon gives nonworkingmorning, only morning gives nonworkingafternoon, and
            // neither gives nonworkingday. For example, if only "monday_morning" is stored,
            // Monday's entry becomes the nonworkingafternoon text.
            List<UserHour> userHours = await DatabaseInterface.Database.Table<UserHour>().ToListAsync();

            // The order matches DayOfWeek numbering with Sunday first, which
            // GetNonWorkingDayString depends on.
            String[] asWeekday = { "sunday", "monday", "tuesday", "wednesday", "thursday", "friday", "saturday" };

            for (int i = 0; i < 7; i++)
            {
                // Reset on every pass, so a day that is now fully worked goes back to null.
                m_asHolidayDay[i] = null;
                bool bMorning = false;
                bool bAfternoon = false;

                foreach (UserHour userHour in userHours)
                {
                    // Matching is case-sensitive, so stored names must use the lowercase day name.
                    if (userHour.Name.StartsWith(asWeekday[i]))
                    {
                        if (userHour.Name.EndsWith("morning"))
                        {
                            bMorning = true;
                        }
                        else if (userHour.Name.EndsWith("afternoon"))
                        {
                            bAfternoon = true;
                        }
                    }
                }

                if (!(bMorning & bAfternoon))
                {
                    if (!bMorning & bAfternoon)
                    {
                        m_asHolidayDay[i] = AndroidContext.Instance.GetString(Resource.String.nonworkingmorning);
                    }
                    else if (bMorning && !bAfternoon)
                    {
                        m_asHolidayDay[i] = AndroidContext.Instance.GetString(Resource.String.nonworkingafternoon);
                    }
                    else if (!bMorning && !bAfternoon)
                    {
                        m_asHolidayDay[i] = AndroidContext.Instance.GetString(Resource.String.nonworkingday);
                    }
                }
            }
        }

        public string GetNonWorkingDayString(DayOfWeek dow)
        {
            // Casts the DayOfWeek to an index from 0 to 6 and returns null for a full working day.
            // It also returns null for every day if no network login has succeeded since this
            // controller was created, because only that path fills the array.
            return m_asHolidayDay[(int)dow];
        }
        
        


        private void DownloadTablesMessageReturn(string sMessage)
        {
            // Relays table-sync progress to the caller as MSG.
            m_delLogInReturn(Constants.MSG, sMessage);

        }

        //Local login
        public void LocalLogin(string sUsername, string sPassword, Constants.OnDataReturn delDataReturn)
        {
            // Checks against the one stored User: the name is compared case-insensitively without
            // trimming, and the password is checked against the stored hash. On success, session
            // information is cleared, the local flag is set and SUCCESS is reported; the delegate
            // is called before this method returns.
            var user = GetUser();
            if (user != null)
            {
                if ((user.Username.ToLower() == sUsername.ToLower()) && PasswordHash.ValidatePassword(sPassword, user.Password))
                {
                    //Reset session id
                    XmlHttpCommunicator.DeleteSessionInformation();
                    m_isLocalLogin = true;
                    delDataReturn(Constants.SUCCESS, null);
                }
                else
                {
                    delDataReturn(Constants.FAILURE, USERNOTRECOGNISED);
                }
            }
            else
            {
                // NOUSERSINDATABASE separates an empty User table from a wrong name or password.
                delDataReturn(Constants.FAILURE, NOUSERSINDATABASE);
            }
        }

        public async Task InitialiseDatabase()
        {
            // The forced-login path in NetworkLoginAsync runs the same initialisation after
            // dropping all tables.
            await DatabaseInterface.InitialiseDatabaseAsync();
        }

        public void ReinitialiseDatabase()
        {
            DatabaseInterface.CreateStaticDBConnection();
        }

        public void UpdateUser(User user)
        {
            DatabaseInterface.UpdateRecord(user);
        }

        public User GetUser()
        {
            return DatabaseInterface.GetUser();
        }

        public TaskDetails GetCurrentTask()
        {
            // A zero ActiveTaskDetailsID means no active task and gives null, just as a missing
            // user does.
            User user = GetUser();
            if (user == null)
            {
                return null;
            }
            if (user.ActiveTaskDetailsID == 0)
            {
                return null;
            }
            return DatabaseInterface.GetTaskById(user.ActiveTaskDetailsID);
            
        }

        public async Task<Assessment> GetCurrentAssessmentAsync()
        {


            var taskDetails = GetCurrentTask();
            if (taskDetails == null)
            {
                return null;
            }
            // Looks the assessment up by the task's AssessmentId and gives null when no row has
            // that id.
            return await DatabaseInterface.Database.FindAsync<Assessment>(taskDetails.AssessmentId);
           
        }

        public int GetCurrentAssessmentId()
        {
            var taskDetails = GetCurrentTask();
            if (taskDetails == null)
            {
                // 0 stands for no current task; GetClientIdForCurrentAssessment passes it on to
                // the lookup.
                return 0;
            }
            return taskDetails.AssessmentId;
        }

        public int GetClientIdForCurrentAssessment()
        {
            // -1 means no assessment was found, which includes the case of no current task.
            Assessment assessment = DatabaseInterface.GetAssessmentById(GetCurrentAssessmentId());
            if (assessment == null)
            {
                return -1;
            }
            return assessment.CompanyId;
        }

        public async Task<List<StockSentence>> GetAllStockSentencesAsync(string code, bool bPositive)
        {
            int companyId = GetClientIdForCurrentAssessment();

            // Returns null, not an empty list, when there is no current assessment.
            if (companyId == -1)
            {
                return null;
            }

            // Keeps rows whose ControlCode is the given code or "All", whose ClientId is 0 or the
            // assessment's company, and whose IsPositive equals bPositive. For code "C1" and
            // company 42, a row with "All" and ClientId 0 is kept, but a row with ClientId 7 is
            // not.
            return await DatabaseInterface
                .Database.Table<StockSentence>()
                .Where(ss => (ss.ControlCode == code || ss.ControlCode == "All") && (ss.ClientId == 0 || ss.ClientId == companyId) && ss.IsPositive == bPositive).ToListAsync();
        }

        public bool isLocalLogin()
        {
            return m_isLocalLogin;
        }

        public async Task<bool> VersionCheck(string sCurrentVersion, Constants.OnDataReturn delMessageReturn)
        {
            // Replaces the login delegate and cancellation source, so LogInMessage and
            // LoginCancelled now act for this check; m_cancelToken stays as the last login set it.
            m_delLogInReturn = delMessageReturn;
            m_cancelTokenSource = new CancellationTokenSource();
            XmlHttpCommunicator httpCommunicator = new XmlHttpCommunicator(LogInMessage, URLConsts.VERSION_CHECK, 3);
            var args = await httpCommunicator.StartAsync(m_cancelTokenSource);
            switch (args.Code)
            {
                case Constants.SUCCESS:
                case Constants.NORESYNC:
                    // SUCCESS and NORESYNC both compare the reply's first Version element to
                    // sCurrentVersion exactly. A missing element gives false unless
                    // sCurrentVersion is also null.
                    string sVersion = XmlParser.GetFirstItemByTag(args.XmlDocumentRead, "Version");
                    if (sVersion == sCurrentVersion)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }

                default:
                    // Any other code is reported through the delegate and still returns true, so a
                    // failed check does not count as a version mismatch.
                    m_delLogInReturn(args.Code, args.Message);
                    return true;
            }

        }




    }
}
