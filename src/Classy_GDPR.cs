/*
 * Drives a multi-step ad-personalisation consent dialogue and records the player's answer. A
 * caller opens it with PrepareConsentDialogue, which stores the ad request that triggered it (or
 * -1 when opened from settings) and shows the prep panel. LoadNextPanel then swaps the home screen
 * for the main consent panel. The answer handlers write the choice to PlayerPrefs, initialise the
 * ad SDK and send a consent analytics event. onCloseClick restores the home screen, reports
 * whether the privacy policy was opened and resumes the caller's flow from the stored ad type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class Classy_GDPR : MonoBehaviour
{
	/// <summary>
	/// Set in Awake to the most recently awakened component, so other scripts reach the dialogue
	/// through this field.
	/// </summary>
	internal static Classy_GDPR instance;

	public string strGameName;
	public GameObject PrepPanel;
	public GameObject mainPanel;
	public GameObject yesPanel;
	public GameObject noPanel;
	public GameObject LoadingAppodeal;
	public Text mainText;
	string mainString = " PERSONALIZES YOUR ADVERTISING EXPERIENCE USING APPODEAL. APPODEAL AND ITS PARTNERS MAY COLLECT AND PROCESS PERSONAL DATA SUCH AS DEVICE IDENTIFIERS, LOCATION DATA, AND OTHER DEMOGRAPHIC AND INTEREST DATA TO PROVIDE AN ADVERTISING EXPERIENCE TAILORED TO YOU. BY CONSENTING TO THIS IMPROVED AD EXPERIENCE, YOU'LL SEE ADS THAT APPODEAL AND ITS PARTNERS BELIEVE ARE MORE RELEVANT TO YOU.";

	/// <summary>
	/// Tells onCloseClick which flow to resume: -1 reopens the settings menu, 0 a rewarded video, 1
	/// and 2 an interstitial.
	/// </summary>
	internal int iCallerAdType;
	internal string strCallerAdPlacement;
	/// <summary>
	/// Raised when the privacy policy is opened, then reported and reset in onCloseClick, so each
	/// dialogue session reports on its own.
	/// </summary>
	bool bViewedPL;

	/// <summary>
	/// Shared by every analytics send: each handler adds its key, sends, then clears, because Add
	/// throws on a key left over from an earlier send.
	/// </summary>
	[Header("Analytics")]
	Dictionary<string, object> analyticsEventParams = new Dictionary<string, object>();

	private void Awake()
	{
		instance = this;
	}

	void Start ()
	{
		mainText.text = strGameName + mainString;
	}

	internal void PrepareConsentDialogue(int iAdType, string strCallback)
	{
		// In this class the placement name is read only by the debug log in onCloseClick.
		iCallerAdType = iAdType;
		strCallerAdPlacement = strCallback;

		// Hides the settings menu's first child while the black background and prep panel cover
		// the screen.
		SettingsMenu.instance.transform.GetChild(0).gameObject.SetActive(false);
		UIManager.instance.gameobjBlackBackground.SetActive(true);
		PrepPanel.SetActive(true);
	}

	public void LoadNextPanel()
	{
		// Hides the home screen's parent and shows the consent panels' parent, with only the main
		// panel visible among the three answer panels.
		UIManager.instance.gameobjHomeScreen.transform.parent.gameObject.SetActive(false);
		mainPanel.transform.parent.gameObject.SetActive(true);
		mainPanel.SetActive(true);
		yesPanel.SetActive(false);
		noPanel.SetActive(false);
	}

	/// <summary>
	/// Settings-menu overload: the -1 makes onCloseClick reopen the settings menu instead of
	/// showing an ad; the placement from any earlier call is left unchanged.
	/// </summary>
	public void PrepareConsentDialogue()
	{
		iCallerAdType = -1;

		SettingsMenu.instance.transform.GetChild(0).gameObject.SetActive(false);
		UIManager.instance.gameobjBlackBackground.SetActive(true);
		PrepPanel.SetActive(true);
	}

	public void onYesClick()
	{
		// Every answer path sets result_gdpr to 1, while result_gdpr_sdk carries the choice: 1
		// here, 0 in both refusal handlers; the SDK is initialised only after both are written.
		PlayerPrefs.SetInt("result_gdpr", 1);
		PlayerPrefs.SetInt("result_gdpr_sdk", 1);
		AdManager.instance.InitializeAppodeal();
		mainPanel.gameObject.SetActive(false);
		yesPanel.gameObject.SetActive(true);

		analyticsEventParams.Add("ConsentGiven", "Yes");
		AnalyticsResult analyticsResult = AnalyticsEvent.Custom("GDPR_ConsentGiven", analyticsEventParams);
		if (GameOverseer.bIsDebugging)
		{
			if (analyticsResult == AnalyticsResult.Ok)
				Debug.Log("ANALYTICS :: Successfully sent \"GDPR_ConsentGiven\" event");
			else
				Debug.Log("ANALYTICS :: Failed to send \"GDPR_ConsentGiven\" event");
		}
		// Clearing stops the ConsentGiven key from colliding with the next Add.
		analyticsEventParams.Clear();
	}

	public void onNoClick()
	{
		PlayerPrefs.SetInt("result_gdpr", 1);
		PlayerPrefs.SetInt("result_gdpr_sdk", 0);
		AdManager.instance.InitializeAppodeal();
		mainPanel.gameObject.SetActive(false);
		noPanel.gameObject.SetActive(true);

		analyticsEventParams.Add("ConsentGiven", "No");
		AnalyticsResult analyticsResult = AnalyticsEvent.Custom("GDPR_ConsentGiven", analyticsEventParams);
		if (GameOverseer.bIsDebugging)
		{
			if (analyticsResult == AnalyticsResult.Ok)
				Debug.Log("ANALYTICS :: Successfully sent \"GDPR_ConsentGiven\" event");
			else
				Debug.Log("ANALYTICS :: Failed to send \"GDPR_ConsentGiven\" event");
		}
		analyticsEventParams.Clear();
	}

	/// <summary>
	/// Refusal taken straight from the prep panel: stores the same values as onNoClick, but
	/// performs LoadNextPanel's screen swap itself and goes directly to the no panel without
	/// showing the main panel.
	/// </summary>
	public void OnEarlyNoClick()
	{
		PlayerPrefs.SetInt("result_gdpr", 1);
		PlayerPrefs.SetInt("result_gdpr_sdk", 0);
		AdManager.instance.InitializeAppodeal();
		UIManager.instance.gameobjHomeScreen.transform.parent.gameObject.SetActive(false);
		mainPanel.transform.parent.gameObject.SetActive(true);
		mainPanel.SetActive(false);
		yesPanel.SetActive(false);
		noPanel.SetActive(true);

		analyticsEventParams.Add("ConsentGiven", "No");
		AnalyticsResult analyticsResult = AnalyticsEvent.Custom("GDPR_ConsentGiven", analyticsEventParams);
		if (GameOverseer.bIsDebugging)
		{
			if (analyticsResult == AnalyticsResult.Ok)
				Debug.Log("ANALYTICS :: Successfully sent \"GDPR_ConsentGiven\" event");
			else
				Debug.Log("ANALYTICS :: Failed to send \"GDPR_ConsentGiven\" event");
		}
		analyticsEventParams.Clear();
	}
	public void onPLClick()
	{
		Application.OpenURL("https://studio.example/app-privacy-policy/");
		// Only records the visit; the flag is reported and reset when the dialogue closes.
		bViewedPL = true;
	}

	public void onCloseClick()
	{
		UIManager.instance.gameobjHomeScreen.transform.parent.gameObject.SetActive(true);
		mainPanel.transform.parent.gameObject.SetActive(false);
		// Resets the panels so the main panel appears first the next time the dialogue opens.
		mainPanel.SetActive(true);
		noPanel.SetActive(false);
		yesPanel.SetActive(false);

		// Sent as a boxed bool under the GDPR_PrivacyPolicy event.
		analyticsEventParams.Add("GDPR_PLViewed", bViewedPL);
		AnalyticsResult analyticsResult = AnalyticsEvent.Custom("GDPR_PrivacyPolicy", analyticsEventParams);
		if (GameOverseer.bIsDebugging)
		{
			if (analyticsResult == AnalyticsResult.Ok)
				Debug.Log("ANALYTICS :: Successfully sent \"GDPR_PrivacyPolicy\" event");
			else
				Debug.Log("ANALYTICS :: Failed to send \"GDPR_PrivacyPolicy\" event");
		}
		analyticsEventParams.Clear();
		bViewedPL = false;

		if (Debug.isDebugBuild)
			Debug.Log("Returning with Caller Ad Type :: " + iCallerAdType + ", and Placement Name :: " + strCallerAdPlacement);
		// Any ad type other than -1, 0, 1 or 2 just leaves the player on the restored home screen;
		// 0, 1 and 2 show the loading overlay before requesting the ad.
		if (iCallerAdType == -1)
			SettingsMenu.instance.transform.GetChild(0).gameObject.SetActive(true);
		else if (iCallerAdType == 0)
		{
			UIManager.instance.gameobjBlackBackground.SetActive(true);
			LoadingAppodeal.SetActive(true);
			AdManager.instance.AttemptShowRewardedVideo();
		}
		else if (iCallerAdType == 1)
		{
			UIManager.instance.gameobjBlackBackground.SetActive(true);
			LoadingAppodeal.SetActive(true);
			AdManager.instance.AttemptShowInterstitial();
		}
		else if (iCallerAdType == 2)
		{
			UIManager.instance.gameobjBlackBackground.SetActive(true);
			LoadingAppodeal.SetActive(true);
			AdManager.instance.AttemptShowInterstitial();
		}
	}
}
