/*
 * Counts play time across sessions, stores the running total through the save base class, and
 * keeps a cloud copy of the local save file through EasyMobile's GameServices saved games. A
 * successful sign in opens the saved game named ZombiePanicSaveData and reads it. That read
 * compares the cloud play time recorded for this device with the local total, and it may pause the
 * game to offer the cloud data. bIgnoreFurtherCloudReads marks the read as finished: WriteToCloud
 * uploads only after that, and before it only reopens the saved game. Session time builds up in
 * timespanPlayedTime between ManualPauseTime(false) and the next pause, app pause or save.
 */
using System;
using System.Text;
using EasyMobile;
using UnityEngine;
using UnityEngine.UI;

public class GameServicesHandler : Persistent
{
    #region FIELDS

    internal static GameServicesHandler instance;
    private bool bDebug = false;
    /// <summary>
    /// Starts true, so no play time is counted until something calls ManualPauseTime(false).
    /// </summary>
    private bool bTimespanManuallyPaused = true;
    /// <summary>
    /// UTF-16 encoding, used alike for the local file, the cloud bytes and the decoded text, so all
    /// three must agree.
    /// </summary>
    private readonly System.Text.Encoding mainEncoding = System.Text.Encoding.Unicode;
    private bool bNotifyPlayerOfSignInStatus;
    [Header("Dialogue Boxes")]
    public GameObject objCloudMorePlayTime, objCloudLessPlayTime;
    public GameObject objLeaderboardNotSignedIn, objSignInSuccessMessage, objSignInFailedMessage;

    /// <summary>
    /// Retry budgets. Writes are retried from the read callback, and empty reads are retried by
    /// reopening the saved game.
    /// </summary>
    private int iAttemptsToCloudWriteRemaining = 3, iAttemptsToCloudOpenReadRemaining = 3;
    /// <summary>
    /// bAttemptToReopenCloudSave is cleared on the first failed open and never set again, so an
    /// open error leads to at most one reopen per run.
    /// </summary>
    private bool bAttemptCloudWrite, bAttemptCloudOpenRead, bAttemptToReopenCloudSave = true, bIgnoreFurtherCloudReads;
    private SavedGame mySavedGame;
    /// <summary>
    /// timespanPlayedTime holds the time counted this session, and timespanPreviousPlayedTime holds
    /// the total loaded from the local save.
    /// </summary>
    internal TimeSpan timespanPlayedTime, timespanPreviousPlayedTime;
    /// <summary>
    /// Cloud play time recorded for this device. Zero means no usable entry was found.
    /// </summary>
    private TimeSpan timespanLastCloudSave;
    private DateTime timePlayStarted, timeLastCloudSaveThisSession;
    internal DateTime timeRoundStarted;
    [Header("Cloud Save Popups")]
    public Animator animPopupCloudSaveSuccess, animPopupCloudSaveFail;

    /// <summary>
    /// The cloud text is kept from the read for FinishWritingDataFromCloudAndReload. Only the read
    /// callback sets the local save file path.
    /// </summary>
    private string strCloudSaveData, strSaveStatePath;

    #endregion FIELDS

    #region METHODS - SET UP

    protected override void Awake()
    {
        base.Awake();
        instance = this;
        timePlayStarted = DateTime.Now;
        timeLastCloudSaveThisSession = DateTime.Now;

        // With bTimespanManuallyPaused already true this adds nothing, and time is first counted
        // once ManualPauseTime(false) runs.
        ManualPauseTime(true);
        
        // Refreshes the settings sign-in display after 12 seconds even if neither login event has
        // fired.
        Invoke("CheckLoginStatusAnyways", 12f);
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        GameServices.UserLoginSucceeded += OnUserLoginSucceeded;
        GameServices.UserLoginFailed += OnUserLoginFailed;
    }

    private void CheckLoginStatusAnyways()
    {
        SettingsMenu.instance.SignInOut();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        GameServices.UserLoginSucceeded -= OnUserLoginSucceeded;
        GameServices.UserLoginFailed -= OnUserLoginFailed;
    }
    #endregion METHODS - SET UP

    #region METHODS - CALLBACKS

