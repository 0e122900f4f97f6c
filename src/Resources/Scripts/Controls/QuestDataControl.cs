/*
 * Passes quest data between the main scene and the quest scene through static state. startQuest
 * and loadQuest clear that state, store the callback, items, parameters and bookmark, and then
 * open QuestScene as an overlay, where the quest reads them through the getters. endQuest clears
 * the state, stores the outcome and calls resumeMainScene, which closes the overlay and hands the
 * parameters, items, item descriptions and steps to the stored callback. forceQuestProgressSave
 * writes progress without leaving the quest. Because everything is static, only one quest
 * session's data is held at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.SaveLoad;
using static Assets.Resources.Scripts.SaveLoad.SaveLoader;
using Assets.Resources.Scripts.Utils;

namespace Resources.Scripts.Controls
{
    public class QuestDataControl
    {
        /// <summary>
        /// Keys are QuestParametersEnum names and values are strings, for example questNumber "3".
        /// </summary>
        private static IDictionary<string, string> parameters = new Dictionary<string, string>();

        /// <summary>
        /// The setters replace this list with a new one, while clearAll empties the current list in
        /// place. A list that the callback received is therefore emptied when the next session
        /// starts.
        /// </summary>
        private static List<ChangedItemObj> changedItemsList = new List<ChangedItemObj>();
        private static List<ItemObj> itemsObjList = new List<ItemObj>();
        private static List<int> passedSteps = new List<int>();
        private static List<int> passedAnswers = new List<int>();
        private static QuestForkPoint bookmark;

        /// <summary>
        /// Invoked only from resumeMainScene. clearAll does not reset it, so it survives endQuest.
        /// </summary>
        private static Action<System.Collections.Generic.IDictionary<string, string>, List<ChangedItemObj>, List<ItemObj>,
                List<int>>
            callback;

        /// <summary>
        /// The order matters: clearAll runs before the new callback and values are stored, and the
        /// scene loads last so the quest scene finds all its state ready. Only this entry point
        /// sets questNumber.
        /// </summary>
        public static void startQuest(string questName, int questIndex, List<ChangedItemObj> startItems,
            Action<
                System.Collections.Generic.IDictionary<string, string>, List<ChangedItemObj>, List<ItemObj>, List<int>>
                callbackAction,
            QuestForkPoint bookmark)
        {
            PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_QUEST, questName);

            
            clearAll();
            callback = callbackAction;

            setItemList(startItems);
            
            setStringParam(QuestParametersEnum.questNumber, questIndex.ToString());
            setStringParam(QuestParametersEnum.questName, questName);
            setQuestBookmark(bookmark);

            SceneControl.pauseGameWithScene(TScenes.QuestScene);
        }

        /// <summary>
        /// Restores a saved session from comma-separated strings. A malformed number makes
        /// int.Parse throw FormatException before the scene opens.
        /// </summary>
        public static void loadQuest(string questName, string passedSteps, string passedAnswers, List<ChangedItemObj> startItems, 
            QuestForkPoint bookmark,
            Action<
                System.Collections.Generic.IDictionary<string, string>, List<ChangedItemObj>, List<ItemObj>, List<int>>
                callbackAction)
        {
            PrefsControl.savePlayerPref(PrefsEnum.LAST_PLAYED_QUEST, questName);

            clearAll();
            callback = callbackAction;

            setItemList(startItems);
            setStringParam(QuestParametersEnum.questName, questName);
            // The steps string is a comma list such as "3,7,12"; an empty one, as saved for a quest
            // with no steps yet, gives an empty list, like the answers string on the next line.
            setPassedSteps(passedSteps);
            setPassedAnswers(passedAnswers);
            setQuestBookmark(bookmark);

            SceneControl.pauseGameWithScene(TScenes.QuestScene);
        }

        /// <summary>
        /// clearAll also removes questName, so after this call only questResult remains among the
        /// parameters. PASSED keeps both the items and their descriptions, PAUSED keeps only the
        /// items, and ERROR and FAILED leave both lists empty.
        /// </summary>
        public static void endQuest(QuestEndState state, List<ItemObj> itemsDescriptions, List<ChangedItemObj> savingItems,
            List<int> stepsHistory, List<int> answersHistory, QuestForkPoint bookmark)
        {
            clearAll();
            // Stored as the enum name, for example "PASSED".
            setStringParam(QuestParametersEnum.questResult, state.ToString());
            setPassedSteps(stepsHistory);
            setPassedAnswers(answersHistory);
            setQuestBookmark(bookmark);
            switch (state)
            {
                case QuestEndState.PASSED:
                    setItemList(savingItems);
                    setItemsObjList(itemsDescriptions);
                    break;
                case QuestEndState.ERROR:
                    break;
                case QuestEndState.FAILED:
                    break;
                case QuestEndState.PAUSED:
                    setItemList(savingItems);
                    break;
            }

            resumeMainScene();
        }

        /// <summary>
        /// Does not clear anything and depends on questName still being set by startQuest or
        /// loadQuest. The lists are set before the quest is looked up, so they already hold the new
        /// values when updateQuestProgress runs. The bookmark goes to the quest, not into the
        /// static field.
        /// </summary>
        public static void forceQuestProgressSave(List<ChangedItemObj> items, List<int> stepsHistory,
            List<int> answersHistory, QuestForkPoint bookmark)
        {
            setPassedSteps(stepsHistory);
            setPassedAnswers(answersHistory);
            setItemList(items);
            var questName = getStringParam(QuestParametersEnum.questName);
            Quest quest = GameControl.getQuestByName(questName);
            quest.updateQuestProgress();
            quest.setBookmark(bookmark);
        }

        /// <summary>
        /// Restores the scene first and then runs the callback, if one is stored. The callback gets
        /// the live lists rather than copies, and passedAnswers is not passed.
        /// </summary>
        public static void resumeMainScene()
        {
            SceneControl.resumeMainScene();
            if (callback != null)
            {
                callback(parameters, changedItemsList, itemsObjList, passedSteps);
            }
        }

        private static void clearIfNotNull<T>(IList<T> list)
        {
            if (list != null)
            {
                list.Clear();
            }
        }

        /// <summary>
        /// Resets the parameters, the bookmark and the four lists, but leaves the callback in
        /// place.
        /// </summary>
        private static void clearAll()
        {
            parameters.Clear();
            bookmark = null;
            clearIfNotNull(changedItemsList);
            clearIfNotNull(itemsObjList);
            clearIfNotNull(passedSteps);
            clearIfNotNull(passedAnswers);
        }
        // SCENE PARAMETERS

        public static IDictionary<string, string> getSceneParameters()
        {
            // Returns the live dictionary, creating it again if it is null.
            return parameters ?? (parameters = new Dictionary<string, string>());
        }

        /// <summary>
        /// A missing key returns null, the same result as a parameter that was never set.
        /// </summary>
        public static string getStringParam(QuestParametersEnum paramKey)
        {
            if (!parameters.TryGetValue(paramKey.ToString(), out var result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// A null value is ignored, so the previous value stays. For example, a null questName
        /// leaves the old name in place.
        /// </summary>
        public static void setStringParam(QuestParametersEnum parameter, string paramValue)
        {
            if (paramValue == null)
            {
                return;
            }

            setStringParam(parameter.ToString(), paramValue);
        }

        /// <summary>
        /// Inserts the key or overwrites its value, with no null check on the value.
        /// </summary>
        public static void setStringParam(string paramKey, string paramValue)
        {
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }
            if (parameters.ContainsKey(paramKey))
            {
                parameters[paramKey] = paramValue;
            }
            else
            {
                parameters.Add(paramKey, paramValue);
            }
        }

        /// <summary>
        /// Each item is copied through ChangedItemObj's copy constructor, so changes the caller
        /// makes do not reach the stored list. On an exception the error is logged and the items
        /// copied so far are returned.
        /// </summary>
        public static List<ChangedItemObj> getItemListCopy()
        {
            var copiedItems = new List<ChangedItemObj>();

            try
            {
                foreach (var item in changedItemsList)
                {
                    copiedItems.Add(new ChangedItemObj(item));
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during filling quest items", e);
            }

            return copiedItems;
        }

        /// <summary>
        /// Stores copies in a new list, and null input gives an empty list. Any earlier reference
        /// to the old list keeps its old contents.
        /// </summary>
        public static void setItemList(List<ChangedItemObj> itemsList)
        {
            changedItemsList = new List<ChangedItemObj>();
            if (itemsList != null)
            {
                foreach (var item in itemsList)
                {
                    changedItemsList.Add(new ChangedItemObj(item));
                }
            }
        }

        /// <summary>
        /// Works like setItemList, copying each ItemObj into a new list.
        /// </summary>
        public static void setItemsObjList(List<ItemObj> itemsList)
        {
            itemsObjList = new List<ItemObj>();
            if (itemsList != null)
            {
                foreach (var item in itemsList)
                {
                    itemsObjList.Add(new ItemObj(item));
                }
            }
        }

        public static List<int> getPassedStepsCopy()
        {
            var copiedItems = new List<int>();

            try
            {
                foreach (var item in passedSteps)
                {
                    copiedItems.Add(item);
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during filling passed steps", e);
            }

            return copiedItems;
        }

        public static List<int> getPassedAnswersCopy()
        {
            var copiedItems = new List<int>();

            try
            {
                foreach (var item in passedAnswers)
                {
                    copiedItems.Add(item);
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during filling passed answers", e);
            }

            return copiedItems;
        }

        /// <summary>
        /// For example, [3, 7, 12] becomes "3,7,12", and an empty list becomes "", which the string
        /// setters read back as an empty list.
        /// </summary>
        private static string parseToString(List<int> list)
        {
            return string.Join(",", list.Select(value => value.ToString()).ToArray());
        }

        public static string getPassedStepsAsString()
        {
            return parseToString(passedSteps);
        }

		public static string getPassedAnswersAsString()
        {
            return parseToString(passedAnswers);
        }

        /// <summary>
        /// Splits on commas and parses each part, so "3,7" gives [3, 7], while an empty part as in
        /// "3,,7" makes int.Parse throw FormatException.
        /// </summary>
        private static void setPassedSteps(string passedSteps)
        {
            setPassedSteps(string.IsNullOrEmpty(passedSteps) ? new List<int>() : passedSteps.Split(',').Select(int.Parse).ToList());
        }

        private static void setPassedAnswers(string passedAnswers)
        {
            if (string.IsNullOrEmpty(passedAnswers))
            {
                QuestDataControl.passedAnswers = new List<int>();
                return;
            }
            setPassedAnswers(passedAnswers.Split(',').Select(int.Parse).ToList());
        }

        /// <summary>
        /// Fills a new list. A null argument throws inside foreach, where the exception is caught
        /// and logged, leaving the steps empty.
        /// </summary>
        private static void setPassedSteps(List<int> passedSteps)
        {
            QuestDataControl.passedSteps = new List<int>();
            try
            {
                foreach (var item in passedSteps)
                {
                    QuestDataControl.passedSteps.Add(item);
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during setting passed steps", e);
            }
        }

        /// <summary>
        /// Stores the reference without copying it; clearAll sets it back to null.
        /// </summary>
        private static void setQuestBookmark(QuestForkPoint bookmark)
        {
            QuestDataControl.bookmark = bookmark;
        }

        public static QuestForkPoint getQuestBookmark()
        {
            return bookmark;
        }

        /// <summary>
        /// Works like setPassedSteps: null input is logged and leaves the answers empty.
        /// </summary>
        private static void setPassedAnswers(List<int> passedAnswers)
        {
            QuestDataControl.passedAnswers = new List<int>();
            try
            {
                foreach (var item in passedAnswers)
                {
                    QuestDataControl.passedAnswers.Add(item);
                }
            }
            catch (Exception e)
            {
                SimpleLogger.Error("Error during setting passed answers", e);
            }
        }

    }
}
