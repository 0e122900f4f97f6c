using Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213;
using Assets.Resources.Scripts.Utils;
using EasyMobile;
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.Events;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.SaveLoad {
    /// <summary>
    /// This class keeps one open cloud save in a static field shared by all callers.
    /// isSavingNowToRemote lets only one remote write run at a time.
    /// </summary>
    public static class Saver {
        private static SavedGame savedGameObject;
        public static bool isSavingNowToRemote;
        private static Action<SavedGame, string> savedGameCallback;

        /// <summary>
        /// Save game in cloud if logged In or local storages if not
        /// </summary>
        public static void saveGameData(GameDataFrom213 gameData) {
            if (PrefsControl.getLocalPlayerPrefBool(PrefsEnum.USER_AUTHORIZED)) {
                // While a remote save is in flight, this call's data is dropped rather than
                // queued.
                if (!isSavingNowToRemote) {
                    saveGameDataToRemote(gameData);
                }
            } else {
                saveGameDataToLocalFile(gameData, SaveLoader.FILE_NAME);
            }
        }

        /// <summary>
        /// Try to connect to cloud saves
        /// </summary>
        public static void tryOpenSave(UnityAction action = null) {
            if (GameServices.IsInitialized()) {
                if (savedGameObject == null || !savedGameObject.IsOpen) {
                    GameServices.SavedGames.OpenWithAutomaticConflictResolution(SaveLoader.REMOTE_SAVE_NAME,
                    (savedGame, error) => {
                        saveOpenedGame(savedGame, error);

                        // The action (a pending save) runs on an opened save only; else that save ends here.
                        if ((savedGameObject != null) && (savedGameObject.IsOpen)) {
                            action?.Invoke();
                        } else {
                            isSavingNowToRemote = false;
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Analyzes opened save object and set it if it is correct
        /// </summary>
        static void saveOpenedGame(SavedGame savedGame, String error) {
            SimpleLogger.Log(LogType.DEBUG, "Callback on save called");
            if (String.IsNullOrEmpty(error)) {
                if (savedGame.IsOpen) {
                    SimpleLogger.Log(LogType.DEBUG, "Save opened successfully");
                    savedGameObject = savedGame;
                } else {
                    // This retry passes no action, so it only restores the stored save and writes
                    // nothing.
                    tryOpenSave();
                    SimpleLogger.Error("Saved game is not opened without error!");
                }
            } else {
                // Authentication errors are not logged as errors.
                if (!error.Contains("AuthenticationError")) {
                    SimpleLogger.Error("Open saved game failed with error: " + error);
                }
            }
        }

        /// <summary>
        /// Inner save game function for remote purposes
        /// </summary>
        static void saveGameDataToRemote(GameDataFrom213 gameData) {
            SimpleLogger.Log(LogType.DEBUG, "Try save to remote");
            isSavingNowToRemote = true;
            if ((savedGameObject != null) && (savedGameObject.IsOpen)) {
                GameServices.SavedGames.WriteSavedGameData(savedGameObject, ObjectToByteArray(gameData),
                        (updatedSavedGame, savingError) => {
                            if (String.IsNullOrEmpty(savingError)) {
                                SimpleLogger.Log(LogType.DEBUG, "Data saved to remote successfull");
                            } else {
                                SimpleLogger.Error("Error during saving game to remote: " + savingError);
                            }
                            // The flag is cleared before reopening so the next saveGameData call
                            // is not blocked. tryOpenSave only reopens if the stored save is no
                            // longer open.
                            isSavingNowToRemote = false;
                            tryOpenSave();
                        });
            } else {
                SimpleLogger.Log(LogType.DEBUG, "Saving game attempt with closed save");
                // The open answers only when game services are initialized; else no save is pending.
                isSavingNowToRemote = GameServices.IsInitialized();
                // The closure captures this gameData, so the same data is written once the open
                // succeeds; it re-enters with the flag already set.
                tryOpenSave(() => {
                    saveGameDataToRemote(gameData);
                });
            }
        }

        /// <summary>
        /// Delete opened save with all saved things in it
        /// </summary>
        /// <returns>Returns true if deleted, false if error</returns>
        public static bool deleteSaveFromAccount() {
            try {
                // With no open save, this returns false without calling game services.
                if (savedGameObject != null && savedGameObject.IsOpen) {
                    GameServices.SavedGames.DeleteSavedGame(savedGameObject);
                    SimpleLogger.Log(LogType.DEBUG, "Save deleted");
                    return true;
                }
            } catch (Exception e) {
                SimpleLogger.Error("Error while deleting save during logout", e);
            }
            return false;
        }

        /// <summary>
        /// Serialize game data to byte array
        /// </summary>
        static byte[] ObjectToByteArray(GameDataFrom213 obj) {
            // A null input gives null bytes instead of serialized data.
            if (obj == null) {
                return null;
            }
            BinaryFormatter bf = new BinaryFormatter();
            using (MemoryStream ms = new MemoryStream()) {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Save data to local storage
        /// </summary>
        static void saveGameDataToLocalFile(GameDataFrom213 gameData, string fileName) {
            SimpleLogger.Log(LogType.DEBUG, "Try save to local");
            FileStream file = null;
            try {
                file = File.Create(Application.persistentDataPath + Path.DirectorySeparatorChar + fileName);
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(file, gameData);
            } finally {
                // The file is closed even if Serialize throws, and the exception still reaches the
                // caller.
                file?.Close();
            }
        }
    }
}