    private void OnUserLoginSucceeded()
    {
        SettingsMenu.instance.SignInOut();
        // The popup shows only if NotifyPlayerOfSignInStatus was called first, and clearing the
        // flag makes it show just once.
        if (bNotifyPlayerOfSignInStatus)
        {
            UIManager.instance.gameobjBlackBackground.SetActive(true);
            objSignInSuccessMessage.SetActive(true);
            bNotifyPlayerOfSignInStatus = false;
        }

        //Load available saved games.
        OpenSavedGame();
        if (bDebug)
            Debug.Log("User logged in successfully.");
    }

    private void OnUserLoginFailed()
    {
        if (bNotifyPlayerOfSignInStatus)
        {
            UIManager.instance.gameobjBlackBackground.SetActive(true);
            objSignInFailedMessage.SetActive(true);
            bNotifyPlayerOfSignInStatus = false;
        }
        SettingsMenu.instance.SignInOut();
        if (bDebug)
            Debug.Log("User login failed.");
    }
    public void NotifyPlayerOfSignInStatus()
    {
        bNotifyPlayerOfSignInStatus = true;
    }
    #endregion METHODS - CALLBACKS

    #region METHODS - LEADERBOARD

    public void ShowMainLeaderboard()
    {
        if (UIManager.instance.CheckForInternetConnection())
        {
            if (GameServices.IsInitialized())
            {
                GameServices.ShowLeaderboardUI("High Scores");
                // Also runs the login success path, which refreshes the settings display and
                // reopens the saved game.
                OnUserLoginSucceeded();
            }
            else
            {
                UIManager.instance.gameobjBlackBackground.SetActive(true);
                objLeaderboardNotSignedIn.SetActive(true);
            }
        }
    }
    #endregion METHODS - LEADERBOARD

    #region METHODS - CLOUD SAVING
    private bool DecryptData(string strEncryptedData, out string strRawData)
    {
        // Placeholder key bytes; supply the real save key.
        byte[] arbyteSaveKeyBlock1 = new byte[]
        {
            1, 2, 3, 4
        };

        int iNumIterationsKeyBlock1 = 0;
        try
        {
            // Text that is not valid Base64 throws here, lands in the catch, and returns false
            // with empty output.
            byte[] byteSelectedUserDataEncrypted = Convert.FromBase64String(strEncryptedData);
            //Decrypt data
            for (int i = 0; i < byteSelectedUserDataEncrypted.Length; i++)
            {
                // The key index wraps to 0 after the last key byte, so the key repeats across the
                // data.
                if (iNumIterationsKeyBlock1 >= arbyteSaveKeyBlock1.Length)
                {
                    iNumIterationsKeyBlock1 = 0;
                }

                // Byte subtraction wraps around modulo 256 in the default unchecked context.
                byteSelectedUserDataEncrypted[i] -= arbyteSaveKeyBlock1[iNumIterationsKeyBlock1];
                if (byteSelectedUserDataEncrypted[i] < 0)
                {
                    byteSelectedUserDataEncrypted[i] += 255;
                }
                iNumIterationsKeyBlock1++;
            }
            if (bDebug)
                Debug.Log("GAME SERVICES :: SaveData :: Successfully decryped data.");

            // The bytes are read as UTF-16, matching mainEncoding used for the file and the cloud
            // data.
            strRawData = mainEncoding.GetString(byteSelectedUserDataEncrypted);
            if (bDebug)
                Debug.Log("GAME SERVICES :: SaveData :: Loading Encrypted Data as :: " + strRawData);

            return true;
        }
        catch (Exception exc)
        {
            if (bDebug)
                Debug.LogError("GAME SERVICES :: SaveData :: Failed to decrypt data at :: " + exc.Message);
            strRawData = string.Empty;
            return false;
        }
    }
    #endregion METHODS - CLOUD SAVING

    #region METHODS - CLOUD RETRIEVING

