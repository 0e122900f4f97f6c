/*
 * Defines the XML shape that XmlSerializer reads for quests. A quests root holds quest elements;
 * each quest has screens of steps and an items list of item descriptions, and each step holds
 * answer elements. Flags such as end, success, singular, share and hidden are strings that read as
 * true only when they equal "true" ignoring case, so a missing value reads as false.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Assets.Resources.Scripts.MiniQuest
{
	[XmlRoot("quests")]
	public class QuestCollection
	{
		[XmlElement("quest",typeof(QuestObj))]
		public QuestObj[] quests { get; set; }
	}
    
	public class QuestObj
	{
		[XmlAttribute] 
		public string name;

		public string description { get; set; }

		//Collection of steps with their answers
		[XmlArray("screens")]
		[XmlArrayItem("step",typeof(StepObj))]
		public StepObj[] steps { get; set; }
        
		//Collection of possible items and ther descriptions
		[XmlArray("items")]
		[XmlArrayItem("item",typeof(ItemObj))]
		public ItemObj[] itemsDescriptions { get; set; }
	}
    
	/// <summary>
	/// id and end are attributes. img, text, score and success carry no attribute, so they are read
	/// as child elements, and a missing score reads as 0.
	/// </summary>
	public class StepObj
	{
		[XmlAttribute] 
		public int id;

		[XmlAttribute]
		public string end;
        
		public string img;
        
		public string text;
        
		public int score;

		public string success;
        
		public bool isSuccress()
		{
			return success != null && success.ToLower() == "true";
		}
		
		public bool isEnd()
		{
			return end != null && end.ToLower() == "true";
		}

		/// <summary>
		/// Answers sit directly inside the step as repeated answer elements, with no wrapper
		/// element.
		/// </summary>
		[XmlElement("answer")]
		public List<AnswerObj> answers { get; set; }
	}
    
	[System.Serializable]
	public class ItemObj
	{
		[XmlAttribute] 
		public string name;

		[XmlAttribute] 
		public int number;

		[XmlAttribute] 
		public int id;

		[XmlAttribute] 
		public string singular;
        
		[XmlAttribute] 
		public string text;
		
		[XmlAttribute]
		public string share;
		
		[XmlAttribute] 
		public string hidden;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor.
		/// </summary>
		public ItemObj(){}
		
		public ItemObj(string text, string name, int number, int id, string singular, string share, string hidden)
		{
			this.text = text;
			this.name = name;
			this.number = number;
			this.id = id;
			this.singular = singular;
			this.share = share;
			this.hidden = hidden;
		}
		
		/// <summary>
		/// Copies every field, so later changes to the copy leave the original untouched.
		/// </summary>
		public ItemObj(ItemObj item)
		{
			text = item.text;
			name = item.name;
			number = item.number;
			id = item.id;
			singular = item.singular;
			share = item.share;
			hidden = item.hidden;
		}

		public bool isShare()
		{
			return share != null && share.ToLower() == "true";
		}
		public bool isSingular()
		{
			return singular != null && singular.ToLower() == "true";
		}

		public bool isHidden()
		{
			return hidden != null && hidden.ToLower() == "true";
		}

		public override string ToString()
		{
			return string.Format("(Text: {0}, Name: {1}, Number: {2}, Id: {3}, Singular: {4}, Share: {5}, Hidden: {6})",
				text, name, number, id, singular, share, hidden);
		}
	}
    
	[System.Serializable]
	public class ChangedItemObj
	{
		[XmlAttribute] 
		public string name;

		[XmlAttribute] 
		public int number;

		public ChangedItemObj() { }

		public ChangedItemObj(string name, int number)
		{
			this.name = name;
			this.number = number;
		}
		/// <summary>
		/// The catalog adds copies of these to the held list, so later changes to the held count do
		/// not alter the answer's definition.
		/// </summary>
		public ChangedItemObj(ChangedItemObj item)
		{
			name = item.name;
			number = item.number;
		}

		public override string ToString()
		{
			return string.Format("(Name: {0}, Number: {1})",
				name, number);
		}
	}
    
	public class AnswerObj
	{
		[XmlAttribute] 
		public int id { get; set; }

		public string text { get; set; }
        
		/// <summary>
		/// A negative goto marks an unfinished transition, which the catalog replaces with an error
		/// ending; a missing goto element leaves 0.
		/// </summary>
		[XmlElement("goto")]
		public int gotoElem { get; set; }
        
		/// <summary>
		/// Formula text evaluated by ConditionChecker; null or empty always passes.
		/// </summary>
		public string condition { get; set; }
        
		//Try to parse those items from XML into list of ChangedItemObj::items: 
		//Florist:1;flower:0;note:2;
		//helloThere:1:hello there?;helloSomethingNew:1;
		[XmlArray("items")]
		[XmlArrayItem("item",typeof(ChangedItemObj))]
		public ChangedItemObj[] items { get; set; }
	}
}
