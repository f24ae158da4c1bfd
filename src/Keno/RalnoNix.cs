/*
 * Drives the app from launch to the Lobby through a state machine in which assigning
 * ConnectionState runs the step for the new state. Each step either decides locally or starts a
 * coroutine request, and each result assigns the next state. The usual path is latest-version
 * check, then AddUser for unknown users, then CheckForGameInfo with a download or refine, then
 * CheckForSession with an upload or download, then Connected. Server counters fetched in the first
 * step are compared with the encrypted Session.binary kept under dataDirectory. After a scene
 * loads, OnConnected handlers start game services and image downloads. Pause, quit, crash logging
 * and local notifications also save the session.
 */
namespace Keno
{
    using DG.Tweening;
    using Facebook.MiniJSON;
    using Prime31;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.SceneManagement;

    /// <summary>
    /// Persists across scenes (see Awake) and is reached through the lazy Instance lookup. Its
    /// fields hold the server and local session counters shared by the connection steps.
    /// </summary>
    public class RalnoNix : MonoBehaviour
    {
        /// <summary>
        /// Base of every endpoint built here: GAME_CODE is appended next, then the route and its
        /// query string.
        /// </summary>
        public const string SOCIAL_KENESIS_URL = "https://casino.example/api/v1";
        public const string GAME_CODE = "/kenoandriod";
        /// <summary>
        /// Sent with most requests, and in IsEligibleForOfflineGameplay it must appear within the
        /// game info's supportedVersions text.
        /// </summary>
        public const string APP_VERSION = "1.0";
        public const string FILE_FORMAT = "json";

        public RectTransform alertsTransform;

        /// <summary>
        /// Read from "isLogin" in the latest-version response; true skips AddUser and goes straight
        /// to CheckForGameInfo.
        /// </summary>
        private bool isUserExists = false;
        /// <summary>
        /// Read from "isUserSessionExists"; false sends CheckForSession straight to UploadSession,
        /// and it decides whether RefineSession runs before the upload in the UploadSession state.
        /// </summary>
        private bool isSessionExists = false;
        /// <summary>
        /// Stops repeated Escape presses from stacking quit dialogs; OnQuit, Exit and a load of any
        /// scene other than index 0 set it back to false.
        /// </summary>
        private bool isBackButtonClicked = false;

        /// <summary>
        /// The server count comes from "sessionnumber"; the local count becomes server + 1 after a
        /// download or equal update counts, file value + 1 on a matching upload, and 1 for a fresh
        /// session.
        /// </summary>
        private int serverSessionCount = 0;
        private int localSessionCount = 0;

        /// <summary>
        /// Update counters pick the sync direction in CheckForSession; every CreateSession(false)
        /// and every matching upload raises the local one by one.
        /// </summary>
        private int serverUpdateCount = 0;
        private int localUpdateCount = 0;

        /// <summary>
        /// Compared with Data.Instance.GameInfoVersion to decide whether GameInfo.binary must be
        /// downloaded again; stored into Data only after a download has been written.
        /// </summary>
        private int serverGameInfoVersion = 0;

        /// <summary>
        /// Any non-zero value from the server makes CheckForSession download the session even when
        /// the local file matches.
        /// </summary>
        private int manuallyModified = 0;

        /// <summary>
        /// Raised once per scheduled notification and zeroed by CancelAllNotifications.
        /// </summary>
        private int notificationCount = 0;

        /// <summary>
        /// Set in Awake to a path ending in a slash, so file names are appended to it directly
        /// everywhere in this class.
        /// </summary>
        private string dataDirectory = string.Empty;
        /// <summary>
        /// Server and local UDID and name must both match before the local session file is treated
        /// as the same session as the server's.
        /// </summary>
        private string serverUDID = string.Empty;
        private string localUDID = string.Empty;
        private string serverName = string.Empty;
        private string localName = string.Empty;

        /// <summary>
        /// Multicast hook run by OnLevelWasLoaded on scene loads; handlers added in Start remove
        /// themselves once they have done their work.
        /// </summary>
        public static Globals.Callback OnConnected;

        public enum ConnectionStates
        {
            NotConnected = 0,
            GetLatestGameInfoVersion = 1,
            CheckForGameInfo = 2,
            AddUser = 3,
            DownloadGameInfo = 4,
            RefineGameInfo = 5,
            CheckForSession = 6,
            UploadSession = 7,
            DownloadSession = 8,
            Connected = 9,
            ConnectionFailed = 10,
        }

        private ConnectionStates e_ConnectionState = ConnectionStates.NotConnected;
        /// <summary>
        /// The setter stores the value first and then runs the step for it, so steps see the new
        /// state; steps that finish at once assign again inside this setter, e.g. CheckForGameInfo
        /// assigning RefineGameInfo nests a second setter call.
        /// </summary>
        public ConnectionStates ConnectionState
        {
            get { return e_ConnectionState; }
            set
            {
                e_ConnectionState = value;
                switch (e_ConnectionState)
                {
                    case ConnectionStates.NotConnected: break;

                    case ConnectionStates.GetLatestGameInfoVersion: GetLatestGameInfoVersion(); break;

                    case ConnectionStates.CheckForGameInfo: CheckForGameInfo(); break;

                    case ConnectionStates.AddUser: AddUser(); break;

                    case ConnectionStates.DownloadGameInfo: DownloadGameInfo(); break;

                    // Moves on to CheckForSession only when RefineGameInfo returns false; a true
                    // result leaves the machine in this state with no further step started from
                    // this setter.
                    case ConnectionStates.RefineGameInfo: bool isGameInfoFine = Data.Instance.RefineGameInfo(); if (!isGameInfoFine) { ConnectionState = ConnectionStates.CheckForSession; } break;

                    case ConnectionStates.CheckForSession: CheckForSession(); break;

                    // When the server has a session, RefineSession runs before the upload;
                    // otherwise, or if it returned false, it runs after UploadSession(true). A
                    // coroutine runs up to its first real yield inside StartCoroutine, so the
                    // session file has already been written when that later call runs.
                    case ConnectionStates.UploadSession: bool isSessionFine = isSessionExists ? Data.Instance.RefineSession() : false; UploadSession(true); if (!isSessionFine) { Data.Instance.RefineSession(); } break;

                    case ConnectionStates.DownloadSession: DownloadSession(); break;

                    // Hands off to the Lobby scene; OnConnected handlers then run from
                    // OnLevelWasLoaded, since the Lobby is not scene index 0.
                    case ConnectionStates.Connected: StartCoroutine(Globals.Instance.LoadScene("Lobby", false)); break;

                    // Shows a retry alert. When offline play is possible, the message changes and
                    // an Offline button takes the right slot, which moves Try Again to the centre.
                    case ConnectionStates.ConnectionFailed:
                        bool isEligibleForOfflineGameplay = IsEligibleForOfflineGameplay();
                        CustomAlert customAlert = Globals.Instance.ShowCustomAlert().SetSize(new Vector2(1024, 512)).SetTitle("Error!").SetMessage("Please check your internet connection and try again.");
                        // Retry waits 2.5 seconds and then restarts from the latest-version step,
                        // so every server field is fetched again instead of resuming at the failed
                        // step.
                        customAlert.AddButton(isEligibleForOfflineGameplay ? Constants.Alignment.Center : Constants.Alignment.Right, "Try Again", () => { Timer.Instance.GetDelayed(2.5f, () => { ConnectionState = ConnectionStates.GetLatestGameInfoVersion; }); }, false);
                        if (isEligibleForOfflineGameplay)
                        {
                            customAlert.SetMessage("Please check your internet connection and try again or continue offline.");
                            // Offline play skips the server and rebuilds state from the local
                            // files through OfflineGameFlow.
                            customAlert.AddButton(Constants.Alignment.Right, "Offline", OfflineGameFlow, false);
                        }
                        break;
                }
            }
        }