    private void OpenSavedGame()
    {
        if (GameServices.IsInitialized())
        {
            // The result arrives in OpenSavedGameCallback. Nothing happens when game services are
            // not initialized.
            GameServices.SavedGames.OpenWithAutomaticConflictResolution("ZombiePanicSaveData", OpenSavedGameCallback);
        }
    }
    private void OpenSavedGameCallback(SavedGame savedGame, string strError)
    {
        if (string.IsNullOrEmpty(strError))
        {
            if (bDebug) 
                Debug.Log("Saved game opened successfully!");
            this.mySavedGame = savedGame;

            // Skips the read while either cloud prompt is open or once reads are marked finished,
            // so the player is not prompted again.
            if (objCloudMorePlayTime.activeSelf == false && objCloudLessPlayTime.activeSelf == false && bIgnoreFurtherCloudReads == false)
            {
                if (bDebug)
                    Debug.Log("Read the saved game");
                ReadSavedGame(mySavedGame);
            }
            else
            {
                if (bDebug)
                    Debug.Log("Don't read saved gamed");
            }
        }
        else
        {
            if (bDebug)
                Debug.Log("Open saved game failed with error :: " + strError);
            if (bAttemptToReopenCloudSave)
            {
                // Cleared before retrying, so a second open error stops here instead of looping.
                bAttemptToReopenCloudSave = false;
                //Try deleting save, then opening new save. A failed open hands no save to delete.
                if (savedGame != null)
                    GameServices.SavedGames.DeleteSavedGame(savedGame);
                OpenSavedGame();
            }
        }
    }

