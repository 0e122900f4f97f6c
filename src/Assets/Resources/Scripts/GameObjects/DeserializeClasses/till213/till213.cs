/*
 * Defines the XML model of a saved game. A <game> root holds player fields and an array of
 * scenarios, and each scenario holds an array of quests. XmlSerializer builds instances through
 * the parameterless constructors and fills the public settable members named by the Xml
 * attributes. Each ToString override gives a multi-line dump that nests the ToString of the
 * children.
 */
using System;
using System.Xml.Serialization;
using Assets.Resources.Scripts.MiniQuest;
using static Assets.Resources.Scripts.SaveLoad.SaveLoader;

namespace Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213 {
    /// <summary>
    /// XmlRoot makes &lt;game&gt; the document element when this type is serialized as the root.
    /// </summary>
    [Serializable]
    [XmlRoot("game")]
    public class GameDataFrom213
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create the object before it sets
        /// the properties.
        /// </summary>
        public GameDataFrom213()
        {
        }

        /// <summary>
        /// The constructor does not set scenarios, so that property stays null until it is
        /// assigned.
        /// </summary>
        public GameDataFrom213(string quit_time, int timer, int inc, int money, QuestProgress quest_progress,
            string last_played_quest_name, UserPrefsData user_prefs_data, int bookmarks, int eyes, string user_id,
            String[] bought_quests)
        {
            this.quit_time = quit_time;
            this.timer = timer;
            this.inc = inc;
            this.money = money;
            this.quest_progress = quest_progress;
            this.last_played_quest_name = last_played_quest_name;
            this.user_prefs_data = user_prefs_data;
            this.bookmarks = bookmarks;
            this.eyes = eyes;
            this.user_id = user_id;
            this.bought_quests = bought_quests;


        }

        [XmlElement("quit_time")]
        public string quit_time { get; set; }

        [XmlElement("timer")]
        public int timer { get; set; }

        [XmlElement("inc")]
        public int inc { get; set; }

        [XmlElement("money")]
        public int money { get; set; }

        [XmlElement("quest_progress")]
        public QuestProgress quest_progress { get; set; }

        [XmlElement("last_played_quest_name")]
        public string last_played_quest_name { get; set; }

        [XmlElement("user_prefs_data")]
        public UserPrefsData user_prefs_data { get; set; }

        [XmlElement("bookmarks")]
        public int bookmarks { get; set; }

        [XmlElement("eyes")]
        public int eyes { get; set; }

        [XmlElement("user_id")]
        public string user_id { get; set; }

        /// <summary>
        /// Serialized as a &lt;bought_quests&gt; wrapper holding one &lt;bought_quest&gt; element
        /// for each string.
        /// </summary>
        [XmlArray("bought_quests")]
        [XmlArrayItem("bought_quest", typeof(String))]
        public string[] bought_quests { get; set; }

        /// <summary>
        /// Serialized as a &lt;scenarios&gt; wrapper holding one &lt;scenario&gt; element for each
        /// entry.
        /// </summary>
        [XmlArray("scenarios")]
        [XmlArrayItem("scenario", typeof(ScenarioObjFrom213))]
        public ScenarioObjFrom213[] scenarios { get; set; }

