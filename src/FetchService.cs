/*
 * Keeps one remote text file per subclass up to date. Cached contents are parsed on Awake: the
 * disk copy in persistent data, or else a bundled Resources asset. Start and later events then
 * decide whether to download again, first by comparing a cloud version number from FetchSettings
 * with the one stored in PlayerPrefs, then by a 15-minute age check when no version applies. A
 * download runs as two coroutines that share the didSucceed, didTimeOut and downloadingVersion
 * flags: one waits for the WWW request, and the other sets a time-out that makes a late response
 * be ignored. A response that arrives in time without an error is parsed, written to disk and
 * recorded in PlayerPrefs with its MD5 hash, version and time.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Security.Cryptography;

public abstract class FetchService : MonoBehaviour
{
	/// <summary>
	/// Compared in seconds against Unix times: 15 * 60 = 900.
	/// </summary>
	const float MinTimeBetweenDownloads = 15 * 60 /* 15 minutes */;
	public float timeOut = 15f;  // seconds
	
	public const string VersionsJSONObject = "FileVersions";
	
	private bool didSucceed = true;
	private bool didTimeOut = false;
	/// <summary>
	/// Cloud version of the request in flight. CachedVersionStatus treats a match as Ignored, so a
	/// pending download is not counted as out of date. It is cleared when a response arrives in
	/// time or the time-out fires.
	/// </summary>
	private int? downloadingVersion = null;
	
	// Must override these to implement the specifics of url / file contents
	protected abstract string BaseKeyString();
	protected abstract void Parse(string contents);
	protected abstract string RemoteFile();

	public float CurrentUnixTime()
	{
		return UnixTime (DateTime.UtcNow);
	}

	public float UnixTime(DateTime useTime)
	{
		DateTime baseTime = new DateTime(1970, 1, 1);
		return (float)(useTime - baseTime).TotalSeconds;
	}
	
	/// <summary>
	/// The t query value counts milliseconds, so each request URL differs. DownloadLatest builds
	/// the URL twice, and the logged one can differ in t from the one requested.
	/// </summary>
	protected string GetURL()
	{
		return "https://content.assets.example/" + GameConstants.bucketFolder + "/" + GameConstants.app_platform + "/" + GameConstants.versionNumber + "/" + GameConstants.AB_TAG + "/" + RemoteFile() + "?t=" + (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
	}
	
	protected virtual string ResourcesPath() {
		return null;
	}
	
	protected virtual string LocalCacheFile() {
		return null;
	}

	protected virtual bool DisableDownload()
	{
		return false;
	}
	
	protected virtual bool DisableVersioning()
	{
		return false;
	}

	/// <summary>
	/// The disk cache wins over the bundled asset. If the disk copy's hash does not match the
	/// stored signature, ReadFromDisk returns null and the code falls through to Resources. Returns
	/// null when neither source is configured or found.
	/// </summary>
	protected virtual string ReadCachedContents() {
		if (LocalCacheFile() != null) {
			string contents = ReadFromDisk();
			if (contents != null)
				return contents;
		}
		
		if (ResourcesPath() != null) {
			TextAsset resourceContents = Resources.Load(ResourcesPath(), typeof(TextAsset)) as TextAsset;		
			if (resourceContents != null)
				return resourceContents.text;
		}
		
		return null;
	}

	/**************************************************/
	/* Persistent Cache Stuff							  */
	private string LastSuccessfulDownloadKey()
	{
		return BaseKeyString() + "LastDownload";
	}
	
	private string LastVersionDownloadKey()
	{
		return VersionsJSONObject + BaseKeyString();
	}
	
	//handle md5 stuff
	private string LastVersionSignatureKey()
	{
		return BaseKeyString() + "Signature";
	}
	
	public string trustworthySig(string input)
	{
		// Hex MD5 of the UTF-8 bytes: 16 bytes, two lowercase characters each, 32 characters in
		// all.
		MD5 md5Hasher = new MD5CryptoServiceProvider();
	    byte[] data = md5Hasher.ComputeHash(new UTF8Encoding().GetBytes (input));

	    StringBuilder sBuilder = new StringBuilder();
	 
	    for (int i = 0; i < data.Length; i++)
	    {
	        sBuilder.Append(data[i].ToString("x2").ToLower());
	    }
	 
	    return sBuilder.ToString();
	}


	/**************************************************/
	/* Unity Messages Override                        */
	protected virtual void Awake() {
		// Init the cached contents first, which may get overridden by immediate downloading
		string cachedContents = ReadCachedContents();
		if (cachedContents != null) {
			Parse(cachedContents);
		}
	}

	protected virtual void Start()
	{
		StartDownloadIfNeeded(true);
		NativeEventDispatcher.NewABTag += ABTagUpdated;
		FetchSettings.SettingsChangedEvent += SettingsChanged;
	}
	
	protected virtual void OnDestroy()
	{
		NativeEventDispatcher.NewABTag -= ABTagUpdated;
		FetchSettings.SettingsChangedEvent -= SettingsChanged;
	}
	
	protected virtual void OnApplicationPause(bool paused)
	{		
		if (paused == false)
			StartDownloadIfNeeded(false);
	}

	/**************************************************/
	/* Event Responders                               */
	private void ABTagUpdated()
	{
		// Both flags are false only while a download is in flight, so a tag change does not
		// restart it.
		if (didSucceed || didTimeOut) {
			StartDownloadIfNeeded(true);
		}
	}

	private void SettingsChanged()
	{
		StartDownloadIfNeeded(false);
	}


	/**************************************************/
	/* Download Helper Functions                      */
	private float LastDownloadTime()
	{ 
		return PlayerPrefs.GetFloat(LastSuccessfulDownloadKey(), 0);
	}

	private enum CacheStatus
	{
		Valid,		// Versions match, no need to re-download
		Invalid,	// Versions don't match, need to re-download
		Ignored,	// No version number (old server, or no Remote File Versions), so unknown
	}

	private CacheStatus CachedVersionStatus()
	{
		if (DisableVersioning())
			return CacheStatus.Ignored;

		int cloudVersion = FetchSettings.GetInstance.GetSetting<int>(-1, VersionsJSONObject, BaseKeyString());
		int cachedVersion = PlayerPrefs.GetInt(LastVersionDownloadKey(), -1);
		
		// A missing cloud entry returns the -1 default, so versioning is skipped. Example: cloud 7
		// and stored 6 gives Invalid; if version 7 is already downloading, the result is Ignored
		// instead and the age check decides.
		if (cloudVersion < 0)
			return CacheStatus.Ignored;
		if (downloadingVersion.HasValue && downloadingVersion.Value == cloudVersion)
			return CacheStatus.Ignored;

		return cachedVersion == cloudVersion ? CacheStatus.Valid : CacheStatus.Invalid;
	}

	private void StartDownloadIfNeeded(bool fullBootup)
	{
		if (DisableDownload()) return;
		
		CacheStatus status = CachedVersionStatus();
		bool versionDifferent = false;
		switch(status)
		{
		case CacheStatus.Valid:
			return;
		case CacheStatus.Invalid:
			versionDifferent = true;
			break;
		default:
			// Fallthrough to do normal TTL caching
			break;
		}

		float lastDownloadTime = LastDownloadTime();
		float now = UtilScript.CurrentUnixTime();
		// Example with nothing forcing a download: last download at 1000 and now 1600 gives 600,
		// which is not above 900, so no refresh. Now 2000 gives 1000 and a download. Abs also
		// triggers one when the clock has moved back by more than 900 seconds. A stored time of 0
		// means no download has ever succeeded.
		if (versionDifferent || fullBootup || lastDownloadTime == 0 || Mathf.Abs(now - lastDownloadTime) > MinTimeBetweenDownloads) {
			DownloadLatest();
		} else {
			Debug.Log("Not refreshing: " + name);
		}
	}


	/**************************************************/
	/* HTTP Download Busywork                         */
	private void DownloadLatest() {		
		didTimeOut = false;
		didSucceed = false;
		try {
			// Stops any earlier TimeOut and WaitForRequest, so only one pair of coroutines shares
			// the flags.
			StopAllCoroutines();
			downloadingVersion = FetchSettings.GetInstance.GetSetting<int>(-1, VersionsJSONObject, BaseKeyString());
			Debug.Log("Fetching from: " + GetURL());
			StartCoroutine(TimeOut(timeOut));
			WWW www = new WWW(GetURL());
			StartCoroutine(WaitForRequest(www));
		}
		catch{
		}
	}
		
	IEnumerator TimeOut(float timeout)
	{
	    // Uses real time, so Time.timeScale does not slow the wait. It is checked every half
	    // second, so the flag can be set up to about 0.5 s late.
	    float waitTime = Time.realtimeSinceStartup + timeout;
	    while (Time.realtimeSinceStartup < waitTime)
	    {
	        yield return new WaitForSeconds(0.5f);
	    }
	    if (!didSucceed) {
	    	downloadingVersion = null;
	    	didTimeOut = true;
		}
	}
	
	IEnumerator WaitForRequest(WWW www)
	{
	    yield return www;
	    // A response after the time-out is dropped entirely. One that arrives in time sets
	    // didSucceed even when it carries an error, which lets ABTagUpdated start another
	    // download. Only error-free text is stored.
	    if (!didTimeOut) {
		    downloadingVersion = null;
			
			// download OK
			didSucceed = true;
		    if (www.error == null) {
		        Parse(www.text);
		        // Order matters: the signature is taken from the same text written to disk, so
		        // ReadFromDisk accepts it on the next read. The stored version then makes
		        // CachedVersionStatus return Valid until the cloud number changes.
		        WriteToDisk(www.text);
			   PlayerPrefs.SetString(LastVersionSignatureKey(),trustworthySig(www.text));
		        int cloudVersion = FetchSettings.GetInstance.GetSetting<int>(-1, VersionsJSONObject, BaseKeyString());
		        PlayerPrefs.SetInt(LastVersionDownloadKey(), cloudVersion);
		        PlayerPrefs.SetFloat(LastSuccessfulDownloadKey(), UtilScript.CurrentUnixTime());
		        KeychainPrefs.Save();
		    } else {
		        Debug.LogError(name + ": Error downloading: WWW Error: " + www.error);
		    }
		}
	}
		
	
	/**************************************************/
	/* Write To Local Disk                            */
	private string PersistantFilePath()
	{
		return Application.persistentDataPath + "/" + LocalCacheFile();
	}
	
	private void WriteToDisk(string contents) {
		if (LocalCacheFile() == null)
			return;
		
		string path = PersistantFilePath();
		try {
			StreamWriter outFile = File.CreateText(path);
			outFile.Write(contents);
			outFile.Close();
		} catch {
			UtilScript.Log("Failed to write to path! (" + path + ")");
		}
	}
	
	private string ReadFromDisk() {
		if (LocalCacheFile() == null)
			return null;
		
		string path = PersistantFilePath();
		
		try {
			StreamReader inFile = File.OpenText(path);
			string contents = inFile.ReadToEnd();
			inFile.Close();
			

			//check to make sure file has not been tampered with
			string lastsig = PlayerPrefs.GetString(LastVersionSignatureKey(),string.Empty);

			// The file is used only if its hash equals the signature saved with the last
			// successful download. Otherwise null sends ReadCachedContents on to Resources.
			if(lastsig != trustworthySig(contents)){
				UtilScript.Log("Cached has been tampered with or never properly established! (" + path + ")");
				return null;
			}else{
				return contents;
			}
		} catch {
			UtilScript.Log("Failed to open cached file! (" + path + ")");
		}
		return null;
	}
}