    private void ReadSavedGame(SavedGame savedGame)
    {
        if (savedGame.IsOpen)
        {
            // Runs asynchronously. Every path through this delegate ends with
            // bIgnoreFurtherCloudReads set, except the empty data retry, which returns early.
            GameServices.SavedGames.ReadSavedGameData(savedGame, delegate (SavedGame game, byte[] data, string error)
            {
                if (string.IsNullOrEmpty(error))
                {
                    if (bDebug)
                        Debug.Log("Saved game data has been retrieved successfully!");
                    if (data.Length > 0)
                    {
                        bAttemptCloudOpenRead = false;
                        strCloudSaveData = mainEncoding.GetString(data);
                        string strCloudSaveDataRaw;

                        // The result is not checked. On failure the raw text is empty, its single
                        // entry has no '#' field, and the inner catch logs it. The time then stays
                        // at zero, so no prompt shows.
                        DecryptData(strCloudSaveData, out strCloudSaveDataRaw);

                        if (bDebug)
                            Debug.Log("Loading from cloud :: " + strCloudSaveDataRaw);

                        //Load both save options
                        strSaveStatePath = System.IO.Path.Combine(Application.persistentDataPath, "ZombiePanicSaveData.txt");

                        //Always give new game priority to local Saved Game.
                        if (!System.IO.File.Exists(strSaveStatePath))
                        {
                            //No local save. Prompt cloud save.
                            GameOverseer.instance.ToggleTime(0);
                            // With no local file the cloud offer is shown right after pausing,
                            // with no play time comparison.
                            UIManager.instance.gameobjBlackBackground.SetActive(true);
                            objCloudMorePlayTime.SetActive(true);
                        }
                        else
                        {
                            //Hijacking the timespan datatype. Loop through and find otherwise will throw an exception. Intentionally zero.
                            timespanLastCloudSave = TimeSpan.Zero;
                            try
                            {
                                //Pass that this is the most updated save file. Use unique device identifier.
                                string[] splitString = strCloudSaveDataRaw.Split('|');
                                string[] valueString = new string[0];
                                string strUniqueDevice = string.Empty;
                                // Each '|' entry is split on '#'. Field 1 must equal this device's
                                // strUniqueIdentifier, and field 2 holds its play time as a
                                // TimeSpan string. An entry that is too short throws and is
                                // skipped by the inner catch.
                                for (int i = 0; i < splitString.Length; i++)
                                {
                                    if (bDebug)
                                        Debug.Log("Trying to find previous save play time, iteration attempt :: " + i);
                                    try
                                    {
                                        valueString = splitString[i].Split('#');
                                        strUniqueDevice = valueString[1];
                                        if (strUniqueDevice == strUniqueIdentifier)
                                        {
                                            if (bDebug)
                                                Debug.Log("Found previous save play time");
                                            if (!TimeSpan.TryParse(valueString[2], out timespanLastCloudSave))
                                            {
                                                if (bDebug)
                                                    Debug.Log("Unable to parse previous cloud save play time");
                                                bIgnoreFurtherCloudReads = true;
                                                // Returns from the whole callback, so the write
                                                // retry below is skipped, though reads are already
                                                // marked finished.
                                                return;
                                            }

                                            if (bDebug)
                                            {
                                                Debug.Log("Previous save play time is :: " + timespanLastCloudSave);
                                                Debug.Log("Comparing to effective local save time of :: " + (timespanPreviousPlayedTime + TimeSpan.FromMinutes(.5)));
                                            }
                                            //Allow for a .25 minute grace period
                                            if (timespanLastCloudSave != TimeSpan.Zero && timespanPreviousPlayedTime + TimeSpan.FromMinutes(0.25) < timespanLastCloudSave)
                                            {
                                                // Example: a local total of 10:00 against a cloud
                                                // time of 10:20 gives 10:15 < 10:20, so the cloud
                                                // save counts as newer and its offer is shown.
                                                GameOverseer.instance.ToggleTime(0);
                                                UIManager.instance.gameobjBlackBackground.SetActive(true);
                                                objCloudMorePlayTime.SetActive(true);
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        if (bDebug)
                                            Debug.Log("Issue testing for save entry number " + i + ",  \"" + strUniqueDevice + "\"");
                                    }
                                }
                            }
                            catch
                            {
                                if (bDebug)
                                    Debug.Log("Failed to find previous save play time...");
                            }

                            // The reverse check: a local 10:20 against a cloud 10:00 gives 10:20 >
                            // 10:15, so the prompt for a cloud save with less play time shows.
                            // Gaps of 15 seconds or less show neither prompt.
                            if (timespanLastCloudSave != TimeSpan.Zero && timespanPreviousPlayedTime > timespanLastCloudSave + TimeSpan.FromMinutes(0.25))
                            {
                                GameOverseer.instance.ToggleTime(0);
                                UIManager.instance.gameobjBlackBackground.SetActive(true);
                                objCloudLessPlayTime.SetActive(true);
                            }
                            else
                            {
                                if (bDebug)
                                    Debug.Log("No apparent need to load from cloud");
                            }
                        }
                    }
                    else
                    {
                        if (bDebug)
                        {
                            if (iAttemptsToCloudOpenReadRemaining > 0)
                                Debug.Log("The saved game has no data, try again.");
                            else
                                Debug.Log("The saved game has no data.");
                        }
                        // Empty data marks a read attempt. While the budget of three lasts, it
                        // reinitializes game services and reopens the saved game 2.5 seconds
                        // later.
                        if (!bAttemptCloudOpenRead)
                        {
                            bAttemptCloudOpenRead = true;
                        }
                        if (bAttemptCloudOpenRead)
                        {
                            if (iAttemptsToCloudOpenReadRemaining > 0)
                            {
                                iAttemptsToCloudOpenReadRemaining--;
                                GameServices.ManagedInit();
                                Invoke("OpenSavedGame", 2.5f);
                                // Returning here keeps bIgnoreFurtherCloudReads false, so the
                                // reopened saved game is read again.
                                return;
                            }
                            else
                            {
                                bAttemptCloudOpenRead = false;
                            }
                        }
                    }
                }
                else
                {
                    if (bDebug)
                        Debug.Log("ERROR READING CLOUD SAVE DATA :: " + error);
                }

                // A write that found the saved game closed set bAttemptCloudWrite. It is retried
                // here within its budget once the read is done.
                if (bAttemptCloudWrite)
                {
                    if (iAttemptsToCloudWriteRemaining > 0)
                    {
                        iAttemptsToCloudWriteRemaining--;
                        WriteToCloud(true);
                    }
                    bAttemptCloudWrite = false;
                }
                // Marks the read as done, which lets WriteToCloud upload and stops
                // OpenSavedGameCallback from reading again.
                bIgnoreFurtherCloudReads = true;
            });
        }
        else
        {
            if (bDebug)
                Debug.Log("You must open the saved game before reading its data.");
        }
    }

    private void DeleteSavedGame(SavedGame savedGame)
    {
        GameServices.SavedGames.DeleteSavedGame(savedGame);
     
        // This method requests all available saved games from the server. 
        // This should be called every time you need to show a list of saved games to the user, e.g. in the saved game gallery.
        // Fetched games are cached internally so to improve performance.
    }

    private void FetchSavedGames()
    {
        // Only logs the result; the fetched list is not kept here.
        GameServices.SavedGames.FetchAllSavedGames(delegate (SavedGame[] games, string error)
        {
            if (string.IsNullOrEmpty(error))
            {
                if (bDebug)
                    Debug.Log("Fetched saved games successfully! Got " + games.Length + " saved games.");
            }
            else
            {
                if (bDebug)
                    Debug.Log("Fetching saved games failed with error " + error);
            }
        });
    }
    #endregion METHODS - CLOUD RETRIEVING

    #region METHODS - CLOUD UPLOADING

    internal void TentativeCloudSave()
    {
        if (bDebug)
            Debug.Log("GAME SERVICES HANDLER :: CLOUD SAVE INITIATED FROM :: TentativeCloudSave().");
        WriteToCloud();
    }

    internal void WriteToCloud(bool bIsRetry = false)
    {
        if (!bIsRetry)
        {
            // A fresh call refills the write retry budget, while retries from the read callback
            // pass true and keep counting down.
            iAttemptsToCloudWriteRemaining = 3;
        }

        // Until the first read finishes, a write only reopens the saved game so that the read
        // happens first.
        if (bIgnoreFurtherCloudReads)
        {
            // Adds the time since the last mark, so the played time sent below is current.
            if (!bTimespanManuallyPaused)
                timespanPlayedTime += DateTime.Now - timePlayStarted;
            timePlayStarted = DateTime.Now;
            if (mySavedGame == null)
            {
                if (bDebug)
                    Debug.Log("No save loaded");
                OpenSavedGame();
                return;
            }

            if (mySavedGame.IsOpen)
            {
                string strSaveStatePath = System.IO.Path.Combine(Application.persistentDataPath, "ZombiePanicSaveData.txt");
                // Uploads the local file text as stored. DecryptData below runs only for the debug
                // log and does not change data.
                string strSaveFileData = System.IO.File.ReadAllText(strSaveStatePath, mainEncoding);

                byte[] data = mainEncoding.GetBytes(strSaveFileData);
                if (bDebug)
                {
                    string strEncryptedData = mainEncoding.GetString(data);
                    if (bDebug)
                        Debug.Log("String to decrypt and write to cloud :: " + strEncryptedData + ".");

                    DecryptData(strEncryptedData, out strEncryptedData);
                    if (bDebug)
                        Debug.Log("String to write to cloud :: " + strEncryptedData + ".");
                }
                // Set updated data
                SavedGameInfoUpdate.Builder builder = new SavedGameInfoUpdate.Builder();
                builder.WithUpdatedDescription("Zombie Panic save data");
                // The saved game's played time metadata gets the lifetime total, previous plus
                // this session.
                builder.WithUpdatedPlayedTime(timespanPreviousPlayedTime + timespanPlayedTime);
                SavedGameInfoUpdate updateFields = builder.Build();
                
                GameServices.SavedGames.WriteSavedGameData(mySavedGame, data, updateFields, delegate (SavedGame updatedSavedGame, string strError)
                {
                    if (string.IsNullOrEmpty(strError))
                    {
                        if (bDebug)
                            Debug.Log("Saved game data has been written successfully");
                    }
                    else
                    {
                        if (bDebug)
                            Debug.Log("Writing saved game data failed with error :: " + strError);
                    }

                });
                // Set when the write is requested, before its callback reports success or failure.
                timeLastCloudSaveThisSession = DateTime.Now;
            }
            else
            {
                if (bDebug)
                    Debug.Log("You must open the saved game before writing to it");
                bAttemptCloudWrite = true;
                OpenSavedGame();
            }
        }
        else
        {
            OpenSavedGame();
        }
    }
    #endregion METHODS - CLOUD UPLOADING

    #region METHODS - DATA MANAGEMENT
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Time is added only while counting. Resetting the mark on both pause and resume keeps
            // time spent in the background out of the total.
            if (!bTimespanManuallyPaused)
                timespanPlayedTime += DateTime.Now - timePlayStarted;
            // Counted up to here, so a save or manual pause before resuming adds nothing again.
            timePlayStarted = DateTime.Now;
        }
        else
        {
            timePlayStarted = DateTime.Now;
        }
    }