        /// <summary>
        /// Null scenarios print as "null" after the header. When quest_progress or user_prefs_data
        /// is null, string concatenation adds nothing for it.
        /// </summary>
        public override string ToString()
        {
            var quests_str = "\n---------------------- scenarios data ----------------------";

            if (scenarios != null)
            {
                foreach (var item in scenarios)
                {
                    quests_str += item;
                }
            }
            else
            {
                quests_str += "null";
            }

            return "\nuser_id: " + user_id +
                   "\nquit_time: " + quit_time +
                   "\ntimer: " + timer +
                   "\ninc: " + inc +
                   "\nmoney: " + money +
                   "\neyes: " + eyes +
                   "\nbookmarks: " + bookmarks +
                   "\nlast_played_quest_name: " + last_played_quest_name +
                   quest_progress +
                   user_prefs_data +
                   quests_str +
                   string.Empty;
        }
    }

    [Serializable]
    public class ScenarioObjFrom213
    {
        public ScenarioObjFrom213()
        {

        }

        public ScenarioObjFrom213(string name, int score)
        {
            this.name = name;
            this.score = score;
        }

        /// <summary>
        /// Written as an attribute, as in &lt;scenario name="..."&gt;, not as a child element.
        /// </summary>
        [XmlAttribute]
        public string name { get; set; }

        [XmlElement("score")]
        public int score { get; set; }

        [XmlArray("quests")]
        [XmlArrayItem("quest", typeof(QuestObjFrom213))]
        public QuestObjFrom213[] quests { get; set; }

        /// <summary>
        /// Two scenarios are equal only when both have exactly this runtime type and the same name;
        /// score and quests are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var scenario = (ScenarioObjFrom213)obj;
            return name == scenario.name;
        }

        public override string ToString()
        {
            // The quests are appended one per line after a header that names the scenario, or
            // "null" when the array is missing.
            var content_str = "\n----- saved quests of scenario " + name + "-----";
            if (quests != null)
            {
                foreach (var item in quests)
                {
                    content_str += "\n" + item;
                }
            }
            else
            {
                content_str += "null";
            }
            return "\n----------- ScenarioObjFrom213 -----------" +
                   "\nname: " + name +
                   "\nscore: " + score +
                   content_str;
        }
    }

    [Serializable]
    public class QuestObjFrom213
    {
        public QuestObjFrom213()
        {

        }

        /// <summary>
        /// Every argument is stored as given; arrays and QuestForkPoint objects are kept by
        /// reference.
        /// </summary>
        public QuestObjFrom213(int id, string name, int attempts, string is_passed,
            ChangedItemObj[] items, string item_text, QuestForkPoint quest_progress,
            QuestForkPoint bookmark,
            int[] foundSuccessfulEnds)
        {
            this.id = id;
            this.name = name;
            this.attempts = attempts;
            this.is_passed = is_passed;
            this.items = items;
            this.item_text = item_text;
            this.quest_progress = quest_progress;
            this.bookmark = bookmark;
            this.foundSuccessfulEnds = foundSuccessfulEnds;
        }

        /// <summary>
        /// name and id both become attributes of the &lt;quest&gt; element.
        /// </summary>
        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public int id { get; set; }

        [XmlElement("attempts")]
        public int attempts { get; set; }

        [XmlElement("is_passed")]
        public string is_passed { get; set; }

        [XmlElement("item_text")]
        public string item_text { get; set; }

        [XmlElement("quest_progress")]
        public QuestForkPoint quest_progress { get; set; }

        [XmlArray("items")]
        [XmlArrayItem("item", typeof(ChangedItemObj))]
        public ChangedItemObj[] items { get; set; }

        [XmlElement("bookmark")]
        public QuestForkPoint bookmark { get; set; }

        /// <summary>
        /// A public field, which XmlSerializer also handles. XmlElement on an array writes one
        /// &lt;found_successful_ends&gt; element per number, with no wrapper element.
        /// </summary>
        [XmlElement("found_successful_ends")]
        public int[] foundSuccessfulEnds = null;

        public override string ToString()
        {
            var items_str = "\n----- saved items -----";
            if (items != null)
            {
                foreach (var item in items)
                {
                    items_str += "\n" + item;
                }
            }
            else
            {
                items_str += "null";
            }
            // "?? new int[0]" makes a null array print as empty text. For example, {1, 4} prints
            // "1,4".
            return "\n----------- quest " + name + " -----------" +
                   "\nname: " + name +
                   "\nid: " + id +
                   "\nattempts: " + attempts +
                   "\nis_passed: " + is_passed +
                   "\nitem_text: " + item_text +
                   "\nfoundSuccessfulEnds: " + string.Join(",", foundSuccessfulEnds ?? new int[0]) +
                   quest_progress +
                   items_str;
        }
    }
}
