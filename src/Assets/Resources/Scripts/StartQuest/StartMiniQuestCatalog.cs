/*
 * Reads the prequel quests once, on first use of the instance, and turns each into a step graph
 * whose answers call back into StartQuestMQR. Steps are built first and linked second, so an
 * answer may lead to a later step.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Assets.Resources.Scripts.MiniQuest;
using Assets.Resources.Scripts.MiniQuest.Structure;
using UnityEngine;

namespace Assets.Resources.Scripts.StartQuest
{
	/// <summary>
	/// Lazy singleton holding the prequel quests loaded from Resources/StartQuest/StartQuests.xml,
	/// keyed by quest name; their answers and ends are run by StartQuestMQR.
	/// </summary>
	public class StartMiniQuestCatalog
	{
		public IDictionary<string, IMiniQuest> questsMap = new Dictionary<string, IMiniQuest>();

		private static StartMiniQuestCatalog _instance;

		public static StartMiniQuestCatalog instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = new StartMiniQuestCatalog();
				}
				return _instance;
			}
		}

		private StartMiniQuestCatalog()
		{
			var textAsset = UnityEngine.Resources.Load<TextAsset>("StartQuest/StartQuests");
			using (var reader = new StringReader(textAsset.text))
			{
				var collection = (QuestCollection) new XmlSerializer(typeof(QuestCollection)).Deserialize(reader);
				foreach (var quest in collection.quests)
				{
					// A repeated quest name throws, as Dictionary.Add does.
					questsMap.Add(quest.name, processQuestObj(quest));
				}
			}
		}

		private static IMiniQuest processQuestObj(QuestObj quest)
		{
			// First pass: every step exists before any answer is linked; a repeated step id makes
			// ToDictionary throw.
			var steps = quest.steps.ToDictionary(step => step.id, step => new MiniStep(step.id).setDescription(step.text));
			foreach (var step in quest.steps)
			{
				if (step.isEnd())
				{
					var success = step.isSuccress();
					// An end step gets a single answer, id 1, which ends the quest with that
					// step's success flag instead of moving on.
					steps[step.id].addAnswer(1, MiniQuestCatalog.END_STEP_TEXT, string.Empty,
						itemsHave => StartQuestMQR.instance.endQuest(success));
					continue;
				}
				foreach (var answer in step.answers)
				{
					// Looked up here rather than inside the lambda; a target id with no step
					// throws KeyNotFoundException.
					var nextStep = steps[answer.gotoElem];
					steps[step.id].addAnswer(answer.id, answer.text, answer.condition,
						itemsHave => StartQuestMQR.instance.updatePanel(nextStep));
				}
			}
			return new MiniQuestImpl(steps, quest.name, quest.description, new List<ItemObj>(quest.itemsDescriptions));
		}
	}
}