    internal void ManualPauseTime(bool pause)
    {
        if (pause)
        {
            // A repeated pause adds nothing, since the flag is already set.
            if (!bTimespanManuallyPaused)
            {
                timespanPlayedTime += DateTime.Now - timePlayStarted;
                bTimespanManuallyPaused = true;
            }
        }
        else
        {
            // Resuming only resets the mark; no time is added.
            timePlayStarted = DateTime.Now;
            bTimespanManuallyPaused = false;
        }
    }

    public void WriteDataFromCloudAndReload()
    {
        GameOverseer.instance.ToggleTime(1);
        GameSceneManager.instance.bWritingFromCloud = true;
        timespanPlayedTime = TimeSpan.Zero;
        GameOverseer.instance.RestartLevelNoCloudSave();
    }

    internal void FinishWritingDataFromCloudAndReload()
    {
        //Load all data for newest save.

        if (bDebug)
            Debug.Log("GAME SERVICES :: CLOUD SAVE :: WRITING \"" + strCloudSaveData + "\" TO LOCAL SAVE FILE");
        // strSaveStatePath and strCloudSaveData are set only by the read callback, so a cloud read
        // must have succeeded before this runs.
        System.IO.File.WriteAllText(strSaveStatePath, strCloudSaveData, mainEncoding);

        strCloudSaveData = string.Empty;
        bIgnoreFurtherCloudReads = true;

        // The save lists are cleared, reread from the new file and applied before the level
        // restarts.
        SaveManager.instance.ResetLists();
        SaveManager.instance.ReadAll();
        SaveManager.LoadAll();
        EnvironmentLoader.instance.bResetData = true;


        GameOverseer.instance.RestartLevelNoCloudSave();

        PowerUp_Manager.instance.CheckPowerUpQuantities();

        LanguageLoader.instance.ForceUpdateLanguage();
    }

