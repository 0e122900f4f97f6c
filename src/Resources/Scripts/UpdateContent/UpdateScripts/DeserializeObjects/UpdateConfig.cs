/*
 * XML shapes for update content. UpdateConfig maps an "update" root whose "scenarios" list holds
 * scenario elements. UpdatesList maps an "updates" list whose "update" entries carry file_name,
 * version_from and id as attributes.
 */
using System;
using System.Xml.Serialization;
using Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213;

namespace Resources.Scripts.UpdateContent.UpdateScripts.DeserializeObjects {
    [Serializable]
    [XmlRoot ("update")]
    public class UpdateConfig {
        [XmlArray ("scenarios"), XmlArrayItem ("scenario", typeof (ScenarioObjFrom213))]
        public ScenarioObjFrom213[] scenarios { get; set; }
    }

    [Serializable]
    public class UpdateItem {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create instances while reading
        /// XML.
        /// </summary>
        public UpdateItem () { }

        public UpdateItem (string fileName, Int32 versionFrom, Int32 id) {
            file_name = fileName;
            version_from = versionFrom;
            this.id = id;
        }

        [XmlAttribute] public string file_name { get; set; }

        [XmlAttribute] public Int32 version_from { get; set; }

        [XmlAttribute] public Int32 id { get; set; }

        public override string ToString () {
            return "id: " + id + ", file_name: " + file_name + ", verstion_from: " + version_from;
        }
    }

    [Serializable]
    public class UpdatesList {

        [XmlArray ("updates"), XmlArrayItem ("update", typeof (UpdateItem))]
        public UpdateItem[] updates { get; set; }

    }
}
