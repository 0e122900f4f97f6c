/*
 * Plain data holder for user preferences, mapped by XmlSerializer so each public property becomes
 * an XML attribute named exactly as the property. It holds numeric, boolean and string settings
 * and has no logic beyond a readable text dump in ToString.
 */
using System.Xml.Serialization;

namespace Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213
{

    [System.Serializable]
    public class UserPrefsData
    {

        /// <summary>
        /// XmlSerializer creates the object through this public parameterless constructor before it
        /// sets any attributes, so removing it breaks loading.
        /// </summary>
        public UserPrefsData()
        {
        }

        /// <summary>
        /// XmlSerializer writes float attributes in an invariant format, so a value such as 0.5
        /// reads back the same whatever the device locale.
        /// </summary>
        [XmlAttribute]
        public float MUSIC_VOLUME { get; set; }

        [XmlAttribute]
        public float SOUNDS_VOLUME { get; set; }

        [XmlAttribute]
        public int TEXT_SIZE { get; set; }

        [XmlAttribute]
        public int QUEST_STYLE { get; set; }

		[XmlAttribute]
		public int ADS_COUNTER { get; set; }

        [XmlAttribute]
        public bool START_QUEST_PASSED { get; set; }

        [XmlAttribute]
        public bool LEARNING_PASSED { get; set; }

        /// <summary>
        /// XmlSerializer does not write an attribute whose string value is null, and a missing
        /// attribute reads back as null.
        /// </summary>
        [XmlAttribute]
        public string PREFERRED_GENRE { get; set; }

        [XmlAttribute]
        public string GENDER { get; set; }

        [XmlAttribute]
        public bool PURCHASING_PLAYER { get; set; }

        [XmlAttribute]
        public int BOTTLE_SIZE { get; set; }

        [XmlAttribute]
        public int TIME_RELOAD { get; set; }

        [XmlAttribute]
        public bool ADD_BLOCK { get; set; }

        [XmlAttribute]
        public int PLAYER_POSITION { get; set; }

        [XmlAttribute]
        public bool SHOW_PLAYER_POSITION_CHANGES { get; set; }

        /// <summary>
        /// Kept as a string, so the serializer never parses it and any time format is whatever the
        /// caller stores.
        /// </summary>
        [XmlAttribute]
        public string LAST_REWARDED_AD_SHOWN_TIME { get; set; }

        [XmlAttribute]
        public string LAST_PLAYED_APP_VERSION { get; set; }

        [XmlAttribute]
        public bool PLAYER_ALREADY_RATE { get; set; }
        [XmlAttribute]
        public bool USER_REGISTRATED { get; set; }

        [XmlAttribute]
        public bool GOT_LOVE_BONUS { get; set; }

        [XmlAttribute]
        public bool GOT_NEWYEAR_BONUS { get; set; }


		[XmlAttribute]
		public bool NEED_SHOP_LEARNING { get; set; }
		
		[XmlAttribute]
		public bool GOLD_INK { get; set; }
		
		[XmlAttribute]
		public bool GOLD_BOOKMARK { get; set; }
		
		[XmlAttribute]
		public bool GOLD_EYE { get; set; }

		[XmlAttribute]
		public int LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN { get; set; }

		[XmlAttribute]
		public int LAST_TIME_APPERATE_AD_SHOWN { get; set; }

        [XmlAttribute]
        public string USER_GUID { get; set; }

		[XmlAttribute]
		public string LAST_PLAYED_QUEST { get; set; }

        [XmlAttribute]
        public string NICK { get; set; }

        [XmlAttribute]
        public bool LAST_CONFEDERAT { get; set; }

        [XmlAttribute]
        public bool KOLIBEL_REVOLUZII { get; set; }

        [XmlAttribute]
        public bool ENDRU_GERRA { get; set; }

        [XmlAttribute]
        public bool BESSMERTNIE_POISKI { get; set; }

        /// <summary>
        /// Concatenates properties one per line after a header line. Null strings come out as empty
        /// text and bools as True or False. Floats here use the current culture, unlike their XML
        /// form, so a decimal separator may differ from the saved file.
        /// </summary>
        public override string ToString()
        {
            return "\n" +
            "----------- user prefs -----------" +
            "\nUSER_GUID: " + USER_GUID +
            "\nMUSIC_VOLUME: " + MUSIC_VOLUME +
            "\nSOUNDS_VOLUME: " + SOUNDS_VOLUME +
            "\nTEXT_SIZE: " + TEXT_SIZE +
            "\nQUEST_STYLE: " + QUEST_STYLE +
			"\nADS_COUNTER: " + ADS_COUNTER +
            "\nSTART_QUEST_PASSED: " + START_QUEST_PASSED +
            "\nLEARNING_PASSED: " + LEARNING_PASSED +
            "\nPREFERRED_GENRE: " + PREFERRED_GENRE +
            "\nGENDER: " + GENDER +
            "\nPURCHASING_PLAYER: " + PURCHASING_PLAYER +
            "\nBOTTLE_SIZE: " + BOTTLE_SIZE +
            "\nTIME_RELOAD: " + TIME_RELOAD +
            "\nADD_BLOCK: " + ADD_BLOCK +
            "\nPLAYER_POSITION: " + PLAYER_POSITION +
            "\nSHOW_PLAYER_POSITION_CHANGES: " + SHOW_PLAYER_POSITION_CHANGES +
            "\nLAST_REWARDED_AD_SHOWN_TIME: " + LAST_REWARDED_AD_SHOWN_TIME +
            "\nLAST_PLAYED_APP_VERSION: " + LAST_PLAYED_APP_VERSION +
            "\nPLAYER_ALREADY_RATE: " + PLAYER_ALREADY_RATE +
			"\nUSER_REGISTRATED: " + USER_REGISTRATED +
            "\nGOT_LOVE_BONUS: " + GOT_LOVE_BONUS +
			"\nNEED_SHOP_LEARNING: " + NEED_SHOP_LEARNING +
			"\nGOLD_INK: " + GOLD_INK +
			"\nGOLD_BOOKMARK: " + GOLD_BOOKMARK +
			"\nGOLD_EYE: " + GOLD_EYE +
			"\nLAST_TIME_FIRST_PURCHASE_OFFER_SHOWN: " + LAST_TIME_FIRST_PURCHASE_OFFER_SHOWN +
			"\nLAST_TIME_APPERATE_AD_SHOWN: " + LAST_TIME_APPERATE_AD_SHOWN +
			"\nLAST_PLAYED_QUEST: " + LAST_PLAYED_QUEST +
            "\nNICK: " + NICK + 
            "\nLAST_CONFEDERAT: " + LAST_CONFEDERAT +
            "\nKOLIBEL_REVOLUZII: " + KOLIBEL_REVOLUZII +
            "\nENDRU_GERRA: " + ENDRU_GERRA +
            "\nBESSMERTNIE_POISKI: " + BESSMERTNIE_POISKI;

        }

    }

}