    public void IgnoreCloudSave()
    {
        GameOverseer.instance.ToggleTime(1);
        strCloudSaveData = string.Empty;
        // Marking reads finished sends the WriteToCloud call below down its upload path, which
        // writes the local save over the cloud copy.
        bIgnoreFurtherCloudReads = true;

        WriteToCloud();
    }

    #endregion METHODS - DATA MANAGEMENT

    #region METHODS - SIGN IN SIGN OUT

    public void AndroidSignOut()
    {
        GameServices.SignOut();
        SettingsMenu.instance.SignInOut();
    }

    public void AndroidSignIn()
    {
        // The outcome arrives through the login events subscribed in OnEnable.
        GameServices.Init();
    }

    #endregion METHODS - SIGN IN SIGN OUT

    #region METHODS - SAVE MANAGEMENT

    internal void PublicSave()
    {
        Save();
    }

    protected override string SetKey()
    {
        // Returns the same identifier that ReadSavedGame matches against cloud entries.
        return strUniqueIdentifier;
    }

    protected override void Save()
    {
        // ManualPauseTime has already counted the time up to the pause.
        if (!bTimespanManuallyPaused)
            timespanPlayedTime += DateTime.Now - timePlayStarted;
        timePlayStarted = DateTime.Now;

        // Example: a loaded total of 01:00:00 plus a 00:05:00 session is saved as "01:05:00".
        string strSave = (timespanPreviousPlayedTime + timespanPlayedTime).ToString();
        saveData.Save(strKey, strSave);
    }

    protected override void Load()
    {
        //Format : Time code
        string strData = string.Empty;
        if (saveData.Load(strKey, ref strData))
        {
            // Missing or unparsable data starts the total at zero and writes that back at once.
            if (!TimeSpan.TryParse(strData, out timespanPreviousPlayedTime))
            {
                timespanPreviousPlayedTime = TimeSpan.Zero;
                Save();
                SaveManager.instance.WriteAll();
            }
        }
        else
        {
            timespanPreviousPlayedTime = TimeSpan.Zero;
            Save();
            SaveManager.instance.WriteAll();
        }
    }

    #endregion METHODS - SAVE MANAGEMENT
}
