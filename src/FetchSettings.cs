/*
 * Keeps one persistent settings object that gives the base fetch service its key and file names,
 * turns fetched text into a JSON dictionary and raises SettingsChangedEvent after each parse.
 * Callers read values through GetSetting, passing a default and a key path that walks nested JSON
 * objects. GetDictionarySetting and GetListSetting build on it for flat collections. A missing
 * key, a wrong type or a failed numeric conversion gives back the caller's default.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class FetchSettings : FetchService {

	public delegate void SettingsChangedDelegate();
	/// <summary>
	/// Starting with an empty delegate lets Parse invoke the event even when nothing has
	/// subscribed.
	/// </summary>
	public static SettingsChangedDelegate SettingsChangedEvent = delegate {};

	/// <summary>
	/// Stays null until the first parse, or when the text is not a JSON object, because the "as"
	/// cast then yields null; every getter then returns its default.
	/// </summary>
	Dictionary<string, object> downloadedJson;

	// we ONLY want one of these things existing
	private static FetchSettings myInstance;

	// Inherited
	protected override string BaseKeyString() {
		return "FetchSettings";
	}

	// Inherited
	protected override string RemoteFile() {
		return "settings.txt";
	}

	// Inherited
	protected override string ResourcesPath() {
		return "settings";
	}

	protected override string LocalCacheFile() {
		return "settings.txt";
	}

	// Don't allow access during the constructors - the settings won't be loadedyet
	public static FetchSettings GetInstance {
		get { return myInstance; }
	}

	protected override void Awake() {
		
		// Singleton
		if (myInstance != null) {
			Destroy(gameObject);
			return;
		}
		myInstance = this;
		DontDestroyOnLoad(this.gameObject);
		
		base.Awake();

	}

	// Inherited
	protected override void Parse(string contents)
	{
		downloadedJson = Json.Deserialize(contents) as Dictionary<string, object>;
		SettingsChangedEvent();
	}

	public T GetSetting<T>(T defaultValue, params string[] keyPath)
	{
		if (downloadedJson == null || keyPath == null || keyPath.Length == 0) {
			return defaultValue;
		}

		// Numbers stored as long or double can still serve a numeric T, for example a stored 5
		// read as int, through NumberConverter; a null conversion falls through to the default.
		bool canBeNumeric = NumberConverter.IsNumeric(typeof(T));
		var currentNode = downloadedJson;
		for (int i = 0; i < keyPath.Length; i++) {
			object currentValue;
			if (!currentNode.TryGetValue(keyPath[i], out currentValue)) {
				return defaultValue;
			}
			// Only the final key's value is type-checked; every earlier value must be a nested
			// object.
			if (i == keyPath.Length - 1) { // Last element, check type
				if (currentValue is T) {
					return (T)currentValue;
				}
				if (canBeNumeric && (currentValue is long || currentValue is double)) {
					var convertedValue = NumberConverter.Convert(currentValue, typeof(T));
					if (convertedValue != null) {
						return (T)convertedValue;
					}
				}
			} else { // Is not last element, check it's a node
				if (currentValue is Dictionary<string, object>) {
					currentNode = (Dictionary<string, object>)currentValue;
				} else {
					return defaultValue;
				}
			}
		}

		return defaultValue;
	}

	// Helper method.
	// Assumes that T is a primitive.
	public Dictionary<string, T> GetDictionarySetting<T>(Dictionary<string, T> defaultValue, params string[] keyPath) {
		// Each entry must match T or convert to it, otherwise the whole default is returned rather
		// than a partial dictionary.
		var dict = GetSetting<Dictionary<string, object>>(null, keyPath);
		if (dict == null) {
			return defaultValue;
		}
		bool canBeNumeric = NumberConverter.IsNumeric(typeof(T));
		var ret = new Dictionary<string, T>(dict.Count);
		foreach (var pair in dict) {
			var currentValue = pair.Value;
			object convertedValue = null;
			if (currentValue is T) {
				convertedValue = currentValue;
			} else if (canBeNumeric && (currentValue is long || currentValue is double)) {
				convertedValue = NumberConverter.Convert(currentValue, typeof(T));
			}
			if (convertedValue != null) {
				ret.Add(pair.Key, (T)convertedValue);
			} else {
				return defaultValue;
			}
		}
		return ret;
	}

	// Helper method.
	// Assumes that T is primitive
	public List<T> GetListSetting<T>(List<T> defaultValue, params string[] keyPath) {
		// As with dictionaries, one unusable element makes the whole default come back.
		var list = GetSetting<List<object>>(null, keyPath);
		if (list == null) {
			return defaultValue;
		}
		bool canBeNumeric = NumberConverter.IsNumeric(typeof(T));
		var ret = new List<T>(list.Count);
		foreach (object currentValue in list) {
			object convertedValue = null;
			if (currentValue is T) {
				convertedValue = currentValue;
			} else if (canBeNumeric && (currentValue is long || currentValue is double)) {
				convertedValue = NumberConverter.Convert(currentValue, typeof(T));
			}
			if (convertedValue != null) {
				ret.Add((T)convertedValue);
			} else {
				return defaultValue;
			}
		}
		return ret;
	}

}
