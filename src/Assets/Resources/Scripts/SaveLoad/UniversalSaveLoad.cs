/*
 * Binary-serializes any object to a named file under Application.persistentDataPath, overwriting
 * the file, and reads it back as T. Errors while saving or reading are logged and rethrown rather
 * than replaced by default data.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Resources.Scripts.Utils;
using UnityEngine;
using LogType = Assets.Resources.Scripts.Utils.LogType;

namespace Assets.Resources.Scripts.SaveLoad {
	public class UniversalSaveLoad {
		public static void save(System.Object objectToSave, string fileName) {
			try {
				BinaryFormatter bf = new BinaryFormatter();
				using (FileStream file = File.Create(Application.persistentDataPath + "/" + fileName)) {
					bf.Serialize(file, objectToSave);
				}
			} catch (Exception e) {
				SimpleLogger.Error("Error during serialize object. " + e);
				throw;
			}
		}

		public static T load<T>(string fileName, Func<T> ifNoFile) {
			string filePath = Application.persistentDataPath + "/" + fileName;
			if (File.Exists(filePath)) {
				try {
					using (FileStream file = File.Open(filePath, FileMode.Open)) {
						try {
							BinaryFormatter bf = new BinaryFormatter();
							return (T)bf.Deserialize(file);
						} catch (Exception ex) {
							SimpleLogger.Error("Error during deserialize AnalyticData: " + ex);
							throw;
						}
					}
				} catch (Exception e) {
					SimpleLogger.Error("Error during load serialized file: " +
					                   Application.persistentDataPath + "/" + fileName + "; Exception: " + e);
					throw;
				}
			} else {
				SimpleLogger.Log(LogType.SAVE_LOAD, "File not found. Invoke func.");
				// Only a missing file falls back to ifNoFile; a file that can't be read throws.
				return ifNoFile();
			}
		}
	}
}
