/*
 * Shows or hides the consent screen's back button depending on the caller type, and when the
 * button is pressed it leaves that screen for the home screen.
 */
using UnityEngine;

//Dependencies
//Classy GDPR
//UIManager
//SettingsMenu
//AdManager

public class GDPRExitButton : MonoBehaviour
{
    public GameObject gameobjExitButton;//Back button

    private void OnEnable()
    {
        // The back button shows only when the caller type is 0 or 2.
        if (Classy_GDPR.instance.iCallerAdType == 0)
        {
            gameobjExitButton.SetActive(true);
        }
        else if (Classy_GDPR.instance.iCallerAdType == 2)
        {
            gameobjExitButton.SetActive(true);
        }
        else
        {
            gameobjExitButton.SetActive(false);
        }
    }

    public void ExitGDPRScreen()
    {
        if (Classy_GDPR.instance.iCallerAdType == -1)
        {
            SettingsMenu.instance.transform.GetChild(0).gameObject.SetActive(true);
        }
        UIManager.instance.gameobjHomeScreen.transform.parent.gameObject.SetActive(true);
        Classy_GDPR.instance.mainPanel.transform.parent.gameObject.SetActive(false);
        // Puts the panels back on the main page so the screen opens there the next time it is
        // shown.
        Classy_GDPR.instance.mainPanel.SetActive(true);
        Classy_GDPR.instance.noPanel.SetActive(false);
        Classy_GDPR.instance.yesPanel.SetActive(false);

        if (AdManager.instance.gameobjCaller)
        {
            AdManager.instance.gameobjCaller.SetActive(true);
        }
    }
}
