// Stand-in for the EasyMobile game services API: sign-in as the host answers, leaderboard calls log,
// and saved games are files in persistentDataPath/cloud (the server's stand-in).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace EasyMobile
{
    public static class GameServices
    {
        /// <summary>Whether the next Init/ManagedInit signs in (set by the host or a test).</summary>
        public static bool SignInAnswer = false;

        public static event Action UserLoginSucceeded;
        public static event Action UserLoginFailed;

        static bool bSignedIn;

        public static bool IsInitialized()
        {
            return bSignedIn;
        }

        public static void Init()
        {
            if (bSignedIn)
                return;
            if (SignInAnswer)
            {
                bSignedIn = true;
                Debug.Log("GAME SERVICES: signed in");
                UserLoginSucceeded?.Invoke();
            }
            else
            {
                Debug.Log("GAME SERVICES: sign-in failed");
                UserLoginFailed?.Invoke();
            }
        }

        /// <summary>Same answer as Init; the real one also limits how often it asks the player.</summary>
        public static void ManagedInit()
        {
            Init();
        }

        public static void SignOut()
        {
            bSignedIn = false;
            Debug.Log("GAME SERVICES: signed out");
        }

        public static void ReportScore(long lScore, string strLeaderboardName)
        {
            if (bSignedIn)
                Debug.Log("GAME SERVICES: report score " + lScore + " to " + strLeaderboardName);
            else
                Debug.Log("GAME SERVICES: score not reported (not signed in)");
        }

        public static void ShowLeaderboardUI(string strLeaderboardName)
        {
            if (bSignedIn)
                Debug.Log("GAME SERVICES: show leaderboard " + strLeaderboardName);
            else
                Debug.Log("GAME SERVICES: leaderboard not shown (not signed in)");
        }

        /// <summary>
        /// Each saved game is the file cloud/NAME (raw bytes) plus cloud/NAME.meta (played time as a
        /// TimeSpan string). Callbacks run at once.
        /// </summary>
        public static class SavedGames
        {
            const string strNotSignedIn = "User is not signed in";

            static string CloudFolder
            {
                get { return Path.Combine(Application.persistentDataPath, "cloud"); }
            }

            static string DataPath(string strName)
            {
                return Path.Combine(CloudFolder, strName);
            }

            static TimeSpan ReadPlayedTime(string strName)
            {
                string strMeta = DataPath(strName) + ".meta";
                TimeSpan timespan;
                if (File.Exists(strMeta) && TimeSpan.TryParse(File.ReadAllText(strMeta).Trim(), out timespan))
                    return timespan;
                return TimeSpan.Zero;
            }

            /// <summary>Opens the saved game, creating an empty one if the server has none.</summary>
            public static void OpenWithAutomaticConflictResolution(string strName, Action<SavedGame, string> callback)
            {
                if (!bSignedIn)
                {
                    callback?.Invoke(null, strNotSignedIn);
                    return;
                }
                // There is only ever one copy of each saved game here, so no conflict can arise
                // for the real automatic resolution to settle.
                Directory.CreateDirectory(CloudFolder);
                if (!File.Exists(DataPath(strName)))
                    File.WriteAllBytes(DataPath(strName), new byte[0]);
                Debug.Log("CLOUD: open " + strName);
                SavedGame savedGame = new SavedGame
                {
                    Name = strName,
                    IsOpen = true,
                    TotalPlayedTime = ReadPlayedTime(strName)
                };
                callback?.Invoke(savedGame, null);
            }

            public static void ReadSavedGameData(SavedGame savedGame, Action<SavedGame, byte[], string> callback)
            {
                string strError = CheckOpen(savedGame);
                if (strError == null && !File.Exists(DataPath(savedGame.Name)))
                    strError = "Saved game " + savedGame.Name + " was deleted";
                if (strError != null)
                {
                    callback?.Invoke(savedGame, new byte[0], strError);
                    return;
                }
                byte[] data = File.ReadAllBytes(DataPath(savedGame.Name));
                Debug.Log("CLOUD: read " + savedGame.Name + " (" + data.Length + " bytes)");
                callback?.Invoke(savedGame, data, null);
            }

            /// <summary>
            /// Writes the bytes and the update's fields. The game stays open, so the caller may write
            /// again with the same SavedGame.
            /// </summary>
            public static void WriteSavedGameData(SavedGame savedGame, byte[] data, SavedGameInfoUpdate infoUpdate,
                Action<SavedGame, string> callback)
            {
                string strError = CheckOpen(savedGame);
                if (strError != null)
                {
                    callback?.Invoke(savedGame, strError);
                    return;
                }
                Directory.CreateDirectory(CloudFolder);
                File.WriteAllBytes(DataPath(savedGame.Name), data ?? new byte[0]);
                if (infoUpdate != null && infoUpdate.UpdatedPlayedTime.HasValue)
                {
                    savedGame.TotalPlayedTime = infoUpdate.UpdatedPlayedTime.Value;
                    File.WriteAllText(DataPath(savedGame.Name) + ".meta", savedGame.TotalPlayedTime.ToString());
                }
                // The description is kept only on this SavedGame object and is never written to
                // the .meta file, so a later open or fetch returns none. The real service stores
                // the description with the saved game.
                if (infoUpdate != null && infoUpdate.UpdatedDescription != null)
                    savedGame.Description = infoUpdate.UpdatedDescription;
                Debug.Log("CLOUD: write " + savedGame.Name + " (" + (data?.Length ?? 0) + " bytes, played "
                    + savedGame.TotalPlayedTime + ")");
                callback?.Invoke(savedGame, null);
            }

            public static void DeleteSavedGame(SavedGame savedGame)
            {
                // Signed out, nothing is deleted.
                if (!bSignedIn)
                {
                    Debug.Log("CLOUD: nothing deleted");
                    return;
                }
                File.Delete(DataPath(savedGame.Name));
                File.Delete(DataPath(savedGame.Name) + ".meta");
                savedGame.IsOpen = false;
                Debug.Log("CLOUD: delete " + savedGame.Name);
            }

            /// <summary>Every saved game on the server, closed.</summary>
            public static void FetchAllSavedGames(Action<SavedGame[], string> callback)
            {
                if (!bSignedIn)
                {
                    callback?.Invoke(new SavedGame[0], strNotSignedIn);
                    return;
                }
                List<SavedGame> lstGames = new List<SavedGame>();
                if (Directory.Exists(CloudFolder))
                {
                    string[] arrFiles = Directory.GetFiles(CloudFolder);
                    Array.Sort(arrFiles, StringComparer.Ordinal);
                    foreach (string strFile in arrFiles)
                    {
                        if (strFile.EndsWith(".meta", StringComparison.Ordinal))
                            continue;
                        string strName = Path.GetFileName(strFile);
                        lstGames.Add(new SavedGame { Name = strName, TotalPlayedTime = ReadPlayedTime(strName) });
                    }
                }
                Debug.Log("CLOUD: fetched " + lstGames.Count + " saved game(s)");
                callback?.Invoke(lstGames.ToArray(), null);
            }

            static string CheckOpen(SavedGame savedGame)
            {
                if (!bSignedIn)
                    return strNotSignedIn;
                if (savedGame == null || !savedGame.IsOpen)
                    return "Saved game is not open";
                return null;
            }
        }
    }
}
