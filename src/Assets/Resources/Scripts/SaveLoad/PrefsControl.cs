/*
 * Keeps player settings in two key-value stores, both keyed by a PrefsEnum member name or a raw
 * string. The savePlayerPref and getPlayerPref methods use a static in-memory dictionary of
 * strings. Reads made before SaveLoader.prefsLoaded is set raise a critical error but still look
 * the key up. The saveLocalPlayerPref and getLocalPlayerPref methods go straight to Unity's
 * PlayerPrefs on the device. Both stores return fixed defaults for missing keys instead of
 * failing.
 */
using System;
using System.Collections.Generic;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.Utils;
using Assets.Resources.Scripts.GameObjects.InterfaceShortScripts;
using UnityEngine;

namespace Assets.Resources.Scripts.SaveLoad
{
    public static class PrefsControl
    {
        //глобальные данные, которые будут сохраняться в файл сохранений
        private static readonly Dictionary<string, string> data = new Dictionary<string, string>();

        private static string tryGetValue(PrefsEnum key)
        {
            // The error is reported, but the method carries on and returns whatever the dictionary
            // holds at that moment.
            if (!SaveLoader.prefsLoaded)
                SimpleLogger.CriticalError("Attempt to receive user pref " + key + " before loading!",
                    "Возникла критическая ошибка во время работы. Приложение будет закрыто. Возможна потеря последних действий в игре. Приносим свои извинения. Отправлен отчет об ошибке, уже исправляем...");
            return tryGetValue(key.ToString());
        }

        private static string tryGetValue(string key)
        {
            string value;
            // TryGetValue leaves value null for a missing key, and callers turn that null into
            // their defaults.
            data.TryGetValue(key, out value);
            return value;
        }

        public static void clearPrefs() => data.Clear();

        public static void savePlayerPref(PrefsEnum key, string value)
        {
            data[key.ToString()] = value;
        }

        public static void savePlayerPref(string key, bool flag)
        {
            data[key] = flag.ToString();
        }

        public static void savePlayerPref(PrefsEnum key, int value)
        {
            data[key.ToString()] = value.ToString();
        }

        public static void savePlayerPref(PrefsEnum key, float value)
        {
            // The R format writes a float that parses back to the same value, so a stored 0.1f is
            // read back by float.Parse as exactly 0.1f.
            data[key.ToString()] = $"{value:R}";
        }

        public static void savePlayerPref(PrefsEnum key, bool flag)
        {
            data[key.ToString()] = flag.ToString();
        }

        public static string getPlayerPrefString(PrefsEnum key)
        {
            return tryGetValue(key) ?? "false";
        }

        /// <summary>
        /// For example, a stored "2" under QUEST_STYLE returns 2 and a missing key returns 0, while
        /// a non-numeric string makes int.Parse throw.
        /// </summary>
        public static int getPlayerPrefInt(PrefsEnum key)
        {
            var value = tryGetValue(key);
            return value != null ? int.Parse(value) : 0;
        }

        public static float getPlayerPrefFloat(PrefsEnum key)
        {
            var value = tryGetValue(key);
            return value != null ? float.Parse(value) : 0;
        }

        public static bool getPlayerPrefBool(PrefsEnum key)
        {
            var value = tryGetValue(key);
            return value != null ? bool.Parse(value) : false;
        }

        /// <summary>
        /// Unlike the PrefsEnum overload, this one skips the prefsLoaded check.
        /// </summary>
        public static bool getPlayerPrefBool(string key)
        {
            var value = tryGetValue(key);
            return value != null ? bool.Parse(value) : false;
        }

        //глобальные данные для сохранения в реальном приложении (для хранения информации при первом старте т.д.)
        /// <summary>
        /// Сохранить данные о пользователе в локальной памяти телефона
        /// </summary>
        public static void saveLocalPlayerPref(PrefsEnum key, bool flag) => PlayerPrefs.SetString(key.ToString(), flag.ToString());

        public static void saveLocalPlayerPref(PrefsEnum key, float value)
        {
            PlayerPrefs.SetFloat(key.ToString(), value);
        }

        public static void saveLocalPlayerPref(PrefsEnum key, string value)
        {
            PlayerPrefs.SetString(key.ToString(), value);
        }

        /// <summary>
        /// Booleans are kept in PlayerPrefs as the strings "True" or "False". Convert.ToBoolean
        /// parses them regardless of case, and a missing key falls back to "false".
        /// </summary>
        public static bool getLocalPlayerPrefBool(PrefsEnum key) =>
            Convert.ToBoolean(PlayerPrefs.GetString(key.ToString(), "false"));

        /// <summary>
        /// Missing keys give -1 for floats, but 0 for ints and "false" for strings.
        /// </summary>
        public static float getLocalPlayerPrefFloat(PrefsEnum key) => PlayerPrefs.GetFloat(key.ToString(), -1);
        public static int getLocalPlayerPrefInt(PrefsEnum key) => PlayerPrefs.GetInt(key.ToString(), 0);

        public static string getLocalPlayerPrefString(PrefsEnum key) => PlayerPrefs.GetString(key.ToString(), "false");

        public static bool getLocalPlayerPrefBool(string key) => Convert.ToBoolean(PlayerPrefs.GetString(key, "false"));
    }
}
