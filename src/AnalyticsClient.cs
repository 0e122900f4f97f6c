/*
 * Collects analytics events, keeps them in a binary file under the persistent data path and
 * uploads them to the server in JSON batches. sendEvent adds an event to the static
 * data.unsendedEventList once prefs are loaded. Focus loss, pause, quit or a forced send then call
 * checkRegisterAndSendUnsendedEventsAndSaveIfFail, which registers the user first when the prefs
 * flag says the user is not registered. sendMultipleEvents moves pending events into queuedEvents
 * and saves before posting, so events that got no answer survive a crash and are sent again after
 * load. Awake must run before the static helpers that go through instance, and Start must run
 * before events are queued, since Start creates data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Assets.Resources.Scripts.Controls;
using Assets.Resources.Scripts.SaveLoad;
using Assets.Resources.Scripts.Utils;
using JetBrains.Annotations;
using Resources.Scripts.Server;
using UnityEngine;
using UnityEngine.Networking;
using LogType = Assets.Resources.Scripts.Utils.LogType;

public class AnalyticsClient : MonoBehaviour {
	/// <summary>
	/// Name of the save file, joined to Application.persistentDataPath by both save and load.
	/// </summary>
	public static string FILE_NAME = "SUSPENDED_EVENTS.dat";

	public static readonly string EVENT_URL = ServerSettings.SERVER_URL + "/api/v1/event/";
	public static readonly string REGISTER_URL = ServerSettings.SERVER_URL + "/api/v1/register/";
	public static readonly string USER_ID_URL = ServerSettings.SERVER_URL + "/api/v1/id/";

	private bool loaded;
	/// <summary>
	/// Static guard so that only one registration coroutine runs at a time; registerUserAndThen
	/// sets it and callRegister clears it when it ends, on success or failure.
	/// </summary>
	private static bool tryingRegister;

	[Serializable]
	public class AnalyticData {
		/// <summary>
		/// Events waiting to be sent, in the order they were added.
		/// </summary>
		public List<Event> unsendedEventList;
		/// <summary>
		/// Events whose batch request has started but not finished; it can be null after
		/// deserialization, so read it through getQueuedEvents.
		/// </summary>
		public List<Event> queuedEvents;
		/// <summary>
		/// Registration is read from the USER_REGISTRATED pref, not from this field; load only sets
		/// it to false when it creates new data.
		/// </summary>
		public bool isUserRegistered;

		[UsedImplicitly]
		public AnalyticData(){
		}

		public List<Event> getQueuedEvents() {
			if (queuedEvents == null) {
				queuedEvents = new List<Event>();
			}
			return queuedEvents;
		}
	}

	[Serializable]
	public class Event {
		public string eventName;
		/// <summary>
		/// Must be a writable dictionary, because prepareEventParameters adds four keys to it; only
		/// these parameters go into the JSON sent to the server.
		/// </summary>
		public IDictionary<string, string> parameters;
		/// <summary>
		/// User GUID from prefs, used as the URL path segment that events are grouped under; it is
		/// not the per-event event_guid parameter.
		/// </summary>
		public string guid;

		[UsedImplicitly]
		public Event() {
		}
		
		public override string ToString() {
			return
				string.Format("[Event: uuid={0}, eventName={1}, parameters={2}]",
					guid,
					eventName,
					parameters);
		}
	}

	private static AnalyticData data;
	
	public static AnalyticsClient instance;

	private void Awake() {
		instance = this;
	}

	[UsedImplicitly]
	private void Start() {
		SimpleLogger.Log(LogType.EVENTS, "AnalyticsClient start");
		tryingRegister = false;
		data = load();
		printEvents("Load:");
		// Lets OnApplicationFocus flush only after data exists.
		loaded = true;
	}

	private void registerUserAndThen(Action registerCallback) {
		tryingRegister = true;
		StartCoroutine(callRegister(registerCallback));
	}

	private IEnumerator callRegister(Action registerCallback) {
		string uuid = PrefsControl.getPlayerPrefString(PrefsEnum.USER_GUID);
		string appVersion = Application.version;
		var url = REGISTER_URL + uuid + "?app_version=" + appVersion;
		SimpleLogger.Log(LogType.EVENTS, "Register uuid: " + uuid);
		UnityWebRequest www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError) {
			// Keeps the pending events on disk; the callback is not run, so they stay unsent until
			// the next trigger.
			save();
			var erroMessage = string.Empty;
			if (www.error != null) {
				erroMessage = www.error;
			}
			SimpleLogger.Log(LogType.EVENTS, string.Format("Error. Register response: status = {0}, message = {1}, www.error = {2}",
				www.responseCode, www.downloadHandler.text, erroMessage));
		} else {
			// checkRegisterAndSendUnsendedEventsAndSaveIfFail reads this pref to skip registration
			// next time.
			PrefsControl.savePlayerPref(PrefsEnum.USER_REGISTRATED, true);
			string userIdReceived = www.downloadHandler.text;
			SimpleLogger.Log(LogType.EVENTS, string.Format("Success. Register response: status = {0}, message = {1}",
				www.responseCode, userIdReceived));
			// The response body is taken as the user id.
			GameControl.loadUserId(userIdReceived);
			registerCallback.Invoke();
		}
		www.Dispose();
		tryingRegister = false;
	}

	/// <summary>
	/// A null or empty id makes the client ask the server for one; this goes through instance, so
	/// Awake must have run.
	/// </summary>
	public static void loadUserId(string userId) {
		if (string.IsNullOrEmpty(userId)) {
			instance.loadUserIdInCoroutine();
		} else {
			GameControl.loadUserId(userId);
		}
	}

	private void loadUserIdInCoroutine() {
		StartCoroutine(requestUserId());
	}

	private IEnumerator requestUserId() {
		string uuid = PrefsControl.getPlayerPrefString(PrefsEnum.USER_GUID);
		var url = USER_ID_URL + uuid;
		SimpleLogger.Log(LogType.EVENTS, "Receiving user id for uuid: " + uuid);
		UnityWebRequest www = UnityWebRequest.Get(url);
		yield return www.SendWebRequest();
		if (www.isNetworkError || www.isHttpError) {
			var erroMessage = string.Empty;
			if (www.error != null) {
				erroMessage = www.error;
			}
			SimpleLogger.Log(LogType.EVENTS, string.Format("Error during receiving user id. Response: status = {0}, message = {1}, www.error = {2}",
				www.responseCode, www.downloadHandler.text, erroMessage));
			// Failure still calls GameControl.loadUserId, with an empty string.
			GameControl.loadUserId(string.Empty);
		} else {
			string userIdReceived = www.downloadHandler.text;
			SimpleLogger.Log(LogType.EVENTS, string.Format("Success. user id response: status = {0}, message = {1}",
				www.responseCode, userIdReceived));
			GameControl.loadUserId(userIdReceived);
		}
		www.Dispose();
	}

	/// <summary>
	/// Before prefs are loaded, the event is not queued or saved; it is posted at once under a
	/// placeholder guid.
	/// </summary>
	public static void sendEvent(EventEnum passedEventEnum, IDictionary<string, string> parameters, bool forceSending = false) {
		if (SaveLoader.prefsLoaded) {
			sendNormalWay(passedEventEnum, parameters, forceSending);
		} else {
			sendNow(passedEventEnum, parameters);
		}
	}

	private static void sendNormalWay(EventEnum passedEventEnum, IDictionary<string, string> parameters, bool forceSending) {
		try {
			Event ev = new Event();
			ev.eventName = passedEventEnum.ToString();
			ev.parameters = parameters;
			ev.guid = PrefsControl.getPlayerPrefString(PrefsEnum.USER_GUID);
			prepareEventParameters(ev);
			// The event is only queued here; nothing is sent until forceSending or a focus, pause
			// or quit trigger starts a flush.
			data.unsendedEventList.Add(ev);
			if (forceSending) {
				instance.checkRegisterAndSendUnsendedEventsAndSaveIfFail();
			}
		} catch (Exception e) {
			SimpleLogger.Log(LogType.ERRORS, "Error during sending event." + e);
		}
	}

	private static void sendNow(EventEnum passedEventEnum, IDictionary<string, string> parameters){
		try {
			Event ev = new Event();
			ev.eventName = passedEventEnum.ToString();
			ev.parameters = parameters;
			ev.guid = "_data_not_loaded_";
			prepareEventParameters(ev);
			// MoveNext runs the iterator up to its first yield, which builds and starts the web
			// request.
			sendEventNow(ev).MoveNext();
		} catch (Exception e) {
			SimpleLogger.Log(LogType.ERRORS, "Error during sending event." + e);
		}
	}

	private static IEnumerator sendEventNow(Event eventToSend) {
		string url = EVENT_URL + eventToSend.guid + "/batch";
		string jsonString = convertEventsToJson(eventToSend);
		UnityWebRequest www = UnityWebRequest.Post(url, jsonString);
		yield return www.SendWebRequest();
		if (!www.isNetworkError) {
			if (www.responseCode == ServerSettings.HTTP_OK) {
				SimpleLogger.Log(LogType.EVENTS,
					string.Format("Events uploaded ({0}), upload response: status = {1}, message = {2}",
						1, www.responseCode, www.downloadHandler.text));
			} else {
				SimpleLogger.Log(LogType.EVENTS,
					string.Format("Events are NOT uploaded, server response: status = {0}, message = {1}",
						www.responseCode, www.downloadHandler.text));
			}
		} else {
			SimpleLogger.Log(LogType.EVENTS, www.error + ". Save event for further try");
		}
	}

	private static void prepareEventParameters(Event ev) {
		// event_name carries the event's name to the server, because only the parameters go into
		// the JSON. cdate is UTC milliseconds since the Unix epoch in invariant culture; for
		// example, 1.5 seconds after the epoch gives "1500".
		ev.parameters["event_name"] = ev.eventName;
		ev.parameters["cdate"] = (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds.ToString(CultureInfo.InvariantCulture);
		// A new GUID for each event, separate from ev.guid, which all events of one user share.
		ev.parameters["event_guid"] = System.Guid.NewGuid().ToString();
		ev.parameters["app_version"] = Application.version;
	}

	public void checkRegisterAndSendUnsendedEventsAndSaveIfFail() {
		if (!PrefsControl.getPlayerPrefBool(PrefsEnum.USER_REGISTRATED)) {
			// While a registration is in flight the call does nothing, and the events stay in
			// unsendedEventList for the next trigger.
			if (!tryingRegister) {
				registerUserAndThen(sendUnsendedEvents);
			}
		} else {
			sendUnsendedEvents();
		}
	}

	private void sendUnsendedEvents() {
		StartCoroutine(sendMultipleEvents());
	}

	/// <summary>
	/// Builds the body by hand, and each event adds only its parameters object, with ", " between
	/// objects. Two events with {k: v} give { "events":[{"k":"v"}, {"k":"v"}]}, and an empty list
	/// gives { "events":[]}.
	/// </summary>
	private static string convertEventsToJson(List<Event> events) {
		string jsonRequest = "{ \"events\":[";

		for (int i = 0; i < events.Count; i++) {
			jsonRequest += convertDictToJson(events[i].parameters);
			if (i + 1 != events.Count) {
				jsonRequest += ", ";
			}
		}
		jsonRequest += "]}";
		return jsonRequest;
	}

	private static string convertEventsToJson(Event eventObj){
		return convertEventsToJson(new List<Event> { eventObj });
	}

	private static string convertDictToJson(IDictionary<string, string> dictionary) {
		List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
		foreach (var pair in dictionary) {
			list.Add(pair);
		}
		var parametersJson = "{";
		for (int i = 0; i < list.Count; i++) {
			// Backslash is escaped first so that the escapes added after it are not doubled. A
			// null value concatenates as an empty string.
			parametersJson += "\"" + list[i].Key + "\":\"" + list[i].Value?.Replace("\\", "\\\\").Replace("\"", "\\\"")
				.Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
			if (i + 1 != dictionary.Count) {
				parametersJson += ", ";
			}
		}
		parametersJson += "}";
		return parametersJson;
	}

	private IEnumerator sendMultipleEvents() {
		// Works on a copy, so events that sendEvent adds while a request is pending go into the
		// emptied unsendedEventList and are not sent twice.
		var events = new List<Event>(data.unsendedEventList);
		// Until the server answers, the events are kept on file as queued.
		data.getQueuedEvents().AddRange(events);
		data.unsendedEventList.Clear();
		if (events.Count > 0) {
			save();
			// Sends one POST per distinct user GUID. Events with guids A, A, B make two requests:
			// two events to A's URL and one to B's.
			var listOfUuids = events.Select(eventObj => eventObj.guid).Distinct().ToList();
			foreach (string uuid in listOfUuids) {
				var eventsToSend = events.Where(eventObj => eventObj.guid == uuid).ToList();
				string url = EVENT_URL + uuid + "/batch";
				string jsonString = convertEventsToJson(eventsToSend);
				UnityWebRequest www = UnityWebRequest.Post(url, jsonString);
				yield return www.SendWebRequest();
				if (!www.isNetworkError) {
					if (www.responseCode == ServerSettings.HTTP_OK) {
						SimpleLogger.Log(LogType.EVENTS,
							string.Format("Events uploaded ({0}), upload response: status = {1}, message = {2}",
								eventsToSend.Count, www.responseCode, www.downloadHandler.text));
						events = events.Except(eventsToSend).ToList();
					} else {
						// A failed batch goes back to unsendedEventList. A non-200 answer also
						// records, through sendEvent, a wrong_resp_code event that carries the
						// status code.
						data.unsendedEventList.AddRange(eventsToSend);
						sendEvent(EventEnum.wrong_resp_code, new Dictionary<string, string> { { "code", www.responseCode.ToString() } });
						SimpleLogger.Log(LogType.EVENTS,
							string.Format("Events are NOT uploaded, server response: status = {0}, message = {1}",
								www.responseCode, www.downloadHandler.text));
					}
				} else {
					data.unsendedEventList.AddRange(eventsToSend);
					SimpleLogger.Log(LogType.EVENTS, www.error + ". Save event for further try");
				}
				// Whatever the outcome, the batch leaves queuedEvents, because it was either sent
				// or put back in unsendedEventList. RemoveAll compares by reference, since Event
				// does not override Equals.
				data.getQueuedEvents().RemoveAll(eventsToSend.Contains);
				www.Dispose();
			}
		}
		// Runs even when nothing was pending, and writes the lists as they stand after every batch
		// has been handled.
		save();
	}

	public void printEvents(string topic) {
		string logString = topic + "\n";
		if (data.unsendedEventList.Count == 0 && data.getQueuedEvents().Count == 0) {
			logString += " empty";
		} else {
			foreach (Event ev in data.unsendedEventList) {
				logString += ev.eventName + "; ";
			}
			foreach (Event ev in data.getQueuedEvents()) {
				logString += ev.eventName + "; ";
			}
		}
		SimpleLogger.Log(LogType.EVENTS, logString);
	}

	/// <summary>
	/// Overwrites the whole file with data; errors are logged and rethrown to the caller.
	/// </summary>
	private void save() {
		FileStream file = null;
		try {
			printEvents("Save:");
			BinaryFormatter bf = new BinaryFormatter();
			file = File.Create(Application.persistentDataPath + "/" + FILE_NAME);
			bf.Serialize(file, data);
		} catch (Exception e) {
			SimpleLogger.Error("Error during serialize events list. " + e);
			throw;
		} finally {
			if (file != null) {
				file.Close();
			}
		}
	}

	private AnalyticData load() {
		string filePath = Application.persistentDataPath + "/" + FILE_NAME;
		AnalyticData dataTmp;
		if (File.Exists(filePath)) {
			try {
				using (FileStream file = File.Open(filePath, FileMode.Open)) {
					try {
						BinaryFormatter bf = new BinaryFormatter();
						dataTmp = (AnalyticData)bf.Deserialize(file);
						if (dataTmp.unsendedEventList != null) {
							// Events still queued when the app ended got no answer: they are sent again.
							dataTmp.unsendedEventList.AddRange(dataTmp.getQueuedEvents());
							dataTmp.getQueuedEvents().Clear();
							// Events with no guid get the device identifier, so they can still be
							// grouped under a batch URL.
							dataTmp.unsendedEventList.ForEach(delegate (Event ev) {
								if (ev.guid == null) {
									ev.guid = SystemInfo.deviceUniqueIdentifier;
								}
							});
						}
					} catch (Exception ex) {
						SimpleLogger.Error("Error during deserialize AnalyticData: " + ex);
						throw;
					}
				}
			} catch (Exception e) {
				// Any failure to open or read the file gives new data with an empty
				// unsendedEventList; queuedEvents stays null until getQueuedEvents creates it.
				SimpleLogger.Error("Error during load serialized file: " + Application.persistentDataPath + "/" + FILE_NAME + "; Exception: " + e);
				dataTmp = new AnalyticData();
				dataTmp.unsendedEventList = new List<Event>();
			}
		} else {
			dataTmp = new AnalyticData();
			dataTmp.unsendedEventList = new List<Event>();
			dataTmp.queuedEvents = new List<Event>();
			dataTmp.isUserRegistered = false;
		}
		return dataTmp;
	}

	/// <summary>
	/// Flushes when the app loses focus, but only after Start has loaded the data and prefs are
	/// loaded.
	/// </summary>
	private void OnApplicationFocus(bool hasFocus) {
		if (loaded && SaveLoader.prefsLoaded && !hasFocus) {
			SimpleLogger.Log(LogType.EVENTS, "Send events on focus lost");
			checkRegisterAndSendUnsendedEventsAndSaveIfFail();
		}
	}

	private void OnApplicationQuit() {
		if (SaveLoader.prefsLoaded) {
			SimpleLogger.Log(LogType.EVENTS, "Send events on app quit");
			checkRegisterAndSendUnsendedEventsAndSaveIfFail();
		}
	}

	/// <summary>
	/// Flushes only when the app pauses, not when it resumes.
	/// </summary>
	private void OnApplicationPause(bool isPaused) {
		if (SaveLoader.prefsLoaded && isPaused) {
			checkRegisterAndSendUnsendedEventsAndSaveIfFail();
		}
	}
}
