/*
 * Loads every quest element from the Quests/Quests XML resource, turns each into a linked step
 * graph, and serves the quests by name through a lazily created singleton. processQuestObj links
 * steps by id and records which end steps are flagged successful. Each answer gets a click action
 * built by actionOnClick, which applies item changes, shows a toast and calls
 * MQR.instance.updatePanel with the next step. End steps and unfinished transitions get a
 * synthetic answer that calls into MQR.instance. Loading errors are logged as critical and
 * rethrown, so a broken quest file makes construction fail.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.GameObjects.Enums;
using Assets.Resources.Scripts.MiniQuest.Structure;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.MiniQuest
{
	public class MiniQuestCatalog
	{
		/// <summary>
		/// Label of the single answer added to end steps and to placeholder steps.
		/// </summary>
		public static string END_STEP_TEXT = "Закончить квест";
		
		public IDictionary<string, IMiniQuest> questsMap = new Dictionary<string, IMiniQuest>();
		//name -> steps, ended succesfuly
		public IDictionary<string, List<int>> questToSuccessEndsMap = new Dictionary<string, List<int>>();
	    
		private static MiniQuestCatalog _instance;

		protected MiniQuestCatalog() {
			SimpleLogger.Log(LogType.QUESTS, "start initiating quest catalog");
            
			List<IMiniQuest> loaded = loadMiniQuestsFromXml();
            
			foreach (IMiniQuest miniQuest in loaded)
			{
				questsMap.Add(miniQuest.name, miniQuest);
			}
		}
        
		/// <summary>
		/// Both initiate and the instance getter build the catalog on first use, so whichever runs
		/// first pays for parsing the XML; later calls reuse the same object.
		/// </summary>
		public static void initiate()
		{
			if (_instance == null) {
				_instance = new MiniQuestCatalog();
			} 
		}
  	
		public static MiniQuestCatalog instance
		{
			get
			{
				if (_instance == null) {
					_instance = new MiniQuestCatalog();
				} 
				return _instance;
			}
		}

		public IMiniQuest getMiniQuest(string name)
		{
			// An unknown name is logged and yields null, so callers must check the result.
			if (questsMap.TryGetValue(name, out IMiniQuest quest))
			{
				return quest;
			}
			SimpleLogger.Log(LogType.QUESTS, "No quest found with name: " + name);
			return null;
		}
    
    
		public List<IMiniQuest> loadMiniQuestsFromXml()
		{
			try
			{
				List<IMiniQuest> quests = new List<IMiniQuest>();
            
				// Resources.Load returns null when the asset is missing; the resulting exception
				// is logged as critical and rethrown.
				TextAsset textAsset = UnityEngine.Resources.Load<TextAsset>("Quests/Quests");
				using (StringReader reader = new StringReader(textAsset.text))
				{
					XmlSerializer serializer = new XmlSerializer(typeof (QuestCollection));
					QuestCollection deserializedQuests = (QuestCollection) serializer.Deserialize(reader);
					QuestObj[] questObjArray = deserializedQuests.quests;
					// The parsed data is dumped only when QUESTS logging is active.
					if (SimpleLogger.activeLogs.Contains(LogType.QUESTS))
					{
						print(questObjArray);
					}
					foreach(QuestObj questObj in questObjArray)
					{
						quests.Add(processQuestObj(questObj));
					}
					return quests;
				}
			}
			catch (Exception e)
			{
				SimpleLogger.CriticalError("Ошибка загрузки квестов", e);
				throw;
			}
		}

		private IMiniQuest processQuestObj(QuestObj quest)
		{
			Dictionary<int, MiniStep> idStepMap = new Dictionary<int, MiniStep>();
			List<int> successfulEnds = new List<int>();
			
			// The first pass creates an empty step for every id, so answers can point to steps
			// defined later in the file; a duplicate id makes Add throw.
			foreach (StepObj item in quest.steps)
			{
				idStepMap.Add(item.id, new MiniStep(item.id));
			}
            
			foreach (StepObj item in quest.steps)
			{
				idStepMap[item.id]._description = item.text;
				if (!item.isEnd())
				{
					foreach (AnswerObj ans in item.answers)
					{
						MiniStep goTo;
						//если завершения нет
						if (ans.gotoElem >= 0)
						{
							try
							{
								// An unknown goto id is rethrown with the step id and quest name,
								// which locates the broken link.
								goTo = idStepMap[ans.gotoElem];
							}
							catch (KeyNotFoundException e) {
								throw new KeyNotFoundException("Trying to find " + ans.gotoElem + " element in step " + item.id + " in quest " + quest.name, e);
							}
						}
						else
						{
							SimpleLogger.Log(LogType.QUESTS, "Warning! Не законченный переход (goto < 0). Добавляем шаг завершения для квеста: " + quest.name);
							// Each answer with a negative goto gets its own placeholder step with
							// id -999; that step's only answer ends the quest with the ERROR
							// state.
							goTo = new MiniStep(-999);
							goTo._description = " (WORK IN PROGRESS) ";
							goTo.addAnswer(1, END_STEP_TEXT, string.Empty,  
								delegate(List<ChangedItemObj> itemsHave)
								{
									MQR.instance.endQuest(QuestEndState.ERROR);
								});
						}
						// The condition text is stored for ConditionChecker; the click action
						// applies item changes using this quest's item descriptions.
						idStepMap[item.id].addAnswer(ans.id, ans.text, ans.condition, actionOnClick(ans.items, goTo, quest.itemsDescriptions));
					}
				}
				else
				{
					// Copied into a local so that each end-step delegate captures its own step.
					StepObj localStepObj = item;
					if (localStepObj.isSuccress())
					{
						successfulEnds.Add(localStepObj.id);
					}
					idStepMap[item.id].addAnswer(1, END_STEP_TEXT, string.Empty,  
						delegate(List<ChangedItemObj> itemsHave)
					{
						// The continue offer counts as a success when the step is flagged
						// successful or scores above 450, for example a score of 500 without the
						// flag. Only flagged steps enter successfulEnds.
						bool success = localStepObj.isSuccress() || localStepObj.score > 450;
						MQR.instance.showContinueQuestOffer(success);
					});
				}
			}
			
			// Item descriptions are copied into a new list; a quest without an items element
			// passes null instead.
			List<ItemObj> itemsDescrip = null;
			if (quest.itemsDescriptions != null)
			{
				itemsDescrip = new List<ItemObj>(quest.itemsDescriptions);
			}
			// A second quest with the same name throws here, which aborts the whole load.
			questToSuccessEndsMap.Add(quest.name, successfulEnds);
			return new MiniQuestImpl(idStepMap, quest.name, quest.description, itemsDescrip);
		}

		/// <summary>
		/// Returns the ids of the quest's flagged successful end steps; for an unknown name it logs
		/// and returns null.
		/// </summary>
		public List<int> getSuccessfulEndsOfQuest(string questName)
		{
			if (questToSuccessEndsMap.TryGetValue(questName, out List<int> list))
			{
				return list;
			}
			else
			{
				SimpleLogger.Log(LogType.QUESTS, "Can't get successful ends. No quest found: " + questName);
				return null;
			}
		}

	    
		/// <summary>
		/// Builds an answer's click handler, which changes itemsHave in place. Description lookup
		/// ignores case, but matching against held items uses the exact name. A new item is added
		/// as a copy, and only for a positive amount. A held singular item is removed by a zero or
		/// negative amount and otherwise left alone. A held countable item has the amount added and
		/// is removed once its count reaches zero or less. Hidden items change without a message.
		/// For example, holding 2 and receiving -3 leaves -1, so the item is removed and reported
		/// as lost.
		/// </summary>
		private static Action<List<ChangedItemObj>> actionOnClick(ChangedItemObj[] changedItems,
			MiniStep nextGameStep, ItemObj[] itemsDescriptions)
		{
			return 
				delegate(List<ChangedItemObj> itemsHave)
				{
					if (changedItems != null)
					{
						List<string> changesList = new List<string>();
						foreach (ChangedItemObj changedItem in changedItems)
						{
							var description = itemsDescriptions.FirstOrDefault(o => o.name.ToLower() == changedItem.name.ToLower());
							if (description == null)
							{
								// An item missing from the quest's descriptions throws only when
								// the answer is clicked, not at load time.
								throw new Exception("Unknown item in answer: " + changedItem);
							}

							// Singular items show just the name; countable ones show a signed
							// amount and the description text, for example "+3" for 3.
							string changeText = string.Format("{0} {1}", changedItem.name,
								description.isSingular() ? string.Empty : (changedItem.number>0 ? "+" : string.Empty) + changedItem.number + " " + description.text);
                            
							var exists = itemsHave.FirstOrDefault(o => o.name == changedItem.name);
							if (exists == null)
							{
								if (changedItem.number > 0)
								{
									itemsHave.Add(new ChangedItemObj(changedItem));
									if (!description.isHidden())
									{
										changesList.Add("Вы получили " + changeText);
									}
								}
							}
							else
							{
								if (description.isSingular())
								{
									if (changedItem.number <= 0)
									{
										itemsHave.Remove(exists);
										if (!description.isHidden())
										{
											changesList.Add("Вы потеряли " + changeText);
										}
									}
								}
								else
								{
									exists.number += changedItem.number;
									if (exists.number <= 0)
									{
										itemsHave.Remove(exists);
										if (!description.isHidden())
										{
											changesList.Add("Вы потеряли " + changedItem.name);
										}
									}
									else
									{
										if (!description.isHidden())
										{
											if (changedItem.number < 0) 
											{
												changesList.Add("Вы потеряли " + changeText);
											}
											else
											{
												changesList.Add("Вы получили " + changeText);
											}

										}
									}
								}
							}
						}
						if (changesList.Count != 0)
						{
							// All changes from one click appear in a single toast, one change per
							// line.
							MessageControl.showToastMessage(string.Join("\n", changesList.ToArray()));
						}
					}
					// The next step is shown even when changedItems is null.
					MQR.instance.updatePanel(nextGameStep);
				};
		}
		

		
		/// <summary>
		/// Logs each quest and its steps, then for each step first every answer's goto and then
		/// every answer's condition. Step lines use the Log overload without a log type.
		/// </summary>
		public void print(QuestObj[] deserializedQuests)
		{
			foreach (QuestObj quest in deserializedQuests)
			{
				SimpleLogger.Log(LogType.QUESTS, "Quest: " + quest.name + " (" + quest.description + ")");

				foreach (StepObj step in quest.steps)
				{
					SimpleLogger.Log(step.id + " (" + step.end + "): " + step.text);
					if (step.answers != null)
					{
						foreach (AnswerObj answer in step.answers)
						{
							SimpleLogger.Log(LogType.QUESTS, "a: " + answer.text + " GOTO " + answer.gotoElem);
						}
					}
					if (step.answers != null)
					{
						foreach (AnswerObj answer in step.answers)
						{
							SimpleLogger.Log(LogType.QUESTS, answer.text + ":" + answer.condition);
						}
					}
				}
			}
		}
	}
}
