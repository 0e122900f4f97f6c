/*
 * Chooses where the game's save comes from and passes it to SaveLoader.load. For an authorized
 * player, the save is read through EasyMobile's GameServices.SavedGames. Otherwise BinaryFormatter
 * reads a file in Application.persistentDataPath, with a backup copy to fall back on, or fresh
 * first-start data is built. SaveLoader.localSaveLoaded records that local progress is already in
 * memory. The remote callback checks it to decide whether an account save needs the player's
 * choice. LoadBlankAccount finishes loading when the account holds no data or the player
 * overwrites it.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using EasyMobile;
using Resources.Scripts.Server.Analytics;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.SaveLoad
{
    public static class Loader
    {
        public static void initLoading()
        {
            // This reads device-local PlayerPrefs rather than the in-save prefs, which
            // PrefsControl reports as an error until SaveLoader.prefsLoaded is set.
            if (PrefsControl.getLocalPlayerPrefBool(PrefsEnum.USER_AUTHORIZED))
                loadRemoteSave();
            else
                loadLocalSave();
        }

        private static void loadLocalSave()
        {
            GameDataFrom213 gameData = loadLocalGameData(SaveLoader.FILE_NAME, SaveLoader.BACKUP_FILE_NAME);
            // LoadSavedGameCallback and LoadBlankAccount check this flag later to tell whether
            // progress is already in memory.
            SaveLoader.localSaveLoaded = true;
            SaveLoader.load(gameData);
        }

        private static void loadRemoteSave()
        {
            // The outcome arrives later in LoadSavedGameCallback, not on return from this call.
            GameServices.SavedGames.OpenWithAutomaticConflictResolution(SaveLoader.REMOTE_SAVE_NAME, LoadSavedGameCallback);
        }

        private static GameDataFrom213 ByteArrayToDataObject(byte[] arrBytes)
        {
            MemoryStream ms = new MemoryStream();
            BinaryFormatter bf = new BinaryFormatter();
            ms.Write(arrBytes, 0, arrBytes.Length);
            // The stream is rewound after writing, because otherwise Deserialize would start
            // reading at the end of the stream.
            ms.Seek(0, SeekOrigin.Begin);
            return (GameDataFrom213) bf.Deserialize(ms);
        }

        private static void LoadSavedGameCallback(SavedGame savedGame, string error)
        {
            // Three failure points (an open error, a save that is not open, a read error) each end
            // in SimpleLogger.CriticalError with the same player-facing text, and nothing is
            // loaded.
            if (string.IsNullOrEmpty(error))
            {
                if (savedGame.IsOpen)
                {
                    GameServices.SavedGames.ReadSavedGameData(savedGame, (game, data, loadingError) =>
                    {
                        if (string.IsNullOrEmpty(loadingError))
                        {
                            SimpleLogger.Log(LogType.DEBUG, "Saved game data has been retrieved successfully!");

                            if (data != null && data.Length > 0)
                            {
                                SimpleLogger.Log(LogType.DEBUG, "Saved game data not empty");
                                // Data exists on the account and local progress is already loaded,
                                // so the player picks which of the two survives.
                                if (SaveLoader.localSaveLoaded)
                                {
                                    MessageControl.showDialog("Загрузка",
                                        "На подключаемом аккаунте уже есть сохранение! Вы можете его загрузить (локальный прогресс будет потерян) или перезаписать его текущим прогрессом. Будьте внимательны! Отменить эту операцию будет невозможно.\nЧто Вы выбираете?",
                                        "Загрузить",
                                        "Перезаписать", () =>
                                    {
                                        // Clearing the flag and re-entering with no error reads
                                        // the same save again, and this time the else branch below
                                        // deserializes it.
                                        SaveLoader.localSaveLoaded = false;
                                        LoadSavedGameCallback(savedGame, null);
                                    }, () =>
                                    {
                                        // The account's save is deleted, and because
                                        // localSaveLoaded is still true, LoadBlankAccount keeps
                                        // the local progress instead of loading first-start data.
                                        Saver.deleteSaveFromAccount();
                                        LoadBlankAccount();
                                    }, DialogBoxImageEnum.EMPTY, TextAlignmentOptions.Center);
                                }
                                else
                                {
                                    SaveLoader.load(ByteArrayToDataObject(data));
                                }

                            }
                            else
                            {
                                // A null or zero-length payload is treated like a brand-new
                                // account.
                                LoadBlankAccount();
                            }
                        }
                        else
                        {
                            SimpleLogger.CriticalError($"Reading saved game data failed with error: {loadingError}",
                                                       "Возникла ошибка при загрузке данных с Вашего аккаунта! Возомжно проблема из-за медленного интернет-соединения. Пожалуйста, повторите попытку позже.");
                        }
                    });
                }
                else
                {
                    SimpleLogger.CriticalError("Saved game open failed during loading",
                                               "Возникла ошибка при загрузке данных с Вашего аккаунта! Возомжно проблема из-за медленного интернет-соединения. Пожалуйста, повторите попытку позже.");
                }
            }
            else
            {
                SimpleLogger.CriticalError($"Open saved game for read failed with error: {error}",
                                           "Возникла ошибка при загрузке данных с Вашего аккаунта! Возомжно проблема из-за медленного интернет-соединения. Пожалуйста, повторите попытку позже.");
            }
        }

        /// <summary>
        /// With nothing loaded locally, this loads first-start data; otherwise it only sets the
        /// loading flags for progress already in memory. Either way it then calls Saver.tryOpenSave
        /// with a callback that runs GameControl.saveGameDataWithCondition, and hides the loading
        /// screen.
        /// </summary>
        private static void LoadBlankAccount()
        {
            if (!SaveLoader.localSaveLoaded)
            {
                SimpleLogger.Log(LogType.DEBUG, "Saved game data is empty, loading first start data");
                GameDataFrom213 gameData = loadFirstStart();
                // This stores false for START_DATA_CREATED in device prefs, and loadLocalGameData
                // skips the save files while that flag is false.
                PrefsControl.saveLocalPlayerPref(PrefsEnum.START_DATA_CREATED, false);
                SaveLoader.load(gameData);
            }
            else
            {
                // Local progress is already loaded, so SaveLoader.load is skipped and only the
                // flags are set and stacked awards handed out.
                SaveLoader.prefsLoaded = true;
                InterfaceControl.loading = false;
                AwardControl.giveStackedAward();
            }

            Saver.tryOpenSave(() =>
            {
                GameControl.saveGameDataWithCondition();
            });
            LoadingScreen.hide();
        }

        private static GameDataFrom213 loadLocalGameData(string fileName, string backupFileName)
        {
            // Path.DirectorySeparatorChar keeps the separator correct for each platform.
            var path = Application.persistentDataPath + Path.DirectorySeparatorChar + fileName;
            var backupPath = Application.persistentDataPath + Path.DirectorySeparatorChar + backupFileName;
            GameDataFrom213 gameData;
            // Files are read only once START_DATA_CREATED is true. If the flag is false, or
            // neither file exists, first-start data is returned.
            if (PrefsControl.getLocalPlayerPrefBool(PrefsEnum.START_DATA_CREATED) &&
                (File.Exists(path) || File.Exists(backupPath)))
            {
                try
                {
                    gameData = loadFromMemory(path);
                    try
                    {
                        // After a successful read, the main file is copied over the backup, so the
                        // backup holds the last main file that deserialized.
                        File.Copy(path, backupPath, true);
                    }
                    catch (System.Exception e) //что бы никак не ломать при проблемах с записью
                    {
                        SimpleLogger.CriticalError(e);
                    }
                }
                catch (System.Exception e)
                {
                    // If the main file fails to open or deserialize, the backup is read instead;
                    // should the backup fail too, that exception leaves this method.
                    gameData = loadFromMemory(backupPath);
                    MessageControl.showMessageBox("Ошибка",
                        "Возникла ошибка при загрузке данных игры. Некоторые изменения могут быть утеряны. Приносим свои изменения. Мы работаем над этим!");
                    SimpleLogger.Error(e);
                }
            }
            else
            {
                gameData = loadFirstStart();
            }

            return gameData;
        }

        /// <summary>
        /// Данные для первого запуска игры
        /// </summary>
        private static GameDataFrom213 loadFirstStart()
        {
            // The creation time is stored as DateTime.Now, formatted by the current culture; the
            // other arguments are the constructor's starting values.
            return new GameDataFrom213(System.DateTime.Now.ToString(), 2700, 5, 0, null, null, null, 3, 5,
                                       string.Empty, null);
        }

        private static GameDataFrom213 loadFromMemory(string path)
        {
            BinaryFormatter    bf   = new BinaryFormatter();
            // File.Open sits outside the try, so a missing file throws before any stream exists;
            // once the file is open, finally closes it on success and failure alike.
            FileStream         file = File.Open(path, FileMode.Open);
            GameDataFrom213 returnData;
            try
            {
                returnData = (GameDataFrom213) bf.Deserialize(file);
            }
            catch (System.Exception e)
            {
                SimpleLogger.CriticalError("Error during deserialize verstion from 213 file from memory.", e);
                // The error is logged here and rethrown, so loadLocalGameData can fall back to the
                // backup file.
                throw e;
            }
            finally
            {
                file.Close();
            }

            return returnData;
        }
    }
}
