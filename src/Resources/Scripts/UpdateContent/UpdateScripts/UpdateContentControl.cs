/*
 * Collects the scenarios added by content updates in a version range. An update log XML read from
 * Unity Resources lists update items. For each item whose version_from falls in the range, the
 * item's config file is deserialized and its scenarios are appended. Failures are logged at three
 * levels: the whole log, one item, or one config. Each failure yields less content instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Assets.Resources.Scripts.GameObjects.DeserializeClasses.till213;
using Resources.Scripts.UpdateContent.UpdateScripts.DeserializeObjects;
using Assets.Resources.Scripts.Utils;
using UnityEngine;

namespace Resources.Scripts.UpdateContent.UpdateScripts
{
    public class UpdateContentControl
    {
        /// <summary>
        /// Resources.Load path relative to a Resources folder, given without file extension.
        /// </summary>
        private const string PATH_TO_UPDATE_LOG = "Scripts/Updates/UpdateContent/UpdateConfigs/update_log";
        private const string PATH_TO_UPDATE_CONFIGS = "Scripts/Updates/UpdateContent/UpdateConfigs/";

        public static LinkedList<ScenarioObjFrom213> getListOfNewContent(int versionFrom, int versionTo)
        {
            LinkedList<ScenarioObjFrom213> list = new LinkedList<ScenarioObjFrom213>();
            try
            {
                UpdatesList updatesList = readUpdateLog(PATH_TO_UPDATE_LOG);
                UpdateItem tempUpdateItem = null;

                // Walks ids 1 to N rather than array order, so the output follows id order and ids
                // are expected to run from 1 to the item count.
                for (int i = 1; i <= updatesList.updates.Length; i++)
                {
                    try
                    {
                        // Clearing the variable first keeps a failed id lookup from logging the
                        // previous item.
                        tempUpdateItem = null;
                        tempUpdateItem = getItemForId(updatesList.updates, i);
                        // The lower bound is exclusive and the upper bound inclusive. Example:
                        // from 3 to 5 takes items with version_from 4 or 5 and skips 3.
                        if (tempUpdateItem.version_from > versionFrom && tempUpdateItem.version_from <= versionTo)
                        {
                            foreach (ScenarioObjFrom213 scenario in readNewScenarios(tempUpdateItem.file_name))
                            {
                                list.AddLast(scenario);
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // A missing id or bad item is logged and skipped, and the loop goes on to
                        // the next id.
                        SimpleLogger.Error("Error during prepare update item - " + (tempUpdateItem != null ? tempUpdateItem.ToString() :"null"), exc);
                    }
                }
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error during preparing updates from " + versionFrom + " to " + versionTo, exc);
            }

            return list;
        }

        private static LinkedList<ScenarioObjFrom213> readNewScenarios(string configName)
        {
            try
            {
                // читаем из файла
                TextAsset scenariosTextAsset = UnityEngine.Resources.Load<TextAsset>(PATH_TO_UPDATE_CONFIGS + configName);
                // все в строку
                StringReader textReader = new StringReader(scenariosTextAsset.text);
                // определяем объект для сериализации
                XmlSerializer xmlSerializer = new XmlSerializer(typeof (UpdateConfig));
                // десериализуем
                UpdateConfig deserializeObject = xmlSerializer.Deserialize(textReader) as UpdateConfig;
                // A null deserialization result or null scenarios array throws here and is caught
                // below, giving an empty list.
                return new LinkedList<ScenarioObjFrom213>(deserializeObject.scenarios);
            }
            catch (Exception exc)
            {
                SimpleLogger.Error("Error during read update config " + configName, exc);
                return new LinkedList<ScenarioObjFrom213>();
            }
        }

        private static UpdateItem getItemForId(UpdateItem[] list, int id)
        {
            foreach (UpdateItem updateItem in list)
            {
                if (updateItem.id == id)
                {
                    return updateItem;
                }
            }
            // The caller catches this per id.
            throw new Exception("Not found id in list: " + id);
        }

        private static UpdatesList readUpdateLog(string path)
        {
            // читаем из файла
            TextAsset scenariosTextAsset = UnityEngine.Resources.Load<TextAsset>(path);
            // все в строку
            if (scenariosTextAsset == null)
            {
                // Thrown when the log asset is missing; getListOfNewContent catches it and returns
                // an empty list.
                throw new Exception("Wrong update content path!");
            }
            StringReader textReader = new StringReader(scenariosTextAsset.text);
            // определяем объект для сериализации
            XmlSerializer xmlSerializer = new XmlSerializer(typeof( UpdatesList ), new XmlRootAttribute("root"));
            // десериализуем
            return xmlSerializer.Deserialize(textReader) as UpdatesList;
        }
    }
}
