/*
 * Fetches one page of the leaderboard from the score endpoint and turns it into Player objects for
 * a presenter. getScore starts callScore with the user GUID from prefs. callScore requests
 * SCORE_URL plus that GUID, with count and page in the query, and on a 200 response passes the
 * body to a lambda that parses it with JsonUtility into ScoreData. Each Profile becomes a Player,
 * and the presenter receives the list together with the page, the page total and the user's own
 * position. On a network error or any other status, an error is logged and the presenter is never
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Rating;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Resources.Scripts.Server.Score {
    public class ScoreClient: MonoBehaviour {
        public static readonly string SCORE_URL = ServerSettings.SERVER_URL + "/api/v1/score/";

        /// <summary>
        /// Field names must match the JSON keys, because JsonUtility maps values by field name.
        /// </summary>
        [Serializable]
        public class ScoreData {
            public int totalPlayers;
            public int totalPage;
            public int page;
            public int playerPosition;
            public List<Profile> profiles;

            [UsedImplicitly]
            public ScoreData() {
            }
        }

        [Serializable]
        public class Profile {
            public long user_id;
            public int position;
            public int score;
            public string name;
            public int imageId;
            public List<Property> properties;

            [UsedImplicitly]
            public Profile() {
            }
        }

        [Serializable]
        public class Property {
            public string key;
            public string value;
            public string type;

            [UsedImplicitly]
            public Property() {
            }
        }

        public void getScore(int count, int page, Action<List<Player>, int, int, int> presenterLambda) {
            StartCoroutine(callScore(count, page, PrefsControl.getPlayerPrefString(PrefsEnum.USER_GUID), jsonReceived => {
                SimpleLogger.Log(LogType.SCORE, "Start analyzing ScoreData");
                var playerList = new List<Player>();
                var scoreData = JsonUtility.FromJson<ScoreData>(jsonReceived);
                // The JSON must contain the profiles array; if it is absent, profiles stays null
                // and the foreach throws.
                foreach (var profile in scoreData.profiles) {
                    var stats = new List<PlayerStat>();
                    // properties may be absent, which leaves the player with no stats.
                    if (profile.properties != null) {
                        foreach (var property in profile.properties) {
                            stats.Add(new PlayerStat(property.key, property.value));
                        }
                    }

                    // imageId is passed as its decimal string, so 3 becomes "3".
                    var player = new Player(profile.position,
                        profile.name,
                        profile.score,
                        profile.imageId.ToString(),
                        stats);
                    playerList.Add(player);
                }

                presenterLambda(playerList, scoreData.page, scoreData.totalPage, scoreData.playerPosition);
            }));
        }

        private IEnumerator callScore(int count, int page, string uuid, Action<string> lambdaProcessJson) {
            string fullUrl = SCORE_URL + uuid + "?count=" + count + "&page=" + page;
            UnityWebRequest www = UnityWebRequest.Get(fullUrl);
            yield return www.Send();
            // Only an exact HTTP_OK counts as success; any other code, such as 204, is logged as
            // an error.
            if (www.isNetworkError || www.responseCode != ServerSettings.HTTP_OK) {
                var errorMessage = string.Empty;
                if (www.error != null) {
                    errorMessage = www.error;
                }

                SimpleLogger.Error(string.Format("Error. Score response: status = {0}, message = {1}, www.error = {2}",
                    www.responseCode, www.downloadHandler.text, errorMessage));
            } else {
                SimpleLogger.Log(LogType.SCORE, string.Format("Success. Score response: status = {0}, message = {1}",
                    www.responseCode, www.downloadHandler.text));
                lambdaProcessJson(www.downloadHandler.text);
            }
            www.Dispose();
        }
        
    }
}
