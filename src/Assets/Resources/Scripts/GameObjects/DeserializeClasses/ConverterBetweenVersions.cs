/*
 * Builds a GameDataFrom213 from an older GameData record. It copies the shared top-level fields,
 * then walks every scenario and each of its quests, creating new objects for them. Fields the old
 * record does not supply are given null, zero or "0".
 */
using Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213;
using static Assets.Resources.Scripts.SaveLoad.SaveLoader;
using UnityEngine;

namespace Assets.Resources.Scripts.GameObjects.DeserializeClasses
{
    public class ConverterBetweenVersions
    {
        public static void convertGameDataFrom213toNext(GameData oldGameData, out GameDataFrom213 newGameData)
        {
            // In order, the literals are last_played_quest_name null, user_prefs_data null,
            // bookmarks 0, eyes 0, user_id "0" and bought_quests null. The scenarios are set
            // separately below.
            newGameData = new GameDataFrom213(
                oldGameData.quit_time,
                oldGameData.timer,
                oldGameData.inc,
                oldGameData.money,
                oldGameData.quest_progress,
                null,
                null,
                0,
                0,
                "0",
                null);
            // The new arrays keep the old lengths and indexes. A null scenarios or quests array in
            // the old data throws NullReferenceException.
            var newscenarios = new ScenarioObjFrom213[oldGameData.scenarios.Length];
            for (var i = 0; i < oldGameData.scenarios.Length; i++)
            {
                var scenario = oldGameData.scenarios[i];
                var newScenario = new ScenarioObjFrom213(scenario.name, scenario.score);
                var newquests = new QuestObjFrom213[scenario.quests.Length];
                for (var j = 0; j < scenario.quests.Length; j++)
                {
                    var quest = scenario.quests[j];
                    // The items array reference is passed as is, so the new quest and the old one
                    // share it. quest_progress, bookmark and foundSuccessfulEnds start as null.
                    var newQuest = new QuestObjFrom213(
                        quest.id,
                        quest.name,
                        quest.attempts,
                        quest.is_passed,
                        quest.items,
                        quest.item_text,
                        null, null, null);

                    newquests[j] = newQuest;
                }

                newScenario.quests = newquests;
                newscenarios[i] = newScenario;
            }

            newGameData.scenarios = newscenarios;
        }
    }
}