        #region UNITY LIFECYCLE
        private static RalnoNix mInstance;
        /// <summary>
        /// Found by GameObject name on first use and cached; if no object named "RalnoNix" exists
        /// yet, Find returns null and GetComponent throws.
        /// </summary>
        public static RalnoNix Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = GameObject.Find("RalnoNix").GetComponent<RalnoNix>();
                }
                return mInstance;
            }
        }

        /// <summary>
        /// Sets up shared state before any other step runs: the data folder must exist before
        /// anything writes to it, and the log hook routes every logged exception to SendCrashLog.
        /// </summary>
        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            // persistentDataPath plus "/.Data/", so for example Session.binary lives at that
            // folder plus the file name.
            dataDirectory = Application.persistentDataPath + "/.Data/";
            Globals.Instance.CreateDirectory(dataDirectory);
            Application.logMessageReceived += SendCrashLog;
            Input.multiTouchEnabled = false;
            DOTween.Init(false, true, LogBehaviour.ErrorsOnly);
            Globals.Instance.RunInternetCheckingThread = true;
            CheckForAutoRotationSupport();
        }

        /// <summary>
        /// Handlers run in the order they were added, so OnGameStarted runs before
        /// DownloadGameImages on the first qualifying scene load. Notifications scheduled at the
        /// last pause or quit are cleared at launch.
        /// </summary>
        private void Start()
        {
            OnConnected += OnGameStarted;
            OnConnected += DownloadGameImages;
            CancelAllNotifications();
        }

        private void Update()
        {
            // Escape is how the Android back button arrives; the flag allows only one quit dialog
            // at a time.
            if (Input.GetKeyDown(KeyCode.Escape) && !isBackButtonClicked)
            {
                OnBackButtonClicked();
            }
        }

        /// <summary>
        /// In scenes whose name contains "Game", the quit dialog appears only while no round is
        /// running; in the Lobby it always appears; in other scenes back does nothing.
        /// </summary>
        private void OnBackButtonClicked()
        {
            if (SceneManager.GetActiveScene().name.Contains("Game"))
            {
                if (!GameController.Instance.isGameRunning)
                {
                    isBackButtonClicked = true;
                    AndroidNativeFunctions.ShowAlert("Are you sure you want to quit the game?", "Quit?", "Quit", "No", null, OnQuit);
                }
            }
            else if (SceneManager.GetActiveScene().name == "Lobby")
            {
                isBackButtonClicked = true;
                AndroidNativeFunctions.ShowAlert("Are you sure you want to quit the game?", "Quit?", "Quit", "No", null, OnQuit);
            }
        }

        /// <summary>
        /// Dialog callback: any answer re-enables the back button, and only the positive answer
        /// quits.
        /// </summary>
        private void OnQuit(DialogInterface w)
        {
            isBackButtonClicked = false;
            if (w == DialogInterface.Positive) { Application.Quit(); }
        }

        /// <summary>
        /// Same pattern as OnQuit, but a positive answer loads the Lobby instead of quitting.
        /// </summary>
        private void Exit(DialogInterface w)
        {
            isBackButtonClicked = false;
            if (w == DialogInterface.Positive) { SceneManager.LoadScene("Lobby"); }
        }
        #endregion

        #region GET GAME INFO
        /// <summary>
        /// First network step; with no connection it fails at once instead of waiting for a
        /// request.
        /// </summary>
        private void GetLatestGameInfoVersion()
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                StartCoroutine(GettingLatestGameInfoVersion());
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
        }

        private IEnumerator GettingLatestGameInfoVersion()
        {
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/game-info/latest-version.json?username=" + WWW.EscapeURL(Username);

            // The request coroutine is awaited, and both IsCompleted and IsSuccess must be true
            // before the body is parsed.
            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                // Every key is read with the dictionary indexer, so the response must contain all
                // of them; a missing key throws and the coroutine ends there without assigning any
                // state.
                Dictionary<string, object> response = Json.Deserialize(request.Text) as Dictionary<string, object>;
                isUserExists = Convert.ToBoolean(response["isLogin"]);
                isSessionExists = Convert.ToBoolean(response["isUserSessionExists"]);
                serverGameInfoVersion = Convert.ToInt32(response["version"]);
                manuallyModified = Convert.ToInt32(response["manuallyModified"]);
                serverSessionCount = Convert.ToInt32(response["sessionnumber"]);
                serverUpdateCount = Convert.ToInt32(response["updatenumber"]);
                serverUDID = Convert.ToString(response["udid"]);
                serverName = Convert.ToString(response["name"]);

                // Kept as the server clock; CreateSession later saves it as "LastServerTS".
                Timer.Instance.ServerTimeStamp = Convert.ToInt32(response["ts"]);

                if (isUserExists)
                {
                    ConnectionState = ConnectionStates.CheckForGameInfo;
                }
                else
                {
                    ConnectionState = ConnectionStates.AddUser;
                }
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
            // Reset runs after both branches, once the result has been read.
            request.Reset();
        }

        /// <summary>
        /// Example: server version 7 with local 6 downloads, 7 with 7 refines the cached copy, and
        /// a missing GameInfo.binary downloads whatever the versions are.
        /// </summary>
        private void CheckForGameInfo()
        {
            if (File.Exists(dataDirectory + "GameInfo.binary"))
            {
                if (serverGameInfoVersion != Data.Instance.GameInfoVersion)
                {
                    ConnectionState = ConnectionStates.DownloadGameInfo;
                }
                else
                {
                    ConnectionState = ConnectionStates.RefineGameInfo;
                }
            }
            else
            {
                ConnectionState = ConnectionStates.DownloadGameInfo;
            }
        }

        public void DownloadGameInfo()
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                StartCoroutine(DownloadingGameInfo());
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
        }

        /// <summary>
        /// The archive must contain GameInfo.json; it is unzipped next to the zip, which UnzipFile
        /// then deletes, read into memory, deleted in plain form, and kept only as encrypted
        /// GameInfo.binary. A missing entry makes the StreamReader throw.
        /// </summary>
        private IEnumerator DownloadingGameInfo()
        {
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/game-info/download.json?username=" + WWW.EscapeURL(Username);

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                WriteFile(dataDirectory, "GameInfo.zip", request.Bytes, null);

                yield return StartCoroutine(UnzipFile(dataDirectory + "GameInfo.zip", dataDirectory));

                StreamReader reader = new StreamReader(dataDirectory + "GameInfo.json");
                string gameInfo = reader.ReadToEnd();
                reader.Close();
                File.Delete(dataDirectory + "GameInfo.json");

                string encryptedGameInfo = Cryptography.Encrypt(gameInfo);
                WriteFile(dataDirectory, "GameInfo.binary", null, encryptedGameInfo);

                // The version is recorded only after the encrypted file has been written, so the
                // next CheckForGameInfo compares against content that is actually on disk.
                Data.Instance.GameInfoVersion = serverGameInfoVersion;
                ConnectionState = ConnectionStates.RefineGameInfo;
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
            request.Reset();
        }
        #endregion

        #region ADD USER
        public void AddUser()
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                StartCoroutine(AddingUser());
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
        }

        /// <summary>
        /// Builds the login URL in up to two requests. With no Facebook ID, it logs in by device
        /// id. Otherwise check.json is called with the device id: success logs in by device id with
        /// facebookId attached, and failure logs in with the Facebook ID as username.
        /// </summary>
        private IEnumerator AddingUser()
        {
            string url = null;

            if (string.IsNullOrEmpty(Data.Instance.FacebookID))
            {
                url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/login.json?username=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier);
            }
            else
            {
                url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/check.json?username=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier);

                WWWRequest requestObj = new WWWRequest(new WWW(url), 10);
                yield return StartCoroutine(requestObj);

                // IsCompleted separates a finished request, whose success only picks the URL, from
                // an unfinished one, which ends the flow with ConnectionFailed.
                if (requestObj.IsCompleted)
                {
                    if (requestObj.IsSuccess)
                    {
                        url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/login.json?username=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) +
                            "&facebookId=" + WWW.EscapeURL(Data.Instance.FacebookID);
                    }
                    else
                    {
                        url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/login.json?username=" + WWW.EscapeURL(Data.Instance.FacebookID);
                    }
                }
                else
                {
                    ConnectionState = ConnectionStates.ConnectionFailed;
                }
                requestObj.Reset();
                // Stops before the login call when the check did not complete; ConnectionFailed
                // has already been assigned above.
                if (!requestObj.IsCompleted) { yield break; }
            }

            // Every URL built above already has a query string, so the shared parameters are
            // appended with "&".
            url += "&deviceId=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) +
                "&fbname=" + WWW.EscapeURL(Data.Instance.FacebookName) +
                "&platform=" + WWW.EscapeURL("Android") +
                "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceModel) +
                "&appVersion=" + WWW.EscapeURL(APP_VERSION);

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                Dictionary<string, object> response = Json.Deserialize(request.Text) as Dictionary<string, object>;
                Dictionary<string, object> userDetail = response["userDet"] as Dictionary<string, object>;
                Data.Instance.nameOfPlayer = Convert.ToString(userDetail["name"]);
                // Keeps only the text before the first space, e.g. a value "A B" is stored as "A".
                Data.Instance.dateOfJoining = Convert.ToString(userDetail["joinedDate"]).Split(' ')[0];
                // A newly added user still goes through the game info check, so first launches
                // also download GameInfo.
                ConnectionState = ConnectionStates.CheckForGameInfo;
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
            request.Reset();
        }
        #endregion

        #region GET SESSION
        /// <summary>
        /// Chooses the sync direction. Example with matching UDID and name: server update 5 and
        /// local 3 downloads; 5 and 5 connects without a request; local 6 and server 5 uploads. A
        /// missing file, a manual server change or a mismatch downloads, and no server session
        /// uploads.
        /// </summary>
        private void CheckForSession()
        {
            if (isSessionExists)
            {
                if (File.Exists(dataDirectory + "Session.binary") && manuallyModified == 0)
                {
                    Dictionary<string, object> localSession = GetSessionDictionary();
                    localUDID = Convert.ToString(localSession["udid"]);
                    localName = Convert.ToString(localSession["name"]);
                    localUpdateCount = Convert.ToInt32(localSession["updatenumber"]);

                    if (serverUDID == localUDID && serverName == localName)
                    {
                        if (serverUpdateCount > localUpdateCount)
                        {
                            ConnectionState = ConnectionStates.DownloadSession;
                        }
                        else if (serverUpdateCount == localUpdateCount)
                        {
                            // Counts are equal, so the local file is current: the session count
                            // moves one past the server's and the game connects using only the
                            // local data.
                            localSessionCount = serverSessionCount + 1;
                            localUpdateCount = serverUpdateCount;
                            Data.Instance.RefineSession();
                            ConnectionState = ConnectionStates.Connected;
                        }
                        else
                        {
                            ConnectionState = ConnectionStates.UploadSession;
                        }
                    }
                    else
                    {
                        ConnectionState = ConnectionStates.DownloadSession;
                    }
                }
                else
                {
                    ConnectionState = ConnectionStates.DownloadSession;
                }
            }
            else
            {
                ConnectionState = ConnectionStates.UploadSession;
            }
        }
        #endregion

        #region UPLOAD SESSION
        /// <summary>
        /// At startup (isGameStarting) a missing connection is a failure that reports false and
        /// enters ConnectionFailed. Mid-game it reports true and only saves the session locally,
        /// leaving the upload to a later sync.
        /// </summary>
        public void UploadSession(bool isGameStarting = false, Globals.StatusCallback callback = null)
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                StartCoroutine(UploadingSession(isGameStarting, callback));
            }
            else if (isGameStarting)
            {
                if (callback != null) { callback(false); }
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
            else
            {
                if (callback != null) { callback(true); }
                SaveOfflineSession();
            }
        }

        /// <summary>
        /// Chooses what to send. At startup with a local file, the file is reused when it has the
        /// server's UDID and name, or when the server UDID is "0", the local name is empty and a
        /// Facebook ID is set. In both cases "name" becomes the current Facebook ID and
        /// updatenumber rises by one; any other case builds a fresh session.
        /// </summary>
        private IEnumerator UploadingSession(bool isGameStarting, Globals.StatusCallback callback = null)
        {
            IDictionary<string, object> userData = new Dictionary<string, object>();

            if (File.Exists(dataDirectory + "Session.binary"))
            {
                if (isGameStarting)
                {
                    Dictionary<string, object> localSession = GetSessionDictionary();
                    localUDID = Convert.ToString(localSession["udid"]);
                    localName = Convert.ToString(localSession["name"]);

                    bool condition1 = (serverUDID == "0" && localName == string.Empty && !string.IsNullOrEmpty(Data.Instance.FacebookID));
                    bool condition2 = (serverUDID == localUDID && serverName == localName);

                    if (condition1 || condition2)
                    {
                        // Only the same-device match advances the session count from the file,
                        // e.g. a stored sessionnumber 4 gives 5; the other match keeps the current
                        // localSessionCount.
                        if (condition2)
                        {
                            localSessionCount = Convert.ToInt32(localSession["sessionnumber"]) + 1;
                        }
                        localUpdateCount = Convert.ToInt32(localSession["updatenumber"]);

                        localSession["name"] = Data.Instance.FacebookID;
                        // Example: a stored updatenumber of 9 is sent and saved as 10.
                        localSession["updatenumber"] = ++localUpdateCount;
                        userData = localSession;
                    }
                    else
                    {
                        // CreateSession(true) resets the player's Data first, so a session from
                        // another device or account is replaced by defaults.
                        userData = CreateSession(true);
                    }
                }
                else
                {
                    // Mid-game uploads build the session from current Data and raise the update
                    // count.
                    userData = CreateSession(false);
                }
            }
            else
            {
                userData = CreateSession(true);
            }

            // The same JSON is written twice: encrypted as the lasting local copy, and plain so
            // that it can be zipped; ZipFile deletes the plain file once the zip exists.
            string session = Json.Serialize(userData);
            string encryptedSession = Cryptography.Encrypt(session);
            WriteFile(dataDirectory, "Session.binary", null, encryptedSession);
            WriteFile(dataDirectory, "Session.json", null, session);

            // Zipping
            yield return StartCoroutine(ZipFile(dataDirectory + "Session.zip", new string[] { dataDirectory + "Session.json" }));

            // Adding data to WWWForm
            WWWForm form = new WWWForm();
            // The zip bytes are copied into the form before the zip is deleted below, so the
            // upload does not depend on the file staying on disk.
            if (File.Exists(dataDirectory + "Session.zip"))
            {
                byte[] sessionBytes = File.ReadAllBytes(dataDirectory + "Session.zip");
                form.AddBinaryData("staticFile", sessionBytes, "GameSession.zip");
                yield return form;
                yield return new WaitForSeconds(1);
            }

            // Deleting Local Directory
            if (File.Exists(dataDirectory + "Session.zip"))
            {
                // Only the in-memory form data is still needed, so the zip is removed before the
                // request is sent.
                File.Delete(dataDirectory + "Session.zip");
            }

            // Server Connection
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/add-static-session.json?username=" + WWW.EscapeURL(Username);
            // Falls back to the device model when no usable device name is reported; the same rule
            // appears in the support-mail and crash-log requests.
            string deviceName = SystemInfo.deviceName;
            if (string.IsNullOrEmpty(deviceName) || deviceName.Equals("<unknown>"))
            {
                deviceName = SystemInfo.deviceModel;
            }
            // Both name and facebookId carry the Facebook ID, and the counters are the ones just
            // computed, so the server's counts match the uploaded file.
            url += "&name=" + WWW.EscapeURL(Data.Instance.FacebookID) +
                "&facebookId=" + WWW.EscapeURL(Data.Instance.FacebookID) +
                "&appVersion=" + WWW.EscapeURL(APP_VERSION) + "&score=" + WWW.EscapeURL("0") +
                "&level=" + WWW.EscapeURL(Data.Instance.m_Level.ToString()) +
                "&value=" + WWW.EscapeURL(Data.Instance.m_XP.ToString()) +
                "&chips=" + WWW.EscapeURL(Data.Instance.m_CashInCents.ToString()) +
                "&sessionnumber=" + WWW.EscapeURL(localSessionCount.ToString()) +
                "&updatenumber=" + WWW.EscapeURL(localUpdateCount.ToString()) +
                "&udid=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) +
                "&devicename=" + WWW.EscapeURL(deviceName) +
                "&idfa=" + WWW.EscapeURL(string.Empty);

            // Passing a form makes WWW send a POST with the zipped session attached, plus the
            // query parameters.
            WWWRequest request = new WWWRequest(new WWW(url, form), 10);
            yield return StartCoroutine(request);

            // At startup both outcomes reach Connected, so a failed upload does not block play;
            // only the callback reports the real result.
            if (request.IsCompleted && request.IsSuccess)
            {
                if (callback != null) { callback(true); }
                if (isGameStarting) { ConnectionState = ConnectionStates.Connected; }
            }
            else
            {
                if (callback != null) { callback(false); }
                if (isGameStarting) { ConnectionState = ConnectionStates.Connected; }
            }
            request.Reset();
        }
        #endregion

        #region DOWNLOAD SESSION
        public void DownloadSession()
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                StartCoroutine(DownloadingSession());
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
        }

        /// <summary>
        /// Mirrors the game-info download: the zip is saved, unzipped and deleted, and the
        /// Session.json inside it is read, deleted and stored encrypted as Session.binary.
        /// </summary>
        private IEnumerator DownloadingSession()
        {
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/get-static-session.json?username=" + WWW.EscapeURL(Username);

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                WriteFile(dataDirectory, "Session.zip", request.Bytes, null);

                yield return StartCoroutine(UnzipFile(dataDirectory + "Session.zip", dataDirectory));

                StreamReader reader = new StreamReader(dataDirectory + "Session.json");
                string session = reader.ReadToEnd();
                reader.Close();
                File.Delete(dataDirectory + "Session.json");

                string encryptedSession = Cryptography.Encrypt(session);
                WriteFile(dataDirectory, "Session.binary", null, encryptedSession);

                // Example: server session 4 and update 9 give local 5 and 9, so the next change
                // uploads as update 10.
                localSessionCount = serverSessionCount + 1;
                localUpdateCount = serverUpdateCount;
                Data.Instance.RefineSession();
                ConnectionState = ConnectionStates.Connected;
            }
            else
            {
                ConnectionState = ConnectionStates.ConnectionFailed;
            }
            request.Reset();
        }
        #endregion

        #region FILE HANDLING
        /// <summary>
        /// Zips and deletes the source files before its only yield, so all the work is done when
        /// StartCoroutine returns; callers yield on it only to wait for it.
        /// </summary>
        private IEnumerator ZipFile(string outputZipFilePath, string[] filesToZip)
        {
            ZipUtil.Zip(outputZipFilePath, filesToZip);
            foreach (string file in filesToZip)
            {
                File.Delete(file);
            }
            yield return true;
        }

        /// <summary>
        /// Extracts into outputUnzipPath and then deletes the archive, so each downloaded zip is
        /// consumed once.
        /// </summary>
        private IEnumerator UnzipFile(string filePath, string outputUnzipPath)
        {
            ZipUtil.Unzip(filePath, outputUnzipPath);
            File.Delete(filePath);
            yield return true;
        }

        /// <summary>
        /// Exactly one of fileBytes or fileText is expected: null bytes write text and null text
        /// writes bytes, and if both are set nothing is written. Any exception is caught, so
        /// callers carry on even when no file was written.
        /// </summary>
        private void WriteFile(string filePath, string fileName, byte[] fileBytes, string fileText)
        {
            try
            {
                if (fileBytes == null) { File.WriteAllText(filePath + fileName, fileText); }
                else if (fileText == null) { File.WriteAllBytes(filePath + fileName, fileBytes); }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region CUSTOM FUNCTIONS
        public string DataDirectoryPath { get { return dataDirectory; } }

        /// <summary>
        /// The Facebook ID when one is set, otherwise the device id; most requests identify the
        /// player with it.
        /// </summary>
        public string Username
        {
            get
            {
                if (string.IsNullOrEmpty(Data.Instance.FacebookID)) { return SystemInfo.deviceUniqueIdentifier; }
                return Data.Instance.FacebookID;
            }
        }

        /// <summary>
        /// Read by other code; it holds whatever value the connection steps last computed.
        /// </summary>
        public int SessionCount { get { return localSessionCount; } }

        /// <summary>
        /// Snapshot of current Data. A start session resets Data first and sets both counters to 1;
        /// otherwise the session count is kept and the update count rises, e.g. 3 and 7 become 3
        /// and 8. The assignments inside Add update the fields as well.
        /// </summary>
        IDictionary<string, object> CreateSession(bool isStartSession)
        {
            IDictionary<String, object> sessionInfo = new Dictionary<String, object>();

            if (isStartSession)
            {
                Data.Instance.Reset();
                Debug.Log("reset called");
                sessionInfo.Add("sessionnumber", localSessionCount = 1);
                sessionInfo.Add("updatenumber", localUpdateCount = 1);
            }
            else
            {
                sessionInfo.Add("sessionnumber", localSessionCount);
                sessionInfo.Add("updatenumber", localUpdateCount = localUpdateCount + 1);
            }

            sessionInfo.Add("name", Data.Instance.FacebookID);
            sessionInfo.Add("udid", SystemInfo.deviceUniqueIdentifier);
            sessionInfo.Add("level", Data.Instance.m_Level.ToString());
            sessionInfo.Add("value", Data.Instance.m_XP.ToString());
            sessionInfo.Add("chips", Data.Instance.m_CashInCents.ToString());
            // Timers are cast to int before formatting, so fractional seconds are dropped;
            // booleans are stored as raw values and most numbers as strings.
            sessionInfo.Add("SpinWheel-Timer", ((int)Data.Instance.m_SpinWheelTimer).ToString());
            sessionInfo.Add("LastServerTS", Timer.Instance.ServerTimeStamp.ToString());
            sessionInfo.Add("music", Data.Instance.isMusicOn); //Boolean
            sessionInfo.Add("sounds", Data.Instance.isSoundsOn); //Boolean
            sessionInfo.Add("notification", Data.Instance.isNotificationOn); //Boolean
            sessionInfo.Add("username", Data.Instance.nameOfPlayer);
            sessionInfo.Add("joinedDate", Data.Instance.dateOfJoining);
            // Three comma-joined fields: the deal index, the current deal timer and the
            // deal-of-the-day timer.
            sessionInfo.Add("DealOfTheDayData", Data.Instance.m_DealOfTheDayIndex.ToString() + "," +
                ((int)Data.Instance.m_CurrentDealTimer).ToString() + "," + ((int)Data.Instance.m_DealOfTheDayTimer).ToString());
            sessionInfo.Add("SpecialBonusTimer", ((int)Data.Instance.m_SpecialBonusTimer).ToString());
            sessionInfo.Add("LastSpinTS", Data.Instance.m_LastSpinTimeStamp.ToString());
            sessionInfo.Add("daycountsincecame", Data.Instance.m_DayCountSinceCame.ToString());
            sessionInfo.Add("spincount", Data.Instance.m_SpinCount.ToString());
            sessionInfo.Add("avatarID", Data.Instance.m_AvatarId.ToString());
            sessionInfo.Add("FacebookConnectCount", Data.Instance.m_FacebookConnectCount.ToString());
            sessionInfo.Add("FacebookFirstLaunch", Data.Instance.isFacebookFirstLaunch);
            // Five comma-joined fields: VIP level, days left, VIP timer, last reward timestamp and
            // reward availability.
            sessionInfo.Add("vipdata", (Data.Instance.m_VIPLevel.ToString() + "," + Data.Instance.m_VIPDaysLeft.ToString() + "," +
                ((int)Data.Instance.m_VIPTimer).ToString() + "," + Data.Instance.m_LastVIPRewardTS.ToString() + "," +
                Data.Instance.isVIPRewardAvailable.ToString()));
            // Three comma-joined fields: calendar days, the last shown timestamp and reward
            // availability.
            sessionInfo.Add("calendarrewarddata", (Data.Instance.m_CalendarDays.ToString() + "," + Data.Instance.m_LastCalendarShownTS.ToString() +
                "," + Data.Instance.isCalendarRewardAvailable));
            sessionInfo.Add("onedaytimer", ((int)Data.Instance.m_OneDayTimer).ToString());
            sessionInfo.Add("temporarychips", Data.Instance.m_TemporaryChips.ToString());
            sessionInfo.Add("premiumUser", Data.Instance.isPremiumUser);
            sessionInfo.Add("RateUsData", Data.Instance.canShowRateUsAlert);

            // The friends entry is added only when friends are loaded, so some sessions have no
            // "friendsInformation" key.
            if (FacebookManager.Instance.friendsDictionary.Count > 0)
            {
                sessionInfo.Add("friendsInformation", FacebookManager.Instance.GetSerializedFriendsDictionary());
            }

            return sessionInfo;
        }

        /// <summary>
        /// Reads, decrypts and parses GameInfo.binary; returns null when the file is missing, and
        /// the "as" cast also gives null when the JSON root is not an object.
        /// </summary>
        public Dictionary<string, object> GetGameInfoDictionary()
        {
            if (File.Exists(dataDirectory + "GameInfo.binary"))
            {
                StreamReader reader = new StreamReader(dataDirectory + "GameInfo.binary");
                string encryptedGameInfo = reader.ReadToEnd();
                reader.Close();

                string gameInfo = Cryptography.Decrypt(encryptedGameInfo);
                Dictionary<string, object> gameInfoDictionary = Json.Deserialize(gameInfo) as Dictionary<string, object>;
                return gameInfoDictionary;
            }
            return null;
        }

        /// <summary>
        /// Same read, decrypt and parse steps for Session.binary, with the same null results.
        /// </summary>
        public Dictionary<string, object> GetSessionDictionary()
        {
            if (File.Exists(dataDirectory + "Session.binary"))
            {
                StreamReader reader = new StreamReader(dataDirectory + "Session.binary");
                string encryptedSession = reader.ReadToEnd();
                reader.Close();

                string session = Cryptography.Decrypt(encryptedSession);
                Dictionary<string, object> sessionDictionary = Json.Deserialize(session) as Dictionary<string, object>;
                return sessionDictionary;
            }
            return null;
        }
        #endregion

        #region DOWNLOAD SPRITES
        /// <summary>
        /// OnConnected handler. It removes itself before starting, so it runs once per launch, and
        /// stays subscribed while offline so the next scene load tries again. The coroutine adds it
        /// back after a failed download.
        /// </summary>
        private void DownloadGameImages()
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                OnConnected -= DownloadGameImages;
                StartCoroutine(DownloadingGameImages());
            }
        }

        /// <summary>
        /// Decides whether images are stale and downloads every image version zip in order.
        /// Example: a server resetSpritesTs of 100 with 90 stored forces a download; with equal
        /// stamps, a download happens only if a banner or deal image is missing from dataDirectory.
        /// </summary>
        private IEnumerator DownloadingGameImages()
        {
            Dictionary<string, object> gameInfoDictionary = GetGameInfoDictionary();
            if (gameInfoDictionary == null) { yield break; }

            Dictionary<string, object> masterDictionary = gameInfoDictionary["masterValues"] as Dictionary<string, object>;
            int resetTS = Convert.ToInt32(masterDictionary["resetSpritesTs"]);
            bool shouldUpdate = resetTS > Data.Instance.GameImagesResetTimestamp;

            if (!shouldUpdate)
            {
                string[] downloadedImageNames = Directory.GetFiles(dataDirectory, "*.png", SearchOption.TopDirectoryOnly);
                foreach (string bannerImageName in Data.Instance.m_BannerImagesNames)
                {
                    // A name matches when it appears anywhere in a found .png path, not only as
                    // the exact file name.
                    if (!(downloadedImageNames.Any(s => s.Contains(bannerImageName))))
                    {
                        shouldUpdate = true;
                        break;
                    }
                }
                if (!shouldUpdate)
                {
                    foreach (Data.DealOfTheDay deal in Data.Instance.m_Deals)
                    {
                        // The inner break only leaves one deal's loop, so this check skips the
                        // remaining deals once a missing image is found.
                        if (!shouldUpdate)
                        {
                            foreach (string dealImageName in deal.ImagesNames)
                            {
                                if (!(downloadedImageNames.Any(s => s.Contains(dealImageName))))
                                {
                                    shouldUpdate = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (shouldUpdate)
            {
                List<object> imagesVersions = gameInfoDictionary["imageVersions"] as List<object>;
                for (int i = 0; i < imagesVersions.Count; ++i)
                {
                    Dictionary<string, object> versionDictionary = imagesVersions[i] as Dictionary<string, object>;
                    int version = Convert.ToInt32(versionDictionary["version"]);
                    string url = Convert.ToString(versionDictionary["hdUrl"]);
                    string fileName = "Version_" + version + ".zip";

                    bool isDownloaded = false;
                    // With no connection the download is skipped and isDownloaded stays false,
                    // which is handled like a failed download.
                    if (Globals.Instance.IsInternetAvailable)
                    {
                        yield return StartCoroutine(DownloadingGameImageVersion(url, fileName, version, (success) => { isDownloaded = success; }));
                    }

                    // The first failure stops the whole batch; the reset stamp is not saved, so
                    // the next attempt downloads every version again.
                    if (!isDownloaded)
                    {
                        OnConnected += DownloadGameImages;
                        yield break;
                    }
                }
                // Saved only after every version has succeeded, which stops the reset check from
                // forcing the next run.
                Data.Instance.GameImagesResetTimestamp = resetTS;
            }
        }

        /// <summary>
        /// Saves the zip under bundleName, extracts it into dataDirectory, where it deletes the
        /// zip, and reports the outcome through the callback.
        /// </summary>
        private IEnumerator DownloadingGameImageVersion(string url, string bundleName, int version, Globals.StatusCallback callback)
        {
            WWWRequest request = new WWWRequest(new WWW(url), 120);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                WriteFile(dataDirectory, bundleName, request.Bytes, null);
                yield return StartCoroutine(UnzipFile(dataDirectory + bundleName, dataDirectory));
                if (callback != null) { callback(true); }
            }
            else
            {
                if (callback != null) { callback(false); }
            }
            request.Reset();
        }

        /// <summary>
        /// Loads a PNG from dataDirectory through a file URI and builds a sprite covering the whole
        /// texture, with its pivot at the bottom-left. The callback gets null when the file is
        /// missing or no texture loads.
        /// </summary>
        public IEnumerator LoadSpriteFromDisk(string imageName, Globals.SpriteCallback callback)
        {
            if (File.Exists(dataDirectory + imageName))
            {
                Uri uri = new Uri(dataDirectory + imageName);
                WWW www = new WWW(uri.AbsoluteUri);
                yield return www;

                Texture2D texture = www.texture;
                if (texture != null)
                {
                    Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero);
                    if (callback != null) { callback(sprite); }
                }
                else
                {
                    if (callback != null) { callback(null); }
                }
                www.Dispose();
            }
            else
            {
                if (callback != null) { callback(null); }
            }
        }
        #endregion

        #region APPLICATION RELATED
        /// <summary>
        /// Stops the internet-check thread in any state; saving, ending the analytics session and
        /// scheduling reminders only happen after Connected.
        /// </summary>
        private void OnApplicationQuit()
        {
            Globals.Instance.RunInternetCheckingThread = false;
            if (ConnectionState == ConnectionStates.Connected)
            {
                SaveOfflineSession();
                SKAnalytics.Instance.SessionEnd();
                CreateLocalNotification();
            }
        }

        /// <summary>
        /// Sound follows the pause state. While connected, pausing saves and schedules reminders,
        /// and resuming restarts analytics and clears reminders; the Tune session is measured only
        /// when m_SandBoxMode is 0.
        /// </summary>
        private void OnApplicationPause(bool isPaused)
        {
            SoundManager.Mute(isPaused);
            if (ConnectionState == ConnectionStates.Connected)
            {
                if (isPaused)
                {
                    SaveOfflineSession();
                    SKAnalytics.Instance.SessionEnd();
                    CreateLocalNotification();
                }
                else
                {
                    if (Data.Instance.m_SandBoxMode == 0) { TuneSDK.Tune.MeasureSession(); }
                    SKAnalytics.Instance.SessionStart();
                    CancelAllNotifications();
                }
            }
            // Any resume reapplies the rotation rules and immersive mode, whatever the connection
            // state.
            if (!isPaused)
            {
                CheckForAutoRotationSupport();
                EtceteraAndroid.enableImmersiveMode(true);
            }
        }

        /// <summary>
        /// Mutes while the app is out of focus and reapplies rotation and immersive mode when focus
        /// returns.
        /// </summary>
        private void OnApplicationFocus(bool isFocused)
        {
            SoundManager.Mute(!isFocused);
            if (isFocused)
            {
                CheckForAutoRotationSupport();
                EtceteraAndroid.enableImmersiveMode(true);
            }
        }
        #endregion

        #region OFFLINE
        /// <summary>
        /// Only a connected game with an existing session file is saved. Each call raises the local
        /// update count, e.g. server 9 plus two pauses gives local 11, so the next launch's
        /// CheckForSession chooses UploadSession.
        /// </summary>
        public void SaveOfflineSession()
        {
            if (ConnectionState == ConnectionStates.Connected && File.Exists(dataDirectory + "Session.binary"))
            {
                IDictionary<string, object> userData = CreateSession(false);
                string session = Json.Serialize(userData);
                string encryptedSession = Cryptography.Encrypt(session);
                WriteFile(dataDirectory, "Session.binary", null, encryptedSession);
            }
        }
        #endregion

        #region DELETE USER
        public void DeleteUser()
        {
            StartCoroutine(DeletingUser());
        }

        /// <summary>
        /// Only after the server confirms does it delete the whole persistent data folder,
        /// including the .Data folder, and clear all PlayerPrefs.
        /// </summary>
        IEnumerator DeletingUser()
        {
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/delete.json?username=" + WWW.EscapeURL(Username);

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                Directory.Delete(Application.persistentDataPath, true);
                PlayerPrefs.DeleteAll();
            }
            request.Reset();
        }
        #endregion

        #region MAIL SUPPORT
        public void SendSupportMail(string name, string emailID, string subject, string message, Globals.StatusCallback callback)
        {
            if (Globals.Instance.IsInternetAvailable)
            {
                StartCoroutine(SendingSupportMail(name, emailID, subject, message, callback));
            }
            else if (callback != null)
            {
                callback(false);
            }
        }

        /// <summary>
        /// Waits a second before building the request; coins and cash both send m_CashInCents, and
        /// score sends XP.
        /// </summary>
        private IEnumerator SendingSupportMail(string name, string emailID, string subject, string message, Globals.StatusCallback callback)
        {
            yield return new WaitForSeconds(1);
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/support/send.json?username=" + WWW.EscapeURL(Username);
            string deviceName = SystemInfo.deviceName;
            if (string.IsNullOrEmpty(deviceName) || deviceName.Equals("<unknown>"))
            {
                deviceName = SystemInfo.deviceModel;
            }
            url += "&udid=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) +
               "&name=" + WWW.EscapeURL(name) +
               "&email=" + WWW.EscapeURL(emailID) +
               "&subject=" + WWW.EscapeURL(subject) +
               "&description=" + WWW.EscapeURL(message) +
               "&appVersion=" + WWW.EscapeURL(APP_VERSION) +
               "&deviceOS=" + WWW.EscapeURL("Android") +
               "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceModel) +
               "&displayName=" + WWW.EscapeURL(deviceName) +
               "&level=" + WWW.EscapeURL(Data.Instance.m_Level.ToString()) +
               "&score=" + WWW.EscapeURL(Data.Instance.m_XP.ToString()) +
               "&coins=" + WWW.EscapeURL(Data.Instance.m_CashInCents.ToString()) +
               "&cash=" + WWW.EscapeURL(Data.Instance.m_CashInCents.ToString());

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            if (request.IsCompleted && request.IsSuccess)
            {
                if (callback != null) { callback(true); }
            }
            else if (callback != null)
            {
                callback(false);
            }
            request.Reset();
        }
        #endregion

        #region APPLICATION EVENTS
        /// <summary>
        /// Unity calls this on scene loads; scene index 0 is skipped, so OnConnected handlers first
        /// run on a later scene such as the Lobby.
        /// </summary>
        private void OnLevelWasLoaded(int levelIndex)
        {
            if (levelIndex != 0)
            {
                isBackButtonClicked = false;
                if (OnConnected != null)
                {
                    OnConnected();
                }
            }
        }

        /// <summary>
        /// Runs once, then unsubscribes. If the other conditions hold on every start, a count of 0
        /// grows to 5 over five starts, so the sixth start shows the Facebook login and resets the
        /// count to 0. Otherwise the count rises, and a VIP-Reward popup appears while
        /// m_VIPDaysLeft is above zero and isVIPRewardAvailable is false.
        /// </summary>
        private void OnGameStarted()
        {
            OnConnected -= OnGameStarted;
            AnalyticsManager.Instance.SessionStart(AnalyticsManager.AnalyticsType.All);
            InAppPurchase.Instance.Initialize();
            AdManager.Instance.Initialize();
            bool shouldConnectFacebook = Globals.Instance.IsInternetAvailable && !Globals.Instance.IsOffline &&
                (!Facebook.Unity.FB.IsLoggedIn) && !Data.Instance.isCalendarRewardAvailable &&
                !Data.Instance.isVIPRewardAvailable && (Data.Instance.m_FacebookConnectCount >= 5);
            if (shouldConnectFacebook)
            {
                Data.Instance.m_FacebookConnectCount = 0;
                Globals.Instance.Instantiate<Login>("FB-Login", true).SetFBprefabData(false);
            }
            else
            {
                if (!Data.Instance.isVIPRewardAvailable && Data.Instance.m_VIPDaysLeft > 0)
                {
                    Globals.Instance.Instantiate<RectTransform>("VIP-Reward", true);
                    Globals.Instance.isVipRewardActive = true;
                }
                Data.Instance.m_FacebookConnectCount++;
            }
        }
        #endregion

        #region BUG REPORT
        /// <summary>
        /// Handles every message logged in the app but acts only on exceptions: the session is
        /// saved locally first and then reported when a connection is available.
        /// </summary>
        private void SendCrashLog(string reason, string stackTrace, LogType type)
        {
            if (type == LogType.Exception)
            {
                SaveOfflineSession();
                if (Globals.Instance.IsInternetAvailable)
                {
                    StartCoroutine(SendingCrashLog(reason, stackTrace));
                }
            }
        }

        /// <summary>
        /// Sends the reason and stack trace as query parameters; the result is not read, only the
        /// request is reset.
        /// </summary>
        private IEnumerator SendingCrashLog(string reason, string stackTrace)
        {
            // Server Connection
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/game-crash/add.json?username=" + WWW.EscapeURL(Username);
            string deviceName = SystemInfo.deviceName;
            if (string.IsNullOrEmpty(deviceName) || deviceName.Equals("<unknown>"))
            {
                deviceName = SystemInfo.deviceModel;
            }

            url += "&deviceId=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) +
                "&displayName=" + WWW.EscapeURL(deviceName) +
                "&level=" + WWW.EscapeURL(Data.Instance.m_Level.ToString()) +
                "&score=" + WWW.EscapeURL(Data.Instance.m_XP.ToString()) +
                "&coins=" + WWW.EscapeURL(Data.Instance.m_CashInCents.ToString()) +
                "&cash=" + WWW.EscapeURL(Data.Instance.m_CashInCents.ToString()) +
                "&appVersion=" + WWW.EscapeURL(APP_VERSION) +
                "&deviceType=" + WWW.EscapeURL(SystemInfo.deviceModel) +
                "&deviceOs=" + WWW.EscapeURL("Android") +
                "&reason=" + WWW.EscapeURL(reason) +
                "&description=" + WWW.EscapeURL(stackTrace);

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            request.Reset();
        }
        #endregion

        #region NOTIFICATION CENTER
        /// <summary>
        /// A public coroutine that callers must start themselves; it registers the device token and
        /// ignores the response.
        /// </summary>
        public IEnumerator UploadDeviceTokenToServer(String deviceToken)
        {
            string url = SOCIAL_KENESIS_URL + GAME_CODE + "/users/start-session.json?username=" + WWW.EscapeURL(Username) +
                "&deviceId=" + WWW.EscapeURL(SystemInfo.deviceUniqueIdentifier) +
                "&deviceToken=" + WWW.EscapeURL(deviceToken) +
                "&appVersion=" + WWW.EscapeURL(APP_VERSION);

            WWWRequest request = new WWWRequest(new WWW(url), 10);
            yield return StartCoroutine(request);

            request.Reset();
        }
        #endregion

        #region OFFLINE
        /// <summary>
        /// Both local files must exist, the game info's supportedVersions text must contain
        /// APP_VERSION as a substring, and the saved session name must equal the current Facebook
        /// ID. A missing key in either dictionary throws.
        /// </summary>
        public bool IsEligibleForOfflineGameplay()
        {
            if (File.Exists(dataDirectory + "GameInfo.binary") && File.Exists(dataDirectory + "Session.binary"))
            {
                Dictionary<string, object> gameInfoDictionary = GetGameInfoDictionary();
                Dictionary<string, object> gameInfoMasterValues = gameInfoDictionary["masterValues"] as Dictionary<string, object>;
                string supportedVersions = gameInfoMasterValues["supportedVersions"] as string;

                Dictionary<string, object> localSession = GetSessionDictionary();
                string facebookID = Convert.ToString(localSession["name"]);

                if (supportedVersions.Contains(APP_VERSION) && facebookID.Equals(Data.Instance.FacebookID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Logs out of Facebook and marks the game as offline. When RefineGameInfo returns false,
        /// the counts come from the local file, e.g. a stored sessionnumber of 4 gives 5, and the
        /// state becomes Connected without any request.
        /// </summary>
        public void OfflineGameFlow()
        {
            if (Facebook.Unity.FB.IsLoggedIn) { Facebook.Unity.FB.LogOut(); }
            Globals.Instance.IsOffline = true;

            bool isGameInfoFine = Data.Instance.RefineGameInfo();
            if (!isGameInfoFine)
            {
                Dictionary<string, object> localSession = GetSessionDictionary();
                localSessionCount = Convert.ToInt32(localSession["sessionnumber"]) + 1;
                localUpdateCount = Convert.ToInt32(localSession["updatenumber"]);
                Data.Instance.RefineSession();
                ConnectionState = ConnectionStates.Connected;
            }
        }
        #endregion

        #region NOTIFICATION
        /// <summary>
        /// Schedules up to four reminders, using slot ids 1 to 4. The first three depend on their
        /// timers being positive; the last is always requested with a fixed delay.
        /// </summary>
        private void CreateLocalNotification()
        {
            // Bonus
            if (Data.Instance.m_SpinWheelTimer > 0)
            {
                ScheduleLocalNotification("Come back to Keno to collect your daily bonus.", (int)Data.Instance.m_SpinWheelTimer, 1);
            }

            // Special Bonus
            if (Data.Instance.m_SpecialBonusTimer > 0)
            {
                ScheduleLocalNotification("Come back to Keno to collect your special bonus.", (int)Data.Instance.m_SpecialBonusTimer, 2);
            }

            // VIP Reward
            if (Data.Instance.m_VIPDaysLeft > 0 && Data.Instance.m_VIPTimer > 0)
            {
                ScheduleLocalNotification("Come back to Keno to collect your VIP reward.", (int)Data.Instance.m_VIPTimer, 3);
            }

            // Come Back
            ScheduleLocalNotification("You have been missed. Please come back to Keno and try your luck.", 172800, 4);
        }

        /// <summary>
        /// Does nothing when notifications are off. Otherwise it stores the platform's id under the
        /// slot so that CancelAllNotifications can cancel it on the next launch or resume.
        /// </summary>
        private void ScheduleLocalNotification(string message, int delay, int notificationID)
        {
            if (Data.Instance.isNotificationOn)
            {
                ++notificationCount;
                AndroidNotificationConfiguration androidNotificationConfiguration = new AndroidNotificationConfiguration(delay, "Keno", message, message);
                androidNotificationConfiguration.smallIcon = "notify_icon_small";
                androidNotificationConfiguration.largeIcon = "app_icon";
                Data.Instance.SetNotificationID(notificationID, EtceteraAndroid.scheduleNotification(androidNotificationConfiguration));
            }
        }

        /// <summary>
        /// Walks the same slot ids 1 to 4, where -1 marks an empty slot, and cancels each stored id
        /// before calling the platform-wide cancel.
        /// </summary>
        private void CancelAllNotifications()
        {
            notificationCount = 0;
            for (int i = 1; i <= 4; ++i)
            {
                int notificationID = Data.Instance.GetNotificationID(i);
                if (notificationID != -1)
                {
                    EtceteraAndroid.cancelNotification(notificationID);
                    Data.Instance.SetNotificationID(i, -1);
                }
            }
            EtceteraAndroid.cancelAllNotifications();
        }
        #endregion

        #region ORIENTATION
        /// <summary>
        /// Portrait is always blocked, and landscape autorotation follows AllowAutorotation; this
        /// runs at launch and on every resume or regained focus.
        /// </summary>
        private void CheckForAutoRotationSupport()
        {
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;
            Screen.autorotateToLandscapeLeft = AndroidRotationLockUtil.AllowAutorotation();
            Screen.autorotateToLandscapeRight = AndroidRotationLockUtil.AllowAutorotation();
        }
        #endregion
    }
}
