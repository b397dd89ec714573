/*
 * Wraps the Facebook SDK for one scene object, covering SDK start-up, login, linking the profile
 * to the account, and loading profile pictures as sprites. Static flags make FB.Init run once
 * across instances. A login asked for before initialisation finishes is held until SetInit runs.
 * After login, the profile request passes the Facebook id and access token to
 * AccountManager.AddFacebook. Pictures take two steps, a Graph request for the image URL and then
 * a download, and the resulting sprites are cached by id for the life of the process.
 */
using UnityEngine;
using System;
using Facebook.Unity;
using System.Collections.Generic;
using System.Collections;

public class SocialFacebook : MonoBehaviour {
	public delegate void LoadPictureCallback(Sprite sprite);

	public static SocialFacebook Instance { get; protected set; }
	
	protected static bool hasInited = false;
	protected static bool hasSetInit = false;
	protected static bool loginOnSetInit = false;
	private static bool profileRequestRetried = false;

	private static Dictionary<string, Sprite> facebookPictureCache = new Dictionary<string, Sprite> ();

	void Awake() {
		Instance = this;
	}

	public void Start () {
		if (!hasInited) {
			Debug.Log ("FB.Init(SetInit, OnHideUnity)");
			hasInited = true;
			FB.Init (SetInit, OnHideUnity);
		}
	}

	void OnDestroy() {
		if (Instance == this) {
			Instance = null;
		}
	}
	
	/// <summary>
	/// Runs when FB.Init completes. It replays a login that FacebookLogin deferred, skipping the
	/// dialog if a session already exists.
	/// </summary>
	private static void SetInit() {
		Debug.Log ("SetInit");
		hasSetInit = true;
		if (loginOnSetInit) {
			loginOnSetInit = false;
			if (FB.IsLoggedIn) {
				Debug.Log ("Already logged in");
				OnLoggedIn();
			}
			else {
				DoLogin();
			}
		}
	}

	/// <summary>
	/// While the SDK overlay hides the game, the Facebook time-scale group is set to 0, and it is
	/// cleared when the game shows again.
	/// </summary>
	private static void OnHideUnity(bool isGameShown) {
		Debug.Log ("OnHideUnity");
		if (!isGameShown) {
			TimeScaleManager.SetTimeScale(0.0f, TimeScaleGroup.Facebook);
		}
		else {
			TimeScaleManager.ClearTimeScale(TimeScaleGroup.Facebook);
		}
	}

	private static void LoginCallback(ILoginResult result) {
		Debug.Log ("LoginCallback");
		if (FB.IsLoggedIn) {
			OnLoggedIn();
		}
	}

	private static void OnLoggedIn() {
		Debug.Log ("OnLoggedIn Facebook");
		// Resetting the flag gives each login its own single retry of the profile request.
		profileRequestRetried = false;
		FB.API("/me?fields=id,first_name,friends.limit(10).fields(first_name,id)", Facebook.Unity.HttpMethod.GET, APICallback);
	}

	private static void APICallback(IGraphResult result) {
		Debug.Log ("APICallback");
		if (result.Error != null) {
			Debug.LogError(result.Error);
			// On the first error the same request is sent once more.
			if (!profileRequestRetried) {
				profileRequestRetried = true;
				FB.API("/me?fields=id,first_name,friends.limit(10).fields(first_name,id)", Facebook.Unity.HttpMethod.GET, APICallback);
			}
			return;
		}

		Debug.Log(result.RawResult);
		JSONObject jsonObj = new JSONObject(result.RawResult, false);
		JSONObject fb_id = jsonObj.GetField("id");
		Debug.Log("fb_id: " + fb_id.str);
		JSONObject fb_first = jsonObj.GetField("first_name");
		Debug.Log("fb_first: " + fb_first.str);

		var accessToken = AccessToken.CurrentAccessToken.TokenString;

		AccountManager.Instance.AddFacebook(JsonUtils.ConvertToString(fb_id), accessToken);
	}

	protected static void DoLogin() {
		List<string> permissions = new List<string>();
		permissions.Add("email");
		permissions.Add("public_profile");
		permissions.Add("user_friends");
		FB.LogInWithReadPermissions(permissions, LoginCallback);
	}

	/// <summary>
	/// A cached sprite is returned to the callback synchronously, and no request is made.
	/// </summary>
	public void GetPictureById(string facebookID, SocialFacebook.LoadPictureCallback callback, int? width = null, int? height = null, string type = null) {
		Sprite outSprite;
		if (facebookPictureCache.TryGetValue(facebookID, out outSprite)) {
			callback(outSprite);
			return;
		}

		LoadPictureAPI(facebookID, SocialFacebook.GetPictureURL(facebookID, width, height, type), callback);
	}

	public static string GetPictureURL(string facebookID, int? width = null, int? height = null, string type = null) {
		string options = width == null ? string.Empty : "&width=" + width.ToString();
		options += height == null ? string.Empty : "&height=" + height.ToString();
		options += type == null ? string.Empty : "&type=" + type;
		// redirect=false makes the Graph API return JSON holding the image URL, which
		// DeserializePictureURLObject reads, instead of the image itself.
		options += "&redirect=false";
		return "/" + facebookID + "/picture?g" + options;
	}

	public static string DeserializePictureURLString(string response) {
		return SocialFacebook.DeserializePictureURLObject(new JSONObject(response, false));
	}

	/// <summary>
	/// Returns null when there is no "data" field and an empty string when "data" has no "url".
	/// Escaped slashes are turned back into plain ones.
	/// </summary>
	public static string DeserializePictureURLObject(JSONObject pictureObj) {
		JSONObject fieldObj = pictureObj.GetField("data");
		if (fieldObj != null) {
			return JsonUtils.GetFieldStringFromJSON(fieldObj, "url", string.Empty).Replace("\\/", "/");
		}
		
		return null;
	}

	private IEnumerator LoadPictureEnumerator(string facebookID, string url, SocialFacebook.LoadPictureCallback callback) {
		Debug.Log("LoadPictureEnumerator: " + url);
		WWW www = new WWW(url);
		yield return www;
		if (www.texture != null) {
			// The sprite covers the whole texture with a centred pivot and is cached before the
			// callback runs, so later requests for this id skip both network steps.
			facebookPictureCache[facebookID] = Sprite.Create(www.texture, new Rect(0, 0, www.texture.width, www.texture.height), new Vector2(0.5f, 0.5f));
			callback(facebookPictureCache[facebookID]);
			yield break;
		}
		callback(null);
	}

	/// <summary>
	/// An error on the URL request is only logged; the download and the callback run only after a
	/// successful response.
	/// </summary>
	private void LoadPictureAPI(string facebookID, string url, SocialFacebook.LoadPictureCallback callback) {
		FB.API(url, Facebook.Unity.HttpMethod.GET, result => {
			if (result.Error != null) {
				Debug.LogError(result.Error);
				return;
			}

			string pictureURL = DeserializePictureURLString(result.RawResult);
			StartCoroutine(LoadPictureEnumerator(facebookID, pictureURL, callback));
		});
	}

	public void FacebookLogin() {
		if (hasSetInit) {
			if (FB.IsLoggedIn) {
				Debug.Log ("Already logged in");
				OnLoggedIn();
			}
			else {
				DoLogin();
			}
		}
		else {
			loginOnSetInit = true;
		}
	}
}
