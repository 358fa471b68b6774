using UnityEngine;

public class RateTool : MonoBehaviour
{
	public string IOSRateURL = "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=APP_ID&onlyLatestVersion=true&pageNumber=0&sortOrdering=1&type=Purple+Software";
	public string IOSRateURL7 = "itms-apps://itunes.apple.com/app/idAPP_ID";
	public string AndtoidRateUrl = "market://details?id=com.bundle.name";

	static RateTool _instance;

	RateTool() {
		_instance = this;
	}

	public static RateTool Instance {
		get { return _instance; }
	}

	public bool WasRateClicked {
		set {
			PlayerPrefsX.SetBool ("WasRateButtonClicked", value);
			PlayerPrefs.Save ();
		}
		get {
			return PlayerPrefsX.GetBool("WasRateButtonClicked", false);
		}
	}

	public static void RateAppPopup()
	{
		#if UNITY_ANDROID
		string title = "Like this game?";
		string msg = "Please rate to support future updates!";

		var popup = AndroidRateUsPopUp.Create (title, msg, Instance.AndtoidRateUrl);
		popup.ActionComplete += OnRatePopUpCloseAndroid;
		#endif
	}

	#if UNITY_ANDROID
	static void OnRatePopUpCloseAndroid(AndroidDialogResult result)
	{
		switch (result) {
		case AndroidDialogResult.RATED:
			Debug.Log ("RATED button pressed");
			break;
		case AndroidDialogResult.REMIND:
			Debug.Log ("REMIND button pressed");
			break;
		case AndroidDialogResult.DECLINED:
			Debug.Log ("DECLINED button pressed");
			break;
		}
		
		AN_PoupsProxy.showMessage ("Result", result.ToString () + " button pressed");
	}
	#endif
	
	public static void RateAppDirect() {
		string url = string.Empty;
		#if UNITY_ANDROID
		url = Instance.AndtoidRateUrl;
		#elif UNITY_IOS
		url = Instance.IOSRateURL7;
		#endif
		if (url == string.Empty)
			return;
		
		Debug.Log("****** REDIRECTING TO RATE URL: " + url );
		Application.OpenURL(url);

		if (Instance) {
			Instance.WasRateClicked = true;
		}
	}
}
