/*
 * Fills the attached Text with steps for turning on the platform's game services, choosing the iOS
 * or Android text; other platforms keep the text set in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

public class HowToEnableGameServices : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			GetComponent<Text>().text = "TO ENABLE GAME SERVICES ON iOS\n\n- NAVIGATE TO YOUR PHONE'S SETTINGS\n- SEARCH FOR 'GAME CENTER'\n- MAKE AN ACCOUNT IF YOU DON'T ALREADY HAVE ONE\n- ENSURE GAME CENTER IS ENABLED";
		}
		else if(Application.platform == RuntimePlatform.Android)
		{
			GetComponent<Text>().text = "TO ENABLE GAME SERVICES ON ANDROID\n\n- DOWNLOAD AND INSTALL 'GOOGLE PLAY GAMES'\n- MAKE AN ACCOUNT IF YOU DON'T ALREADY HAVE ONE \n- SIGN IN TO GOOGLE PLAY GAMES IN THE 'SERVICES' TAB OF ZOMBIE PANIC'S SETTINGS MENU (TOP-RIGHT OF THIS SCREEN)";
		}
	}
}
